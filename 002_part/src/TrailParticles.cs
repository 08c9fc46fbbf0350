/*
 * Once EnableTrailParticles hands it a tile, the object copies that tile's position every frame.
 * One second later its particle system stops, and the object is destroyed three seconds after
 * that.
 */
using UnityEngine;

[System.SerializableAttribute]
public class TrailParticles : MonoBehaviour 
{
	protected Transform m_kParentTile;

	public TrailParticles ()
	{
	}

	public virtual void Start ()
	{
		return;
	}
	
	public virtual void Update ()
	{
		if(m_kParentTile){
			gameObject.transform.position=m_kParentTile.position;
		}
		return;
	}

	public virtual void EnableTrailParticles( Transform kTile )
	{
		m_kParentTile=kTile;
		Invoke("ShutDownParticles",1.0f);
	}

	protected virtual void ShutDownParticles()
	{
		((ParticleSystem)(gameObject.GetComponent(typeof(ParticleSystem)))).Stop();
		Destroy(gameObject,3.0f);
	}
}
