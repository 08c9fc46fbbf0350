/*
 * HUD button for one consumable item. Set binds the item, subscribes to its count event and shows
 * the button full or grayed according to unlock state. UpdateCount refreshes the number and grays
 * the button during cooldown. For the damage consumable, it also turns the multiplier HUD off once
 * cooldown returns to zero. OnConsumable handles presses: a fail sound on cooldown, a start
 * through the model, a server report for the damage item, or the buy dialog when the start fails.
 * First-time event 500 makes the matching button pulse.
 */
using System;
using UnityEngine;


[System.Serializable]
public class ConsumableButton : MonoBehaviour
{
	public UILabel 		txtCount;
	public UISprite		spriteImage;
	public UISprite		button;
	public UISprite		countCircle;
	
	public SceneGame gameScene;
	
	protected M3ConsumableData kItem;
	/// <summary>
	/// True from a successful damage-consumable start until UpdateCount sees cooldown 0 and ends
	/// the multiplier.
	/// </summary>
	protected bool bIsActive;
	
	/// <summary>
	/// Local x scale captured in Start; used as the uniform target when tweens restore the button's
	/// size.
	/// </summary>
	protected float m_startScale;
	
	public ConsumableButton()
	{
	}
	
	public virtual void Start()
	{
		((GameModel)M3Model.instance).GetFirstTimeHandler().eventFirstTime[500] += OnFirstTime;
		
		m_startScale = gameObject.transform.localScale.x;
	}
	
	
	public void OnDestroy()
	{
		if ( kItem != null )
		{
			kItem.eventCount -= UpdateCount;
		}
				
		((GameModel)M3Model.instance).GetFirstTimeHandler().eventFirstTime[500] -= OnFirstTime;
	}
	
	public virtual void Set( M3ConsumableData item )
	{
		kItem = item; 
		
		// Cleared before UpdateCount so a newly bound item cannot trigger the multiplier-off
		// branch.
		bIsActive = false;
		// Runs before subscribing; with a null item it changes nothing, and the else branch below
		// clears the label.
		UpdateCount(null);
		
		if ( kItem != null )
		{
			gameObject.SetActive(true);
			
			spriteImage.spriteName = kItem.m_image;
			
			kItem.eventCount += UpdateCount;
			
			if ( !kItem.IsUnlocked() )
			{
				GrayOutButton();
			}
			else
			{
				EnableButton();
			}
		}
		else
		{
			txtCount.text = string.Empty;
		}
	}
	
	protected void GrayOutButton()
	{
		gameObject.SetActive(true);
		button.alpha = 0.7f;
		spriteImage.alpha = 0.7f;
		txtCount.alpha = 0.7f;
		countCircle.alpha = 0.7f;
	}
	
	protected void EnableButton()
	{
		gameObject.SetActive(true);
		button.alpha = 1f;
		spriteImage.alpha = 1f;
		txtCount.alpha = 1f;
		countCircle.alpha = 1f;
	}
	
	public void HideButton()
	{
		gameObject.SetActive(false);
	}
	
	public void PopIn(float fDelay, bool bPopImmediately)
	{
		iTween.Stop(gameObject);
		
		// The restore tween runs whenever the x scale is not exactly 1, taking 0.4s back to
		// m_startScale.
		if(gameObject.transform.localScale.x != 1f)
		{
			iTween.ScaleTo(gameObject, iTween.Hash("time" , .4f, "delay", 0, "scale", new Vector3(m_startScale, m_startScale, m_startScale), "easeType", "easeOutQuad"));
		}
		if(bPopImmediately)
		{
			// The punch starts one second later than asked; for example, fDelay 0.5 starts a 2s
			// punch at 1.5s.
			fDelay+=1;
			iTween.PunchScale(gameObject,iTween.Hash("x",.85f,"y",.85f,"delay",fDelay,"time",2));
		}
		
	}	
	
	public virtual void UpdateCount( EventData kEvent ) 
	{
		if ( kItem != null )
		{
			// Any nonzero cooldown grays the button; only Set or the damage branch below restores
			// full alpha.
			if ( kItem.m_iCooldown != 0 )
			{
				GrayOutButton();
			}
			
			txtCount.text = kItem.GetCount().ToString();
			
			// multiplier turns off when cooldown begins
			if ( kItem.m_kPowerup.sId == "CONS_DAMAGE" && kItem.m_iCooldown == 0 && bIsActive )
			{
				// Reached only for the damage item after it was activated and its cooldown has
				// fallen back to 0.
				gameScene.AnimateMultiplierHUDOff();
				bIsActive = false;
				EnableButton();
			}
		}
	}
	
	public virtual void OnFirstTime( EventData kEvent )
	{
		string sKey = kEvent.data["key"] as string;
		M3FirstTimeData firstTimeData = (M3FirstTimeData)((GameModel)M3Model.instance).GetFirstTimeHandler().Get(sKey);
		
		// Pulses only the button whose powerup id matches the first-time entry's item; the
		// ping-pong loop runs until a later iTween.Stop.
		if ( firstTimeData != null && kItem != null && firstTimeData.m_sItem == kItem.m_kPowerup.sId )
		{
			iTween.Stop( gameObject );
			Vector3 scale = new Vector3(1.2f,1.2f,1.2f);
			iTween.ScaleTo(gameObject, iTween.Hash("time" , .4f, "delay", 0, "scale", scale, "easeType", "easeOutQuad", "looptype","pingPong"));

		}
	}	
	
	public virtual void OnConsumable()
	{
		// Stops any first-time pulse and returns the button toward its start scale before handling
		// the press.
		iTween.Stop( gameObject );
		
		if(gameObject.transform.localScale.x != 1f)
		{
			
			iTween.ScaleTo(gameObject, iTween.Hash("time" , .5f, "delay", 0, "scale", new Vector3(m_startScale, m_startScale, m_startScale), "easeType", "easeOutQuad"));

		}
		
		
		if ( kItem != null )
		{
			// Checks are ordered: locked, then cooldown, then the model's StartConsumable; a false
			// start falls through to the buy dialog.
			if ( !kItem.IsUnlocked() )
			{
				Debug.LogWarning("Trying to use a locked powerup");
			}
			else if ( kItem.m_iCooldown > 0 )
			{
				Mgr<SoundMgr>.inst.PlayFx("FailToMatch");
			}
			else if ( M3Model.instance.StartConsumable( kItem ) )
			{
				// Only CONS_DAMAGE marks the button active and is reported to the server; other
				// items start locally.
				bool bSaveToServer = false;
				
				if ( kItem.m_kPowerup.sId == "CONS_DAMAGE" )
				{
					bIsActive = true;
					bSaveToServer = true;
				}
								
				// send server that we used a consumable
				if ( bSaveToServer )
				{
					// OnSuccess and OnError are empty virtual hooks that subclasses may override.
					StartCoroutine( M3Server.inst.UseConsumable( kItem, OnSuccess, OnError ) );
				}
			}
			else
			{
				// not enough consumables, show buy dialog
				gameScene.ShowBuyPowerupDialog( kItem );
			}
		}
	}
	
	protected virtual void OnSuccess()
	{	
		
	}
	
	protected virtual void OnError( string error )
	{
		
	}
}
