/*
 * Each late update removes the legacy emitter's particles whose energy is above burstEnergy,
 * tinting them yellow and spawning explosionObject at their positions when it is set. Particles at
 * or below burstEnergy are copied in order into a new array, which replaces the emitter's
 * particles.
 */
using UnityEngine;

[System.SerializableAttribute]
public class findcollideparticles : MonoBehaviour 
{
	public float burstEnergy = 10;
	public Transform explosionObject;

	public virtual void LateUpdate ()
	{
			Particle[] kParticles = particleEmitter.particles;
			int[] arrayalive = new int[(kParticles).Length];
			int alive = 0;
			int i = 0;
			for ( i = 0; i < particleEmitter.particleCount; i++) {
				if(!(kParticles[i].energy <= burstEnergy)){
					kParticles[i].color=Color.yellow;
					if(explosionObject){
						Instantiate(explosionObject,kParticles[i].position,Quaternion.identity);
					}
				}
				else{
					arrayalive[alive++]=i;
				} 
			}
			Particle[] bare = new Particle[alive];
			for ( i = 0; i < alive; i++) {
				bare[i]=kParticles[arrayalive[i]];
			}	
			particleEmitter.particles=bare;
				   
	}
}
