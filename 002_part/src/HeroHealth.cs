/*
 * Shows one hero's health number beside a heart or revive icon and refreshes it from M3Model
 * whenever a model event arrives. Awake caches the child widgets under "Pivot/Panel", Start
 * subscribes the handlers, and OnDestroy removes the same set. Every handler ends in UpdateHealth,
 * which drives a three-state machine. Positive health shows the value with the heart icon. Health
 * at or below zero while alive shows 0 and starts a two-second coroutine that switches to the
 * revive icon and the dead state, where the negated health is shown. The whole object is switched
 * off while an enemy introduction runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public partial class HeroHealth : MonoBehaviour
{
	enum HealthState
	{
		alive,
		dying,
		dead,
	}
	/// <summary>
	/// Read and written only by UpdateHealth and JobDying; it decides which icon is visible and
	/// whether a non-positive health starts the dying delay.
	/// </summary>
	HealthState m_state;

	[NonSerialized]
	public HeroIndex heroindex;
	[NonSerialized]
	public Transform pivot;

	protected UILabel txtValue;
	protected UISprite heartIcon;
	protected UISprite reviveIcon;
	protected bool m_bAutoHide;
	protected bool m_touched;

	protected virtual void Awake() {
		pivot = transform.Find("Pivot");
		txtValue = pivot.Find("Panel/value").GetComponent<UILabel>();
		heartIcon = pivot.Find("Panel/heart").GetComponent<UISprite>();
		reviveIcon = pivot.Find("Panel/revive").GetComponent<UISprite>();
		m_bAutoHide = true;
		m_touched = false;
		// Starting as dead means the first update with positive health turns the heart on and
		// moves to alive. If health is already non-positive, the revive count shows at once
		// without the two-second dying step.
		m_state = HealthState.dead;		
	}

	virtual protected void Start()
	{
		M3Model.instance.eventEnemyIntroductionBegin += OnEnemyIntroductionBegin;	
		M3Model.instance.eventEnemyIntroductionEnd += OnEnemyIntroductionEnd;	

		M3Model.instance.eventHeroHealth += OnHealth;
		M3Model.instance.eventHeroRevive += OnHealth;
		M3Model.instance.eventHeroDamage += OnDamage;
		M3Model.instance.eventHeroClicked += OnHeroClicked;
		M3Model.instance.eventCombatBannerTouched += OnCombatBannerTouched;
		M3Model.instance.eventStart += OnStart;
		txtValue.text = string.Empty;
		heartIcon.alpha = 0;
		reviveIcon.alpha = 0;
		// The sprite is chosen by casting heroindex to an array index, so heroindex has to hold
		// the right hero by the time Start runs.
		reviveIcon.spriteName = Match3Tile.aHeroDeadSpriteNames[(int)heroindex];
		UpdateHealth();
	}

	/// <summary>
	/// Each removal must match an addition in Start. eventHeroRevive shares OnHealth with
	/// eventHeroHealth.
	/// </summary>
	virtual public void OnDestroy()
	{
		M3Model.instance.eventEnemyIntroductionBegin -= OnEnemyIntroductionBegin;	
		M3Model.instance.eventEnemyIntroductionEnd -= OnEnemyIntroductionEnd;	

		M3Model.instance.eventHeroHealth -= OnHealth;
		M3Model.instance.eventHeroRevive -= OnHealth;
		M3Model.instance.eventHeroDamage -= OnDamage;
		M3Model.instance.eventHeroClicked -= OnHeroClicked;
		M3Model.instance.eventCombatBannerTouched -= OnCombatBannerTouched;
		M3Model.instance.eventStart -= OnStart;
	}

	protected virtual void ShowHealthText()
	{
		// A null event passes OnHealth's null check, so this always refreshes.
		OnHealth(null);
	}

	protected virtual void OnCombatBannerTouched(EventData kEvent)
	{
		// The event's data must hold a bool under "touch". It chooses between the plain number and
		// the localized health-and-max text in UpdateHealthAlive.
		if ((bool)kEvent.data["touch"])
			m_touched = true;
		else
			m_touched = false;

		UpdateHealth();
	}

	protected virtual void OnStart(EventData kEvent)
	{
		UpdateHealth();
	}

	protected virtual void OnHeroClicked(EventData kEvent)
	{
		m_bAutoHide = true;
		UpdateHealth();
	}

	protected virtual void OnHealth(EventData kEvent)
	{
		M3HeroEvent kData = kEvent as M3HeroEvent;
		// A null event or one that is not an M3HeroEvent also refreshes; only a hero event for
		// another hero is ignored.
		if(kData == null || kData.hero == heroindex)
			UpdateHealth();
	}

	protected virtual void OnDamage(EventData kEvent)
	{
		M3DamageEvent kData = kEvent as M3DamageEvent;
		// Damage counts for this display when the victim's hero has the same index as this one.
		VillagerActor kVillager = kData.victim as VillagerActor;
		if(kVillager.hero.heroindex == heroindex)
			UpdateHealth();
	}

	protected virtual void UpdateHealth()
	{
		// Always 0, so entering the dying state shows "0".
		int nRevive = 0;
		float fHealth = M3Model.instance.GetHealth(heroindex);
		// Example: health 35.7 shows "35" (the cast truncates) and switches to the heart icon if
		// it was not already shown.
		if(fHealth > 0)
		{
			UpdateHealthAlive((int)fHealth);

			if(m_state != HealthState.alive)
			{
				heartIcon.alpha = 1;
				reviveIcon.alpha = 0;
				m_state = HealthState.alive;
			}
		}else if(m_state == HealthState.alive){
			m_state = HealthState.dying;
			UpdateHealthAlive((int)nRevive);
			StartCoroutine(JobDying());
		}
		else if(m_state == HealthState.dead)
		{
			// Example: health -3 shows "3"; -2.5 shows "2".
			UpdateHealthDead((int)(-fHealth));
		}

		
	}

	protected virtual IEnumerator JobDying()
	{
		// After two seconds the icons swap and the state becomes dead. The closing UpdateHealth
		// then shows the revive count, or returns to alive if health went positive during the
		// wait.
		yield return new WaitForSeconds(2);
		heartIcon.alpha = 0;
		reviveIcon.alpha = 1;
		m_state = HealthState.dead;
		UpdateHealth();
	}

	protected virtual void UpdateHealthAlive(int nHealth)
	{
		if(m_touched)
		{
			int nMaxHealth = M3Model.instance.GetMaxHealth(heroindex);
			txtValue.text = Mgr<LocalizationMgr>.inst.StringLookup("HeroFullHealth", new Hashtable { { "health", nHealth }, { "max", nMaxHealth } });

		}else
		{
			txtValue.text = nHealth.ToString();
		}
	}

	protected virtual void UpdateHealthDead(int nRevive)
	{
		txtValue.text = nRevive.ToString();
	}

	protected virtual void OnEnemyIntroductionBegin(EventData kEvent)
	{
		// Deactivating the object also stops its running coroutines, including a pending JobDying.
		gameObject.SetActive(false);
	}

	protected virtual void OnEnemyIntroductionEnd(EventData kEvent)
	{
		gameObject.SetActive(true);
	}

}
