/*
 * Banner that forwards touch down and touch up to the model's CombatBannerTouched as true and
 * false. StartCombat and StopCombat drive the model's combat object and toggle this component's
 * enabled flag to match. The model's pre-start event clears the blood manager. Handlers added in
 * Start are removed in OnDestroy.
 */
using System;
using UnityEngine;
using DordaZo;


[System.Serializable]
public class CombatBanner : InputHandler
{
	public EventAgent	eventCombatReady = null;
	
	public CombatBanner()
	{
		// Created in the constructor so the agent exists before any Start runs.
		eventCombatReady = new EventAgent(this);
	}
	
	protected virtual void Start()
	{
		M3Model.instance.eventPreStart += OnPreStart;
		eventTouchDown += OnTouchDown;
		eventTouchUp += OnTouchUp;
	}
	
	public void OnDestroy()
	{
		M3Model.instance.eventPreStart -= OnPreStart;
		eventTouchDown -= OnTouchDown;
		eventTouchUp -= OnTouchUp;
	}
	
	protected void OnPreStart( EventData kEvent )
	{
		Mgr<BloodMgr>.inst.Clear();
	}
		
	public void StartCombat()
	{
		M3Model.instance.GetCombat().StartCombat();
		
		enabled = true;
	}
	
	public void StopCombat()
	{
		M3Model.instance.GetCombat().StopCombat();
		
		enabled = false;
	}
	
	protected void OnTouchDown( EventData kEvent  )
	{
		M3Model.instance.CombatBannerTouched(true);
	}
	
	protected void OnTouchUp( EventData kEvent )
	{
		M3Model.instance.CombatBannerTouched(false);
	}
		
}
