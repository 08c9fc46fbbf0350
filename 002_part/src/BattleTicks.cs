/*
 * An empty component whose Start and Update hooks do nothing.
 */
using UnityEngine;

[System.SerializableAttribute]
public class BattleTicks : MonoBehaviour 
{
	public BattleTicks ()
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
