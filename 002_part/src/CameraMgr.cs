/*
 * Tracks the active camera; the current property and OnAwake route each write through virtual
 * SetCamera so subclasses can react.
 */
using System;
using UnityEngine;

[Serializable]
public class CameraMgr : Mgr<CameraMgr>
{
	public Camera currentCamera;

	public CameraMgr()
	{
	}

	public override void OnAwake()
	{
		base.OnAwake();
		Camera current = this.current;
		// With no camera assigned, falls back to Unity's Camera.current; otherwise re-applies the
		// assigned one through SetCamera.
		if (current == null)
		{
			this.current = Camera.current;
		}
		else
		{
			SetCamera(this.currentCamera);
		}
	}

	public virtual Camera current
	{
		get
		{
			return this.currentCamera;
		}
		set
		{
			SetCamera(value);
		}
	}

	protected virtual void SetCamera(Camera kCamera)
	{
		this.currentCamera = kCamera;
	}
}
