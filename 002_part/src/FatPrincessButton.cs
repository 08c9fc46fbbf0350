/*
 * Drives the in-game princess button: it lights up to three meter stars from the count of the
 * HIDDEN_FPMODE consumable and shows the CONS05 count when no stars are lit. Start subscribes to
 * the model's consumable, setup, first-time and mode events, and OnDestroy removes the same
 * subscriptions. Pressing uses HIDDEN_FPMODE if any is held, otherwise CONS05, otherwise opens the
 * buy dialog. After a use the princess is drawn at half alpha, which blocks presses until a
 * "ready" mode event sets alpha back to 1.
 */
using UnityEngine;
using System;

[Serializable]
public class FatPrincessButton : MonoBehaviour
{
	public	UISprite			kPrincess;
	public	UISprite			kStar1;
	public	UISprite			kStar2;
	public	UISprite			kStar3;
	public	UISprite			kPowerUpStar;
	public	UILabel				txtCount;	
	public UISprite				countCircle;
	
	protected bool				bShowPowerUpStar;
	protected Vector3			vPowerUpStarLoc;
	public UISpriteAnimation	kSpriteAnimation;
	
	protected M3ConsumableData kItem	= null;
	protected M3ConsumableData kPowerup	= null;
	
	/// <summary>
	/// Cleared by tutorial and princess-level setups; while false, Show does nothing.
	/// </summary>
	protected bool				m_bCanShow;
	
	protected int				m_iCurrStarCount = 0;
	/// <summary>
	/// Initial uniform scale, restored by Show and by first-time events.
	/// </summary>
	protected float				m_startScale;
	
	protected bool				m_bPopping = false;
	
	public SceneGame			gameScene;
	
	protected bool				m_bPulsing;
	
	public virtual void Start()
	{
		kItem				= M3Model.instance.GetConsumableByName("HIDDEN_FPMODE");
		kPowerup			= M3Model.instance.GetConsumableByName("CONS05");
		kPowerup.eventCount += OnConsumable;
		
		m_bCanShow			 = true;
		bShowPowerUpStar	 = true;
		m_bPopping			 = false;
		
		m_iCurrStarCount		= 0;
		
		m_startScale	= gameObject.transform.localScale.x;
		
		M3Model.instance.eventConsumable		+= OnConsumable;
		M3Model.instance.eventSetup				+= OnSetup;
		M3Model.instance.GetFirstTimeHandler().eventFirstTime[500]		+= OnFirstTime;
		M3Model.instance.eventFPMode			+= OnFPMode;
		
		PrincessEatingStop();
		HidePowerUpStar();
		
		// Draws the initial meter; OnConsumable does not read its event argument.
		OnConsumable(null);
	}

	public virtual void OnDestroy()
	{
		M3Model.instance.eventConsumable			-= OnConsumable;
		M3Model.instance.eventSetup		-= OnSetup;
		M3Model.instance.GetFirstTimeHandler().eventFirstTime[500]		-= OnFirstTime;
		M3Model.instance.eventFPMode	-= OnFPMode;
		
		kPowerup.eventCount				-= OnConsumable;
	}

	/// <summary>
	/// "TUTORIAL01" and "PRINCESS_LEVEL" hide the button and block Show, and "ENABLE_CAKE" allows
	/// it again. Any other setup value leaves the state unchanged.
	/// </summary>
	protected virtual void OnSetup( EventData kEvent )
	{
		string kVal = kEvent.data["setup"] as string;
		if (kVal == "TUTORIAL01" || kVal == "PRINCESS_LEVEL")
		{
			m_bCanShow = false;
			Hide();
		}
		else if (kVal == "ENABLE_CAKE")
		{
			m_bCanShow = true;
			Show();
		}
	}
	
	public virtual void Show()
	{
		if (m_bCanShow)
		{
			gameObject.SetActive( true );		
			
			gameObject.transform.localScale = new Vector3(m_startScale, m_startScale, m_startScale);
			
			// The first star is lit when its sprite is not the unlit one; in that case the
			// power-up star flourish is scheduled one second after showing.
			if (kStar1.spriteName != "meter_Star_unlit") Invoke( "EnableHeadsUp", 1 );
		}
	}
	
