/*
 * Gives this object's renderer, or its ParticleSystem's, a private material copy with the chosen
 * render queue, and destroys that copy with the component.
 */
using UnityEngine;

public class SetRenderQueue : MonoBehaviour 
{
	public int renderQueue = 3000;
	
	Material mMat;
	
	void Start () 
	{		
		Renderer kRenderer = renderer;
		if (kRenderer == null)
		{
			ParticleSystem kSystem = GetComponent<ParticleSystem>();
			if (kSystem != null)
				kRenderer = kSystem.renderer;
		}
		
		if (kRenderer != null)
		{
			// Copying keeps the shared material unchanged.
			mMat = new Material(kRenderer.sharedMaterial);
			mMat.renderQueue = renderQueue;
			kRenderer.material = mMat;
		}
	}
	
	void OnDestroy()
	{
		if (mMat != null) 
			Destroy(mMat);
	}
}
