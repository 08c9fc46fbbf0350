using UnityEngine;

public class VillagerStun : MonoBehaviour
{
	protected bool stunned;
	protected Transform pivot;

	protected virtual void Awake()
	{
		// Poor mans FindChild LOL, assumes transforms are names the same as seen in in editor.
		
		pivot = transform.FindChild( "StarOrientation/StarPivot" );
	}
	
	protected virtual void Start()
	{
		// Stun object hides itself at start unless Play already ran.
		this.gameObject.SetActive( stunned );
	}
	
	protected virtual void OnDestroy()
	{
	}
	
	protected virtual void Update()
	{
		if( stunned == true )
		{
			// One full turn of the star pivot per second.
			pivot.Rotate( Vector3.up, Time.deltaTime * 360.0f );
		}
	}
	
	public virtual void Play()
	{
		// Activate before setting the flag so Update runs on the next frame.
		gameObject.SetActive( true );
		
		stunned = true;
	}
	
	public virtual void Stop()
	{
		gameObject.SetActive( false );
		
		stunned = false;
	}
}
