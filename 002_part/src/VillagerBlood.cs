/*
 * Emits blood particles and, after a short random delay, asks BloodMgr for a splat decal near the
 * emitter's position at the time of the call.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class VillagerBlood : MonoBehaviour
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
	
	public virtual void Emit( int nCount )
	{
		particleSystem.Emit( nCount );
		
		StartCoroutine( JobSplatter( transform.position ) );
	}
	
	protected virtual IEnumerator JobSplatter( Vector3 vPosition )
	{
		// add time variation
		
		float variation = Random.Range( 0.4f, 0.6f );	
		yield return new WaitForSeconds( variation );
		
		// pick drop point in a random disk around the position
		
		Vector2 vOffset = Random.insideUnitCircle * 2;
		Vector3 vDrop = vPosition;
		vDrop.x += vOffset.x;
		vDrop.z += vOffset.y;

		Mgr< BloodMgr >.inst.Emit( vDrop, Vector3.down, Vector3.forward );
	}
}
