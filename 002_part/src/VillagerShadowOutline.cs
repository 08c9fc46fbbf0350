/*
 * Draws a circular outline under a villager with a child LineRenderer, shown only on
 * high-performance devices. Start builds the circle and subscribes to PerformanceHandler changes,
 * and OnDestroy unsubscribes so the static event drops the destroyed object. The colour is kept as
 * a base colour times a dimmer, and either setter reapplies it.
 */
using UnityEngine;

public class VillagerShadowOutline : MonoBehaviour
{
	public float scale = 1.0f;
	public float rise = 0.0f;
	
	public float width = 0.05f;
	
	protected LineRenderer linerenderer;
	protected GameObject child;

	protected Color color;
	protected float dimmer;
	
	public virtual void Awake()
	{
		dimmer = 1.0f;
	}
	
	public virtual void Start()
	{
		float fStep;
		float fAngle;
		
		child = new GameObject();
		child.name = "Outline";
		
		linerenderer = child.AddComponent< LineRenderer >();
		
		linerenderer.material = new Material( Shader.Find( "DordaZo/Texture" ) );
		linerenderer.SetWidth( width, width );
		
		linerenderer.SetVertexCount( 20 );
		
		linerenderer.useWorldSpace = false;
		
		linerenderer.castShadows = false;
		
		linerenderer.receiveShadows = false;
		
		SetColor( Color.black );
		
		// Twenty vertices at steps of 2π/19 put the last one at 2π, closing the circle.
		fStep = Mathf.PI * 0.105263157f; //2 * PI / 19
		
		for( int iVertex = 0; iVertex < 20 ; ++iVertex )
		{
			fAngle = fStep * iVertex;
			
			float x = Mathf.Cos( fAngle ) * scale;
			float y = Mathf.Sin( fAngle ) * scale;

			linerenderer.SetPosition( iVertex, new Vector3( x, y, rise ) );
		}
		
		// Points are in local space, so the circle follows this transform once attached.
		RigUtils.AttachToParent( child.transform, transform);

		PerformanceHandler.eventPerformanceChanged += OnPerformanceChanged;
		
		UpdatePerformance();
	}
	
	protected virtual void OnDestroy()
	{
		PerformanceHandler.eventPerformanceChanged -= OnPerformanceChanged;
	}

	protected virtual void OnPerformanceChanged()
	{
		UpdatePerformance();
	}

	protected virtual void UpdatePerformance()
	{
		if( PerformanceHandler.devicePerformance == DevicePerformance.High )
		{
			child.SetActive( true );
		}
		else
		{
			child.SetActive( false );
		}
	}
	
	public virtual void SetColor( Color kColor )
	{
		color = kColor;
		
		UpdateColor();
	}
	
	public virtual void SetDimmer( float nDimmer )
	{
		dimmer = nDimmer;
		
		UpdateColor();
	}
	
	protected virtual void UpdateColor()
	{
		// Before Start creates the renderer, setters only store values and Start applies them
		// later. Colour times dimmer scales all four channels, e.g. dimmer 0.5 also halves alpha.
		if( linerenderer != null )
		{
			linerenderer.material.SetColor( "_Color", color * dimmer );
		}
	}
}
