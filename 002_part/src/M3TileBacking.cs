/*
 * Unity component whose Start, Update and Main hooks are empty overridable virtuals.
 */
using UnityEngine;

[System.Serializable]
public class M3TileBacking : MonoBehaviour 
{
	public virtual void  Start ()
	{
	}
	
	public virtual void  Update ()
	{
	}
	
	public virtual void  Main ()
	{
	}
}
