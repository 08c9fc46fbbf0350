/*
 * Sets up two clamped animation layers (Idle, Motion) and enables or disables the animation
 * component on M3Model pause and resume events.
 */
using UnityScript.Lang;
using Boo.Lang.Runtime;
using UnityEngine;
using DordaZo;
using System;

[Serializable]
public class GateAnimationHandler : AnimationHandler
{
	[Serializable]
	public enum Layer
	{
		Idle = 0,
		Motion = 1,
		Total = 2
	}
	
	public virtual void Awake()
	{
		// Layers are configured before base.Awake is called.
		SetLayerCount(2);
		SetLayerCycle(0, CycleType.Clamp);
		SetLayerCycle(1, CycleType.Clamp);
		base.Awake();
	}
	
	protected override void Start()
	{
		M3Model.instance.eventPause += OnPause;
		M3Model.instance.eventResume += OnResume;
		
		base.Start();
	}
	
	protected override void OnDestroy()
	{
		M3Model.instance.eventPause -= OnPause;
		M3Model.instance.eventResume -= OnResume;
		
		base.OnDestroy();
	}
	
	protected virtual void OnPause(EventData kEvent)
	{
		animation.enabled = false;
	}
	
	protected virtual void OnResume(EventData kEvent)
	{
		animation.enabled = true;
	}
}
