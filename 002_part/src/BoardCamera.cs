/*
 * Exposes itself through a static field on Awake, and registers its camera with the touch manager
 * until the object is destroyed.
 */
using UnityEngine;

[System.SerializableAttribute]
public class BoardCamera : MonoBehaviour 
{
	public static BoardCamera inst;

	public BoardCamera ()
	{
	}

	protected virtual void Awake ()
	{
		inst = this;
	}

	protected virtual void Start ()
	{
		Mgr<TouchMgr>.inst.ActivateCamera(camera, true);
	}

	public virtual void OnDestroy ()
	{
		Mgr<TouchMgr>.inst.DeactivateCamera(camera);
	}
}
