/*
 * Shows the level's cake count against the required amount ("current/required") and reacts to
 * three model events. It subscribes to them in Start and removes them in OnDestroy. OnCake redraws
 * the label and repositions the HUD. When it is driven by a real event and the count differs from
 * iCurrAmt, it also starts the princess eating and emits a particle burst. OnSetup hides the meter
 * on tutorial and princess levels, and shows and refreshes it on ENABLE_CAKE.
 */
using System;
using UnityEngine;


[System.Serializable]
public class CakeMeter : MonoBehaviour
{
	public UILabel 		txtCake;
	public ParticleSystem kCakeBurst;
	public HudPlacement kHudPlacement;
	public FatPrincessButton kFatPrincessButton;
	
	/// <summary>
	/// Last cake count shown; OnCake compares against it so the burst plays only on an actual
	/// change.
	/// </summary>
	protected int 		iCurrAmt;
	protected M3ConsumableData kItem;
	
	
	public virtual void Start()
	{
		kItem = M3Model.instance.GetConsumableByName("HIDDEN_FPMODE");
		
		M3Model.instance.eventCake += OnCake;
		M3Model.instance.eventSetup += OnSetup;
		M3Model.instance.eventFPMode += OnFPMode;
		
		// A null event fills the label without playing the eating animation or the burst.
		OnCake(null);
		
		// With emission rate 0, particles appear only through the explicit Emit call in OnCake.
		kCakeBurst.emissionRate = 0;
		
		// Seeded here as well, because OnCake returns before setting it when the object is
		// inactive.
		iCurrAmt = M3Model.instance.GetLevelCake();
	}
	
	
	public void OnDestroy()
	{
		M3Model.instance.eventCake -= OnCake;
		M3Model.instance.eventSetup -= OnSetup;
		M3Model.instance.eventFPMode -= OnFPMode;
	}
	
	protected void OnSetup( EventData kEvent )
	{
		
		string sType = kEvent.data["setup"] as string;
	
		// disable for tutorial
		if ( sType == "TUTORIAL01" )
		{
			gameObject.SetActive( false );
		}
		// disable for fat princess
		else if ( sType == "PRINCESS_LEVEL" )
		{
			gameObject.SetActive( false );
		}
		else if ( sType == "ENABLE_CAKE" )
		{
			gameObject.SetActive( true );
			
			// The refresh has to follow activation, since OnCake does nothing while the object is
			// inactive.
			OnCake(null);
		}
	}
	
	protected void OnFPMode( EventData kEvent )
	{
		// don't enable cake on unlock because its locked by the tutorial 
		if ( object.Equals( kEvent.data["event"], "unlock" ) )
		{
			return;
		}
	}
	
	protected void OnCake( EventData kEvent )
	{
		// must be enabled
		if ( !gameObject.activeSelf )
		{
			return;
		}
		
		int iCake = M3Model.instance.GetLevelCake();
		
		int iRequired = M3Model.instance.GetRequiredCake();
		
		txtCake.text = iCake.ToString() + "/" + iRequired.ToString();
			
		// Example: an event moves the count from 2 to 3, so the label reads "3/N" and 10 particles
		// burst; a later event with the count still at 3 only redraws the label.
		if ( kEvent != null && (iCake != iCurrAmt) )
		{
			kFatPrincessButton.PrincessEatingStart();
			kCakeBurst.Emit(10);
		}
		
		iCurrAmt = iCake;
		
		// update hud location
		kHudPlacement.UpdateHudLocation();
	}
}