	public virtual void Hide()
	{
		gameObject.SetActive( false );
	}
	
	public virtual void Ghost()
	{
		kPrincess.alpha = 0.5f;
	}
	
	public virtual void OnFPMode( EventData kEvent )
	{
		string kMode = kEvent.data["event"].ToString();
		
		switch(kMode)
		{
			case "start":	Ghost(); break;
			case "ready":	kPrincess.alpha = 1; break;
		}
	}
	
	/// <summary>
	/// The punch always starts at least one second later; for example, PopIn(0.5) starts after 1.5
	/// s and lasts 2 s. While it runs, m_bPopping stops OnFirstTime from cancelling it.
	/// </summary>
	public virtual void PopIn( float fDelay )
	{
		fDelay += 1;
		
		iTween.PunchScale(gameObject, iTween.Hash("x", 0.85f, "y", 0.85f, "delay",fDelay, "time", 2, "oncomplete", "ResetPopping"));
		m_bPopping = true;		
	}
	
	public virtual void ResetPopping()
	{
		m_bPopping = false;
		
		iTween.Stop(gameObject);
	}
	
	/// <summary>
	/// Plays the eating animation at 10 fps for 3 s, then PrincessEatingStop freezes it on a fixed
	/// frame.
	/// </summary>
	public virtual void PrincessEatingStart()
	{
		kSpriteAnimation.framesPerSecond = 10;
		Invoke("PrincessEatingStop", 3);
		
		Mgr<SoundMgr>.inst.PlayFx("CakeCollected");
	}

	protected virtual void PrincessEatingStop()
	{
		kSpriteAnimation.framesPerSecond = 0;
		kPrincess.spriteName = "fpNomNom0005";
	}

	public virtual void HidePowerUpStar()
	{
		kPowerUpStar.gameObject.SetActive( false );
	}
	
	public virtual void ShowPowerUpStar()
	{
		// Plays once each time the star count changes, because OnConsumable sets this flag on a
		// count change and the end of this method clears it.
		if(bShowPowerUpStar)
		{
			kPowerUpStar.gameObject.SetActive( true );
			
			Vector3 newColPos = kPowerUpStar.gameObject.transform.localPosition;
			newColPos.x = vPowerUpStarLoc.x;
			kPowerUpStar.gameObject.transform.localPosition = newColPos;

			Vector3 newPos = kPowerUpStar.gameObject.transform.localPosition;
			newPos.y = vPowerUpStarLoc.y;
			kPowerUpStar.gameObject.transform.localPosition = newPos;
			
			kPowerUpStar.gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
			
			// Grows to 1.4 and tilts to -40° over 0.4 s; the next tweens start after that 0.4 s
			// and shrink and straighten the star over 0.5 s.
			iTween.ScaleTo(
				kPowerUpStar.gameObject, iTween.Hash (
				"x", 1.4f,
				"y", 1.4f,
				"time", 0.4f,
				"easetype", "easeInQuad"
			));
			
			iTween.RotateTo( kPowerUpStar.gameObject, iTween.Hash("z", -40, "time", 0.4f ));
			
			// The tween runs on the star object, but the completion callback is sent to this
			// button's object, where HidePowerUpStar is defined.
			iTween.ScaleTo(
				kPowerUpStar.gameObject, iTween.Hash (
				"scale", new Vector3(0.1f, 0.1f, 0.1f),
				"delay", 0.4f,
				"time", 0.5f,
				"easetype", "easeOutQuad",
				"oncomplete", "HidePowerUpStar",
				"oncompletetarget", gameObject
			));
			
			iTween.RotateTo( kPowerUpStar.gameObject, iTween.Hash("z", 0, "delay", 0.4f, "time", 0.5f ));
			
			Mgr<SoundMgr>.inst.PlayFx("PrincessAvailable");
			Mgr<SoundMgr>.inst.PlayFx("PrincessCake");
			
			bShowPowerUpStar = false;		
		}
	}

