/*
 * Points touch input, sound and Vectrosity line drawing at the camera the camera manager switches
 * to, moving touch activation from the old camera to the new one.
 */
using UnityEngine;
using System;

[Serializable]
public class GameCameraMgr : CameraMgr
{
	public override void OnDestroy()
	{
		Mgr<TouchMgr>.inst.DeactivateCamera(currentCamera);
	}

	protected override void SetCamera(Camera kCamera)
	{
		Mgr<TouchMgr>.inst.DeactivateCamera(currentCamera);

		base.SetCamera(kCamera);

		Mgr<TouchMgr>.inst.ActivateCamera(kCamera, false);

		// Set correct camera for sound
        Mgr<SoundMgr>.inst.currentCamera = kCamera;

		// Vectrosity
		if (kCamera != null)
			Vectrosity.VectorLine.SetCamera3D(kCamera);
	}
}
