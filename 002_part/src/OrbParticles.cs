/*
 * Emits a burst of particles, pulls them toward a fixed target each frame after a delay, then
 * destroys its own game object. Start schedules OnEmit by name. OnEmit emits and starts the
 * system, then schedules the move after m_fTimeUntilMoveToTarget seconds and the destroy after 2
 * seconds. Every step is chained through Invoke by method name.
 */
using System;


using UnityEngine;
using UnityScript.Lang;

[Serializable()]
public class OrbParticles : MonoBehaviour
{
	public ParticleSystem m_kEmitter;
	protected int m_iNumParticles = 5;
	protected Vector3 m_kTarget = new Vector3(-0.5f,7f,5f);
	protected float m_fTimeUntilMoveToTarget = 1f;
	protected float m_fSpeed = 3f;
	protected bool m_bMove;
	protected UnityScript.Lang.Array m_aParticles;
	
	public virtual void Start()
	{
		m_bMove = false;
		Invoke("OnEmit",0.01f);
	}
	
	public virtual void LateUpdate()
	{
		if (m_bMove)
		{
			var particles = new ParticleSystem.Particle[m_iNumParticles];
			// Moves only when at least m_iNumParticles particles are read back. Each frame a
			// particle covers deltaTime*speed of its remaining distance, for example 3/60 = 5% at
			// 60 fps.
			if (m_kEmitter.GetParticles(particles) >= m_iNumParticles)
			{
				for (int index = 0; index < m_iNumParticles; index++)
				{
					particles[index].position = Vector3.Lerp(particles[index].position,m_kTarget,Time.deltaTime*(float)(m_fSpeed));
				}
				m_kEmitter.SetParticles(particles, m_kEmitter.particleCount);
			}
		}
	}
	
	public virtual void StartParticleMove()
	{
		m_bMove = true;
	}
	
	public virtual void OnEmit()
	{
		m_kEmitter.Emit((int)(m_iNumParticles));
		// Pre-simulating 0.1 s makes the burst visible immediately instead of starting from the
		// emission point.
		m_kEmitter.Simulate(0.1f);
		m_kEmitter.Play();
		Invoke("StartParticleMove",m_fTimeUntilMoveToTarget);
		Invoke("OnDestroy",2);
	}
	
	public virtual void OnDestroy()
	{
		UnityEngine.Object.Destroy(gameObject);
	}
}
