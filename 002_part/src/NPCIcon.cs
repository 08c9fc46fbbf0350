/*
 * Shows an icon for one mob, made of a sprite chosen from the mob type's base name, a coloured
 * countdown taken from the mob's next action, and stun stars. ShowNPCIcon binds a mob: it drops
 * the previous mob's attack, attack-done and stun handlers, then subscribes to the new mob's
 * events. Those handlers punch the icon, refresh the counter and toggle the stars. The icon starts
 * hidden and appears through a delayed ZoomIn unless hiding is requested. UpdateCounter refreshes
 * only when the mob reports that its timer will change.
 */
using System;
using System.Collections;

using Boo.Lang.Runtime;
using UnityEngine;

[Serializable()]
public class NPCIcon : MonoBehaviour
{
	public UILabel kCounter;
	public UISprite kSprite;
	public UISprite kSpriteBG;
	public VillagerStun kStunnedStars;
	protected int m_iCount;
	/// <summary>
	/// This is the mob whose events drive the icon, and null means no mob is bound. The handlers
	/// and SetCount check it before use.
	/// </summary>
	protected M3Mob m_mob;
	
	virtual public void Start()
	{
		HideIcon();
	}
	
	virtual public void OnDestroy()
	{
		if (m_mob != null)
		{
			m_mob.eventAttack -= OnAttack;
			m_mob.eventAttackDone -= OnAttackDone;
			m_mob = null;
		}
	}
	
	/// <summary>
	/// Reads m_mob directly, so it needs a bound mob. Any positive stun value plays the stars, and
	/// zero or below stops them.
	/// </summary>
	virtual public void UpdateStunned()
	{
		if (m_mob.m_stun > 0)
		{
			kStunnedStars.Play();
		}
		else
		{
			kStunnedStars.Stop();
		}
	}
	
	virtual public void ShowNPCIcon( M3Mob kMob, float fDelay, bool bHide )
	{
		// Unsubscribe from the old mob first so its events stop updating this icon once it is
		// replaced.
		if (m_mob != null)
		{
			m_mob.eventAttack -= OnAttack;
			m_mob.eventAttackDone -= OnAttackDone;
			m_mob.eventStun -= OnStun;
		}
		m_mob = kMob;
		if (m_mob != null)
		{
			UpdateStunned();
			var baseName = m_mob.m_type.sBase;
			SetIcon(baseName);
			SetCount();
			// Kept inactive here, and ZoomIn turns it on after 0.1 s. With bHide true it stays
			// inactive until something else activates it.
			gameObject.SetActive(false);
			if (!bHide)
			{
				Invoke("ZoomIn",0.1f);
			}
			m_mob.eventAttack += OnAttack;
			m_mob.eventAttackDone += OnAttackDone;
			m_mob.eventStun += OnStun;
		}
	}
	
	/// <summary>
	/// Reached only by name through Invoke, so renaming it silently breaks the delayed show. It
	/// also resets the scale a punch may have changed.
	/// </summary>
	virtual public void ZoomIn()
	{
		gameObject.SetActive(true);
		gameObject.transform.localScale = new Vector3(1f,1f,1f);
	}
	
	virtual public void UpdateCounter( bool bPunch )
	{
		if (m_mob != null && m_mob.WillTimerChange())
		{
			if (bPunch)
			{
				// The punch is relative to the counter's current scale over 1 second. For example,
				// x scale 1 punches by 1.3 on x and y, and this path also plays the countdown
				// sound.
				var scale = 1.3f*kCounter.gameObject.transform.localScale.x;
				Hashtable punchArgs = iTween.Hash("x",scale,"y",scale,"time",1);
				iTween.PunchScale(kCounter.gameObject,punchArgs);
				Mgr<SoundMgr>.inst.PlayFx("Timer_Countdown");
			}
			SetCount();
		}
	}
	