	public virtual void OnFirstTime( EventData kEvent )
	{
		string key = kEvent.data["key"] as string;
		M3FirstTimeData data = M3Model.instance.GetFirstTimeHandler().Get(key) as M3FirstTimeData;
		
		// The matching tutorial entry starts an endless ping-pong pulse to scale 1.5. Any other
		// entry stops tweens, unless a pop is running, and restores the starting scale.
		if (data != null && data.m_sText == "TUTORIAL_02_PRINCESS_FULL")
		{
			iTween.Stop(gameObject);
			Vector3 finalScale = new Vector3( 1.5f, 1.5f, 1.5f );
			iTween.ScaleTo(gameObject, iTween.Hash("time", 0.5f, "delay", 0, "scale", finalScale, "easeType", "easeOutQuad", "looptype", "pingPong"));
			m_bPulsing = true;
		}
		else 
		{
			if (!m_bPopping) iTween.Stop(gameObject);
			gameObject.transform.localScale = new Vector3(m_startScale, m_startScale, m_startScale);
		}
	}
	
	public virtual void EnableHeadsUp()
	{		
		ShowPowerUpStar();
	}
	
	/// <summary>
	/// Sets all three stars to unlit and then lights them again from the count, so a lower count
	/// also dims stars.
	/// </summary>
	public virtual void OnConsumable(EventData kEvent)
	{
		if (kItem != null)
		{	
			///////////////////////////
			// 1 = 1 star, 2 = 2 stars
			kStar1.spriteName = "meter_Star_unlit";
			kStar2.spriteName = "meter_Star_unlit";
			kStar3.spriteName = "meter_Star_unlit";
			
			// Any change, up or down, plays the sound and sets up the flourish again; for example,
			// 2 → 0 after a use still plays it.
			if(kItem.m_iCount != m_iCurrStarCount)
			{
				m_iCurrStarCount = kItem.m_iCount;
				Mgr<SoundMgr>.inst.PlayFx("CakeCollected");
				bShowPowerUpStar = true;
			}
			
			if (m_iCurrStarCount == 1)
			{
				kStar1.spriteName = "meter_Star_lit";
				vPowerUpStarLoc = kStar1.gameObject.transform.localPosition;	
			}
			else if (m_iCurrStarCount == 2)
			{
				kStar1.spriteName = "meter_Star_lit";
				kStar2.spriteName = "meter_Star_lit";
				vPowerUpStarLoc = kStar2.gameObject.transform.localPosition;	
			}
			else if (m_iCurrStarCount > 2)
			{
				// Counts above 2 light all three stars and place the flourish on the third.
				kStar1.spriteName = "meter_Star_lit";
				kStar2.spriteName = "meter_Star_lit";
				kStar3.spriteName = "meter_Star_lit";
				vPowerUpStarLoc = kStar3.gameObject.transform.localPosition;
			}
		}	
		
		// The CONS05 count is shown only while no stars are lit; if kItem is null, the star count
		// stays 0 and the count is always shown.
		if (kPowerup != null)
		{
			if (m_iCurrStarCount == 0)
			{
				txtCount.text = kPowerup.GetCount().ToString();
				txtCount.gameObject.SetActive(true);
				countCircle.gameObject.SetActive(true);
			}
			else
			{
				txtCount.gameObject.SetActive(false);
				countCircle.gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Acts only at full alpha, so while the princess is drawn at half alpha presses are ignored. A
	/// successful use draws her at half alpha again and redraws the meter.
	/// </summary>
	public virtual void OnPressed()
	{
		if (kPrincess.alpha == 1)
		{
			if (kItem.m_iCount > 0)
			{
				if (M3Model.instance.UseFatPrincess(kItem))
				{
					Ghost();
					OnConsumable(null);
				}
			}
			else if(kPowerup.m_iCount > 0)
			{
				if (M3Model.instance.UseFatPrincess(kPowerup))
				{
					Ghost();
					OnConsumable(null);
				}
			}
			else
			{
				gameScene.ShowBuyPowerupDialog(kPowerup);	
			}
		}
	}
}
