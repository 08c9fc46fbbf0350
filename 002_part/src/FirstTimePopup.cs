/*
 * Shows one-shot tutorial popups when the game's first-time handler raises an event. OnShow either
 * cancels the tutorial (popups switched off, or the intro battle), marks it completed at once
 * (autoplay), or prepares a popup: its text, image, position, flags and the event that should end
 * it. It then pushes an input dialog and calls ShowMe after the tutorial's delay. Every way of
 * ending runs through HideFirstTime, which unsubscribes the end handlers, pops the dialog, reports
 * analytics, marks the key completed, resumes paused combat and plays the close animation.
 */
using System;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public class FirstTimePopup : RBPopup
{
	[NonSerialized]
	protected static float TIMER_DURATION = 5f;

	public UILabel txtHelp;
	public UIAnimations animations;
	public Vector3 locationTop;
	public Vector3 locationBottom;
	public Vector3 locationSmall;
	public Vector3 locationVita;
	public UIImageButton closeButton;
	public Transform backing;
	public Match3Sprite m_kImage;
	
	protected string m_sKey;
	/// <summary>
	/// Non-null while a popup is active. HideFirstTime clears it first, so a second end event
	/// arriving for the same popup does nothing.
	/// </summary>
	protected IGameFirstTime m_kTutorial;
	
	public UIAtlas tileAtlas;
	public UIAtlas iconAtlas;

	/// <summary>
	/// Set only when the "PauseCombat" flag paused the NPC, so HideFirstTime resumes the NPC only
	/// in that case.
	/// </summary>
	protected bool paused;
	
	public FirstTimePopup()
	{
	}
	
	public override void Awake()
	{
		paused = false;
	}
	
	public override void Start()
	{
		base.Start();
		// The popup starts hidden and appears only through ShowMe, after a first-time event.
		base.Hide();
		((GameModel)M3Model.instance).GetFirstTimeHandler().eventFirstTime += OnShow;
		M3Model.instance.eventCancelFirstTime += OnCancel;
	}
	
	public override void OnDestroy()
	{
		((GameModel)M3Model.instance).GetFirstTimeHandler().eventFirstTime -= OnShow;
		// The end-rule handlers are removed here too, because a popup still up when this object is
		// destroyed never reached HideFirstTime.
		M3Model.instance.eventCombatState -= OnCombatState;
		M3Model.instance.eventFPMode -= OnFPMode;
		M3Model.instance.eventConsumable -= OnConsumable;
		M3Model.instance.eventHideFirstTime -= OnHide;
		M3Model.instance.eventCancelFirstTime -= OnCancel;
	}
	
	protected virtual void OnShow( EventData kEvent )
	{
		// The key is kept for the handler's Cancel and Completed calls and for the analytics tag
		// in HideFirstTime.
		m_sKey = kEvent.data["key"] as string;

		//these popups are turned off... switch to skip
		if( !M3Model.instance.ShowFirstTimeEvents() )
		{
			kEvent.stop = true;
			((GameModel)M3Model.instance).GetFirstTimeHandler().Cancel( m_sKey );
			// If an earlier popup is still active, this closes it as well.
			HideFirstTime();
		}
		//don't show tutorials during the intro battle
		else if( M3Model.instance.GetCombat() != null && M3Model.instance.GetCombat().m_intro )
		{
			kEvent.stop = true;
			((GameModel)M3Model.instance).GetFirstTimeHandler().Cancel(m_sKey);
		}
		//autoplay all
		else if( M3Model.instance.m_autoplay > 0 )
		{
			((GameModel)M3Model.instance).GetFirstTimeHandler().Completed( m_sKey );
		}
		else
		{
			backing.gameObject.SetActive(false);
			
			m_kTutorial = ((GameModel)M3Model.instance).GetFirstTimeHandler().Get(m_sKey);
			
			txtHelp.text = Mgr<LocalizationMgr>.inst.StringLookup(m_kTutorial.GetText());
			m_kImage.Set( m_kTutorial.GetImageName(), m_kTutorial.GetAtlasName() );
			m_kImage.gameObject.transform.localScale = new Vector3(1,1,1);
			
			// The scale is reset to 1 first, so the 70% shrink used for the "offline" image does
			// not carry over to the next popup.
			if( m_kTutorial.GetImageName() == "offline" )
				m_kImage.gameObject.transform.localScale = new Vector3(0.7f,0.7f,0.7f);

			string location = m_kTutorial.GetLocation();
			// Any other location keeps the current position. "none" returns before the end
			// handlers, the input dialog and ShowMe are set up, so the popup never appears and
			// m_kTutorial stays set until a cancel arrives.
			if( location == "top" )
				transform.localPosition = locationTop;
			else if( location == "bottom" )
				transform.localPosition = locationBottom;
			else if( location == "small" )
				transform.localPosition = locationSmall;
			else if( location == "none" )
				return;
			
			// check flags
			string flags = m_kTutorial.GetFlags();
			// The whole string is compared, so only one flag takes effect.
			if( flags == "NoCloseButton" )
				backing.gameObject.SetActive(false);
			else if( flags == "PauseCombat" )
			{
				M3Model.instance.GetCombat().PauseNPC(true);
				paused = true;
			}
			else if( flags == "NoBacking")
				backing.gameObject.SetActive(false);
			else
			{
				//standard
			}
			
			// check end
			string end = m_kTutorial.GetEnd();
			// "FPStart" and "Click" add no end handler. They end through the FP-mode subscription
			// below or through ResumeButton. Any unrecognised end value waits for
			// eventHideFirstTime.
			if( end == "Timer" )
				Invoke("HideFirstTime", TIMER_DURATION );
			else if( end == "OnMatch" )
				M3Model.instance.eventCombatState += OnCombatState;
			else if( end == "OnConsumable" )
				M3Model.instance.eventConsumable += OnConsumable;
			else if( end == "FPStart" || end == "Click" )
			{ }
			else
				M3Model.instance.eventHideFirstTime += OnHide;
			
			// Entering FP mode ends the popup whatever its end rule is.
			M3Model.instance.eventFPMode += OnFPMode;
			
			// While this dialog is pushed, input goes to ResumeButton. HideFirstTime pops it.
			Mgr<InputMgr>.inst.PushDialog( InputDialog.FIRSTTIME, CallableWrapper.From(ResumeButton) );
			
			Invoke("ShowMe", m_kTutorial.GetDelay() );
		}
	}
	
	protected virtual void ShowMe()
	{
		Show ();
		animations.BeginSequence();
	}
	
	public virtual void ResumeButton()
	{
		HideFirstTime();
	}
	
	protected virtual void Close()
	{
		animations.ClearScreen();
		// The half-second wait lets the ClearScreen animation play before Hide runs.
		Invoke("Hide", 0.5f);
	}
	
	public override void OnCancel( EventData kEvent )
	{
		HideFirstTime();
	}
	
	public virtual void HideFirstTime()
	{
		if( m_kTutorial != null )
		{
			m_kTutorial = null;
		
			Mgr<InputMgr>.inst.PopDialog( InputDialog.FIRSTTIME );
		
			M3Model.instance.eventCombatState -= OnCombatState;
			M3Model.instance.eventFPMode -= OnFPMode;
			M3Model.instance.eventConsumable -= OnConsumable;
		
			M3Model.instance.eventHideFirstTime -= OnHide;
		
			M3Model.instance.m_analytics.SubmitAnalytics( M3Analytics.GA_DESIGN, "FirstTime:" + m_sKey );
		
			// When Completed returns true, the method returns here and skips both the NPC resume
			// and Close.
			if( ((GameModel)M3Model.instance).GetFirstTimeHandler().Completed(m_sKey) )
				return;
		
			if( paused )
			{
				paused = false;
				M3Model.instance.GetCombat().PauseNPC(false);
			}
		
			// A destroyed Unity object tests false here.
			if( gameObject )
				Close();
			else
				DebugInternal.LogError("FirstTime - no game object");
		}
	
		//allow the extra turn to be seen multiple times
		if( m_sKey == "TUTORIAL_03_EXTRATURN" )
			Close();		
	}
	
	protected virtual void OnHide( EventData kEvent )
	{
		if( m_kTutorial != null )
			HideFirstTime();
	}
	
	protected virtual void OnConsumable( EventData kEvent )
	{
		if( m_kTutorial != null )
		{
			string end = m_kTutorial.GetEnd();
			if( end == "OnConsumable" )
				HideFirstTime();
		}
	}
	
	protected virtual void OnCombatState( EventData kEvent )
	{
		if( m_kTutorial != null )
		{
			M3CombatStateEvent data = kEvent as M3CombatStateEvent;
			string end = m_kTutorial.GetEnd();
			if( end == "OnMatch" )
			{
				// An OnMatch popup ends only on a change to PlayerTurn. Other combat states leave
				// it open.
				if( data.m_state == M3CombatState.PlayerTurn )
					HideFirstTime();
			}
		}
	}
	
	protected virtual void OnFPMode( EventData kEvent )
	{
		if( m_kTutorial != null )
			HideFirstTime();
	}
}
