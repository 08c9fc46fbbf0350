/*
 * Keeps the toon-outline materials on this object's child renderers in step with a stored fill
 * colour, outline colour, outline width and dimmer. One frame after Start, it collects the child
 * renderers whose material uses either toon shader. From then on, the setters write their values
 * into each collected material. When the fill alpha crosses the 0.99 threshold, or the performance
 * setting changes, each material gets the opaque or transparent variant that MaterialMgr picks,
 * plus a render queue from it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class VillagerToon : VillagerComponent
{
	public float outlineWidth;

	protected List<Renderer> rendererList;
	/// <summary>
	/// Starts false on collection, so the first UpdateMaterialShader call with an opaque colour
	/// assigns the shaders.
	/// </summary>
	protected bool opaque;

	protected Color color;
	protected Color outline;
	/// <summary>
	/// Scales only the outline colour, never the fill colour.
	/// </summary>
	protected float dimmer;

	protected Shader shaderOpaque;
	protected Shader shaderTransparent;

	// initialization
	public VillagerToon()
	{
		outlineWidth = 0.03f;
	}

	protected override void Awake()
	{
		base.Awake();

		rendererList = new List<Renderer>();
		opaque = true;
		color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		outline = new Color(0.0f, 0.0f, 0.0f, 1.0f);
		dimmer = 1.0f;
	}

	protected override void Start()
	{
		base.Start();

		shaderOpaque = Shader.Find("DordaZo/ToonOutline");
		shaderTransparent = Shader.Find("DordaZo/ToonOutlineWithAlpha");
		PerformanceHandler.eventPerformanceChanged += OnPerformanceChanged;

		StartCoroutine( JobInitRendererList() );
	}

	protected override void OnDestroy()
	{
		PerformanceHandler.eventPerformanceChanged -= OnPerformanceChanged;

		base.OnDestroy();
	}

	protected override IEnumerator JobInitRendererList()
	{
		// Setters called before this frame passes only store their values; of those, only the
		// outline width is reapplied below.
		yield return null;

		opaque = false;
		Renderer[] kRendererArray = GetComponentsInChildren<Renderer>(true);
		foreach(Renderer kRenderer in kRendererArray)
		{
			// Reading .material gives each renderer its own material instance, so the edits below
			// don't alter the shared material.
			string strShader = kRenderer.material.shader.name;

			if(strShader == shaderOpaque.name || strShader == shaderTransparent.name)
			{
				rendererList.Add(kRenderer);
			}
		}

		SetMaterialOutline(outlineWidth);
	}

	public override bool IsRendering()
	{
		bool bVisible = false;

		for(int i = 0; i < rendererList.Count; ++i)
		{
			if(rendererList[i].isVisible)
			{
				bVisible = true;
				break;
			}
		}

		return bVisible;
	}

	public override void SetMaterialOutline(float nWidth)
	{
		// Store.
		outlineWidth = nWidth;
		
		foreach(Renderer renderer in rendererList)
		{
			renderer.material.SetFloat("_Outline", outlineWidth);
		}
		
		UpdateMaterialShader(false);
	}

	public override void SetMaterialOutline(Color kColor, float nWidth)
	{
		// Store.
		outlineWidth = nWidth;
		outline = kColor;

		// The stored outline stays undimmed; e.g. outline (1, 0.5, 0, 1) with dimmer 0.5 is
		// written as (0.5, 0.25, 0, 0.5), since alpha is scaled too.
		kColor = kColor * dimmer;

		foreach(Renderer renderer in rendererList)
		{
			renderer.material.SetColor("_OutlineColor", kColor);
			renderer.material.SetFloat("_Outline", outlineWidth);
		}
		
		UpdateMaterialShader(false);
	}

	public override void SetMaterialColor(Color kColor)
	{
		// Store.
		color = kColor;

		foreach(Renderer renderer in rendererList)
		{
			renderer.material.color = color;
		}

		UpdateMaterialShader(false);
	}

	public override void SetDimmer(float nValue)
	{
		// Store
		dimmer = nValue;

		// Uses the undimmed stored outline, so repeated calls don't compound the dimming.
		Color kColor = outline * dimmer;

		foreach(Renderer renderer in rendererList)
		{
			renderer.material.SetColor("_OutlineColor", kColor);
		}
	}

	protected override void OnPerformanceChanged()
	{
		// Forced because the performance shader may change even when opacity does not.
		UpdateMaterialShader(true);
	}

	protected override void UpdateMaterialShader(bool bForce)
	{
		// Update alpha necessary.
		bool bOpaque = color.a >= 0.99f;

		if(bForce || bOpaque != opaque)
		{
			Shader kShader = Mgr<MaterialMgr>.inst.GetPerformanceShader(bOpaque ? shaderOpaque : shaderTransparent);

			foreach(Renderer renderer in rendererList)
			{
				renderer.material.shader = kShader;
				// The queue is derived from the shared material together with the newly assigned
				// shader.
				renderer.material.renderQueue = Mgr<MaterialMgr>.inst.GetUniqueRendererQueue(renderer.sharedMaterial, renderer.material.shader);
			}
			
			opaque = bOpaque;
		}
	}
}
