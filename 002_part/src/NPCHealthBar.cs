/*
 * Shows one mob's health and a timer on child labels, following whichever M3Mob SetMob attaches.
 * SetMob detaches the handlers from the previous mob and the model, attaches them to the new mob,
 * and refreshes both texts; passing null, as OnDestroy does, only detaches. Mob events refresh
 * health and timer, or write construction, wood or stone counts into the timer label. Touching the
 * combat banner swaps which label and backer are visible. After a kill the bar hides one frame
 * later and stays hidden, through enemy introductions too, until SetMob gives it a new mob.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class NPCHealthBar : MonoBehaviour
{
	protected M3Mob				m_mob = null;
	
	protected UILabel			m_HealthTxt;
	protected UILabel			m_TimerTxt;
	protected UISprite			m_HeartBack;
	protected UISprite			m_WatchBack;
	/// <summary>
	/// Cleared only by HideHealthBar. The banner and introduction handlers check it so a killed
	/// mob's bar does not come back.
	/// </summary>
	protected bool				m_bShowable;

	public virtual void Awake()
	{
		m_HealthTxt = transform.Find("Panel/HealthTxt").GetComponent<UILabel>();
		m_TimerTxt = transform.Find("Panel/TimerTxt").GetComponent<UILabel>();
		m_HeartBack = transform.Find("Panel/HeartBacker").GetComponent<UISprite>();
		m_WatchBack = transform.Find("Panel/WatchBacker").GetComponent<UISprite>();		
		m_bShowable = true;
	}	

	protected virtual void Start()
	{
		// The timer side starts hidden; a banner touch with "touch" true reveals it.
		m_TimerTxt.gameObject.SetActive(false);
		m_WatchBack.gameObject.SetActive(false);
	}

	public virtual void OnDestroy()
	{
		SetMob(null);
	}

	public virtual void SetMob(M3Mob mob)
	{
		// Model subscriptions are added and removed together with the mob's, so each handler is
		// attached once per attached mob.
		if (m_mob != null)
		{
			m_mob.eventDamage -= OnDamage;
			m_mob.eventKilled -= OnKilled;
			m_mob.eventHeal -= OnHeal;		
			m_mob.eventVulnerable -= OnVulnerable;
			m_mob.eventInvulnerable -= OnInvulnerable;
			m_mob.eventNextAction -= OnNext;
			m_mob.eventConstruction -= OnConstruction;
			m_mob.eventWood -= OnWood;
			m_mob.eventStone -= OnStone;
			M3Model.instance.eventCombatBannerTouched -= OnCombatBannerTouched;
			M3Model.instance.eventEnemyIntroductionBegin -= OnEnemyIntroductionBegin;			
			M3Model.instance.eventEnemyIntroductionEnd -= OnEnemyIntroductionEnd;
			m_mob = null;

		}
		
		m_mob = mob;
		if (m_mob != null)
		{
			// Reactivates a bar that an earlier kill hid, before it is reused for the new mob.
			if (!m_bShowable)
			{
				m_bShowable = true;
				gameObject.SetActive(true);
			}
			m_mob.eventDamage += OnDamage;
			m_mob.eventKilled += OnKilled;
			m_mob.eventHeal += OnHeal;		
			m_mob.eventVulnerable += OnVulnerable;
			m_mob.eventInvulnerable += OnInvulnerable;
			m_mob.eventNextAction += OnNext;
			m_mob.eventConstruction += OnConstruction;
			m_mob.eventWood += OnWood;
			m_mob.eventStone += OnStone;
			M3Model.instance.eventCombatBannerTouched += OnCombatBannerTouched;
			M3Model.instance.eventEnemyIntroductionBegin += OnEnemyIntroductionBegin;			
			M3Model.instance.eventEnemyIntroductionEnd += OnEnemyIntroductionEnd;
			// UpdateState reads m_mob fields directly, so it runs only after a non-null mob is
			// set.
			UpdateState();	
			UpdateHealth();		
		}
	}

	protected virtual void OnCombatBannerTouched(EventData kEvent)
	{
		if(m_bShowable)
		{
			if ((bool)kEvent.data["touch"])
			{
				m_HealthTxt.gameObject.SetActive(false);
				m_HeartBack.gameObject.SetActive(false);
				m_TimerTxt.gameObject.SetActive(true);
				m_WatchBack.gameObject.SetActive(true);
			}else
			{
				m_HealthTxt.gameObject.SetActive(true);
				m_HeartBack.gameObject.SetActive(true);
				m_TimerTxt.gameObject.SetActive(false);
				m_WatchBack.gameObject.SetActive(false);				
			}
		}
	}

	virtual public void UpdateHealth()
	{
		if (m_mob != null)
		{
			int hitpoints = m_mob.GetHealth();
			// Negative health is shown as zero, e.g. -5 shows "0".
			if (hitpoints < 0)
				hitpoints = 0;
			m_HealthTxt.text = hitpoints.ToString();
			m_HeartBack.alpha = 1;
		}
	}

	virtual protected void UpdateState()
	{
		// A negative m_nextAction hides the timer and fades the watch backer out. Zero shows "0"
		// in red; a positive value such as 3 shows "3" in white.
		if(m_mob.m_nextAction >= 0)
		{
			m_TimerTxt.text = m_mob.m_nextAction.ToString();
			m_WatchBack.alpha = 1;
			if(m_mob.m_nextAction > 0)
				m_TimerTxt.color = new Color32(255, 255, 255, 255);
			else
				m_TimerTxt.color = new Color32(255, 0, 0, 255);
		}
		else	
		{
			m_TimerTxt.text = string.Empty;
			m_WatchBack.alpha = 0;			
		}
	}


	virtual protected void OnConstruction(EventData kEvent)
	{
		// Writes the count straight into the timer label without UpdateState; the next damage,
		// heal or next-action event overwrites it.
		m_TimerTxt.text = m_mob.m_construction.ToString();
	}

	virtual protected void OnWood(EventData kEvent)
	{
		m_TimerTxt.text = m_mob.m_wood.ToString();
	}

	virtual protected void OnStone(EventData kEvent)
	{
		m_TimerTxt.text = m_mob.m_stone.ToString();
	}

	virtual protected void OnNext(EventData kEvent)
	{
		UpdateState();
	}

	virtual protected void OnDamage(EventData kEvent)
	{
		UpdateState();		
		UpdateHealth();
	}

	virtual protected void OnHeal(EventData kEvent)
	{
		UpdateState();
		UpdateHealth();
	}

	virtual protected void OnVulnerable(EventData kEvent)
	{
		UpdateState();
		UpdateHealth();
	}

	virtual protected void OnInvulnerable(EventData kEvent)
	{
		UpdateState();
		UpdateHealth();
	}

	virtual protected void OnKilled(EventData kEvent)
	{	
		// Hiding waits one frame through the coroutine. m_bShowable is cleared only after the
		// object is deactivated.
		StartCoroutine(HideHealthBar());
	}

	virtual protected IEnumerator HideHealthBar()
	{
		yield return null;
		gameObject.SetActive(false);
		m_bShowable = false;
	}

	protected virtual void OnEnemyIntroductionBegin(EventData kEvent)
	{
		// Only showable bars are toggled, so a bar hidden by a kill stays hidden when the
		// introduction ends.
		if(m_bShowable)
			gameObject.SetActive(false);
	}

	protected virtual void OnEnemyIntroductionEnd(EventData kEvent)
	{
		if(m_bShowable)	
			gameObject.SetActive(true);
	}
}
