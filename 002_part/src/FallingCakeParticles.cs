/*
 * An empty component whose Start and Update hooks return at once.
 */
using UnityEngine;

[System.SerializableAttribute]
public class FallingCakeParticles : MonoBehaviour 
{
	public FallingCakeParticles ()
	{
	}

	public virtual void Start ()
	{
		return;
	}
	
	public virtual void Update ()
	{
		return;
	}
}
