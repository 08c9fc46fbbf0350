/*
 * Sets up a looping Idle layer and a pulsed Motion layer, and toggles the animation component on
 * M3Model pause and resume. OnOutpostDoorClosing forwards to eventDoorClosing, which listeners can
 * subscribe to.
 */
using UnityScript.Lang;
using Boo.Lang.Runtime;
using UnityEngine;
using DordaZo;
using System;

[Serializable]
public class OutpostAnimationHandler : AnimationHandler
{
	public EventAgent eventDoorClosing;
	
	public OutpostAnimationHandler()
	{
		// The agent is created in the constructor, so it exists before Awake or Start runs.
		eventDoorClosing = new EventAgent(this);
	}
	
	[Serializable]
	public enum Layer
	{
		Idle = 0,
		Motion = 1,
		Total = 2
	}
	
	public virtual void Awake()
	{
		SetLayerCount(2);
		SetLayerCycle(0, CycleType.Loop);
		SetLayerCycle(1, CycleType.Pulse);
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
	
	protected virtual void OnOutpostDoorClosing()
	{
		// Dispatches with no event data.
		eventDoorClosing.Dispatch();
	}
}