	/// <summary>
	/// Only hides when a mob is bound, and it keeps the event subscriptions in place.
	/// </summary>
	virtual public void RemoveIcon()
	{
		if (m_mob != null)
		{
			gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Hides whether or not a mob is bound and always stops the stars. Start uses it so the icon
	/// begins invisible.
	/// </summary>
	virtual public void HideIcon()
	{
		gameObject.SetActive(false);
		kStunnedStars.Stop();
	}
	
	protected virtual void OnAttack( EventData kEvent )
	{
		if (m_mob != null)
		{
			// Unlike UpdateCounter, the punch here is a fixed 1.3 on the whole icon rather than
			// scaled from the counter.
			var scale = 1.3f;
			Hashtable punchArgs = iTween.Hash("x",scale,"y",scale,"time",1);
			iTween.PunchScale(gameObject,punchArgs);
			SetCount();
		}
	}
	
	protected virtual void OnAttackDone( EventData kEvent )
	{
		SetCount();
	}
	
	protected virtual void OnStun( EventData kEvent )
	{
		if (m_mob != null)
		{
			UpdateStunned();
		}
	}
	
	/// <summary>
	/// Maps a base name to a sprite name, and any unlisted name falls back to FP_Warrior. The Boss
	/// names reuse regular sprites, for example Boss05 shows FP_Ranger.
	/// </summary>
	protected virtual void SetIcon( string sBaseName )
	{
		var sSpriteName = "FP_Warrior";
		var sName = sBaseName;
		if (sName == "Warrior")
		{
			sSpriteName = "FP_Warrior";
		}
		else if (sName == "Polearm")
		{
			sSpriteName = "FP_Warrior_Polearm";
		}
		else if (sName == "Archer")
		{
			sSpriteName = "FP_Ranger";
		}
		else if (sName == "Gunner")
		{
			sSpriteName = "FP_Gunner";
		}
		else if (sName == "FireMage")
		{
			sSpriteName = "FP_Fire_Mage";
		}
		else if (sName == "IceMage")
		{
			sSpriteName = "FP_Frost_Mage";
		}
		else if (sName == "Worker")
		{
			sSpriteName = "FP_Worker_&_Axe";
		}
		else if (sName == "Bomber")
		{
			sSpriteName = "FP_Worker_&_Bomb";
		}
		else if (sName == "DarkPriest")
		{
			sSpriteName = "FP_Dark_Priest";
		}
		else if (sName == "LightPriest")
		{
			sSpriteName = "FP_Priest";
		}
		else if (sName == "Pirate")
		{
			sSpriteName = "FP_Pirate";
		}
		else if (sName == "Ninja")
		{
			sSpriteName = "FP_Ninja";
		}
		else if (sName == "Giant")
		{
			sSpriteName = "FP_Gigant";
		}
		else if (sName == "Chicken")
		{
			sSpriteName = "FP_Chicken";
		}
		else if (sName == "GiantChicken")
		{
			sSpriteName = "FP_King_Chicken";
		}
		else if (sName == "Reaper")
		{
			sSpriteName = "FP_Grim_Reaper";
		}
		else if (sName == "Boss01")
		{
			sSpriteName = "FP_Worker_&_Axe";
		}
		else if (sName == "Boss02")
		{
			sSpriteName = "FP_Pirate";
		}
		else if (sName == "Boss03")
		{
			sSpriteName = "FP_Worker_&_Bomb";
		}
		else if (sName == "Boss04")
		{
			sSpriteName = "FP_Dark_Priest";
		}
		else if (sName == "Boss05")
		{
			sSpriteName = "FP_Ranger";
		}
		else if (sName == "Boss06")
		{
			sSpriteName = "FP_Frost_Mage";
		}
		else if (sName == "Boss07")
		{
			sSpriteName = "FP_Gunner";
		}
		else if (sName == "Boss08")
		{
			sSpriteName = "FP_Ninja";
		}
		else if (sName == "Boss09")
		{
			sSpriteName = "FP_Warrior";
		}
		else if (sName == "Boss10")
		{
			sSpriteName = "FP_Fire_Mage";
		}
		else if (sName == "Boss11")
		{
			sSpriteName = "FP_Warrior_Polearm";
		}
		else if (sName == "Boss12")
		{
			sSpriteName = "FP_Gigant";
		}
		else if (sName == "Boss13")
		{
			sSpriteName = "FP_Chicken";
		}
		else if (sName == "Boss14")
		{
			sSpriteName = "FP_King_Chicken";
		}
		else if (sName == "Boss15")
		{
			sSpriteName = "FP_Ninja";
		}
		else if (sName == "Boss16")
		{
			sSpriteName = "FP_Grim_Reaper";
		}
		kSprite.spriteName = sSpriteName;
		// The background sprite is the same name with _White appended. For example, Ninja gives
		// FP_Ninja and FP_Ninja_White.
		kSpriteBG.spriteName = RuntimeServices.op_Addition(sSpriteName,"_White");
		// Resizes both widgets to their sprites' native sizes, since the chosen sprites can differ
		// in size.
		kSprite.MakePixelPerfect();
		kSpriteBG.MakePixelPerfect();
	}
	
	/// <summary>
	/// Colours depend on m_nextAction. 0 is red, 1 is yellow and 2 is green, each used both as an
	/// NGUI text colour tag and as the background tint. For example, 1 shows "[FFFF00]1".
	/// </summary>
	protected virtual void SetCount()
	{
		if (m_mob != null)
		{
			var strCol = string.Empty;
			// Values above 2 keep this default, giving an untagged number and the same tint as the
			// negative case.
			var newColor = new Color(255.0f,255.0f,255.0f);
			var nextAction = m_mob.m_nextAction;
			if (nextAction == 0)
			{
				strCol = "[FF0000]";
				newColor = new Color(255.0f,0.0f,0.0f);
			}
			else if (nextAction == 1)
			{
				strCol = "[FFFF00]";
				newColor = new Color(255.0f,255.0f,0.0f);
			}
			else if (nextAction == 2)
			{
				strCol = "[00EC00]";
				newColor = new Color(0.0f,236.0f,0.0f);
			}
			// A negative next action clears the counter text instead of showing a number.
			if (m_mob.m_nextAction < 0)
			{
				kCounter.text = string.Empty;
				kSpriteBG.color = new Color(255.0f,255.0f,255.0f);
			}
			else
			{
				kCounter.text = RuntimeServices.op_Addition(strCol,m_mob.m_nextAction.ToString());
				kSpriteBG.color = newColor;
			}
		}
	}
}
