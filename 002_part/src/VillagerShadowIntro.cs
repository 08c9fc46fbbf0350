/*
 * Switches a child shadow between a spotlit look and a dark one by changing its scale and material
 * colour.
 */
using UnityEngine;

public class VillagerShadowIntro : MonoBehaviour
{
	public virtual void Awake()
	{
	}
	
	public virtual void Start()
	{
	}
	
	public virtual void OnDestroy()
	{
	}
	
	public virtual void SpotLight( bool bTurnOn )
	{
		if( bTurnOn == true )
		{
			Vector3 vScale = transform.parent.localScale;

			// Dividing by the parent's scale keeps the shadow's size near 0.057 whatever the
			// parent's scale.
			transform.localScale = new Vector3( 0.057f / vScale.x, 0.057f / vScale.y, 0.057f / vScale.z );

			renderer.material.color = new Color( 0.7f, 0.68f, 0.4f, 0.9f );
		}
		else
		{
			transform.localScale = new Vector3( 0.025f, 0.025f, 0.025f );

			renderer.material.color = new Color( 0.0f, 0.0f, 0.0f, 0.5f );
		}
	}
}
