/*
 * Shows the level's total damage and refreshes it on the model's damage-total event. Each refresh
 * runs as a coroutine that waits one frame before setting the text and another before
 * repositioning the HUD.
 */
using System;
using System.Collections;
using UnityEngine;


[System.Serializable]
public class DamageMeter : MonoBehaviour
{
	public UILabel 		txtDamage;
	
	public HudPlacement kHudPlacement;
	
	
	
	public virtual void Start()
	{
		M3Model.instance.eventDamageTotal += OnDamage;
	
		OnDamage(null);
	}
	
	public void OnDestroy()
	{
		M3Model.instance.eventDamageTotal -= OnDamage;
	}
	
	protected void OnDamage( EventData kEvent )
	{
		StartCoroutine( JobDamage() );
	}
	
	protected IEnumerator JobDamage()
	{
		// The first yield defers the text update to the next frame; the second defers layout one
		// frame more.
		yield return null;
		
		txtDamage.text = M3Model.instance.GetLevelDamage().ToString();
		
		yield return null;
		
		kHudPlacement.UpdateHudLocation();
		
	}
}
