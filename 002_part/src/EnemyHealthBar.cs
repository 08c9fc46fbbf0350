/*
 * Tracks one mob's health on a slider and a five-step indicator sprite. SetMob detaches every
 * handler from the previous mob, then attaches the damage, heal, vulnerability and kill handlers
 * to the new one, enables the component and refreshes at once. Passing null only detaches and
 * leaves the component disabled. Every handler except the kill handler recomputes the fraction of
 * health left.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public class EnemyHealthBar : MonoBehaviour
{
	protected M3Mob m_mob;
	protected UISlider slider;
	protected UISprite indicator;
	
	public EnemyHealthBar()
	{
	}

	// engine //////////////////////////////////////////////////
	public virtual void Awake()
	{
		slider = transform.Find("Slider").GetComponent<UISlider>();
		indicator = transform.Find("Indicator").GetComponent<UISprite>();
		slider.value = (float)1.0;
	}
    
    protected virtual void Start()
    {
    }
    
	public virtual void OnDestroy()
    {
	}
	
	public virtual void SetMob(M3Mob mob)
    {
		if (m_mob != null) {
			m_mob.eventDamage -= OnDamage;
			m_mob.eventKilled -= OnKilled;
			m_mob.eventHeal -= OnHeal;
			m_mob.eventVulnerable -= OnVulnerable;
			m_mob.eventInvulnerable -= OnInvulnerable;
			enabled = false;
			m_mob = null;
		}
		
		m_mob = mob;
		if (m_mob != null) {
			m_mob.eventDamage += OnDamage;
			m_mob.eventKilled += OnKilled;
			m_mob.eventHeal += OnHeal;
			m_mob.eventVulnerable += OnVulnerable;
			m_mob.eventInvulnerable += OnInvulnerable;
			enabled = true;
			UpdateSlider();
		}
	}

	protected virtual void UpdateSlider()
    {
		// This is skipped when the type's maximum health is zero or negative, which avoids
		// dividing by zero; the slider keeps its last value.
		if (!((float)m_mob.m_type.health <= (float)0)) {
			float value = (float)m_mob.m_health;
			value /= (float)m_mob.m_type.health;
			slider.value = value;
			SetHealth();
		}
	}

	protected virtual void OnDamage(EventData kEvent)
    {
		UpdateSlider();
	}
	
	protected virtual void OnHeal(EventData kEvent)
    {
		UpdateSlider();
	}
	
	protected virtual void OnVulnerable(EventData kEvent)
    {
		UpdateSlider();
	}
	
	protected virtual void OnInvulnerable(EventData kEvent)
    {
		UpdateSlider();
	}
	
	protected virtual void OnKilled(EventData kEvent)
    {
		// A kill empties the slider but leaves the indicator sprite unchanged.
		slider.value = (float)0;
	}
	
	protected virtual void SetHealth()
    {
        if (indicator == null) return;
        int health = m_mob.GetHealth();
        // Example: 45 of 100 HP gives 0.45, which selects health2. A value of exactly 0 matches no
        // branch and leaves the sprite as it was.
        float vHP = Mathf.Clamp01((1f * health) / m_mob.GetMaxHealth());
        
        if(vHP >= 0.9f)
            indicator.spriteName = "health4";
        else if(vHP >= 0.6f && vHP < 0.9f)
            indicator.spriteName = "health3";
        else if(vHP >= 0.4f && vHP < 0.6f)
            indicator.spriteName = "health2";
        else if(vHP >= 0.2f && vHP < 0.4f)
            indicator.spriteName = "health1";
        else if(vHP > 0)
            indicator.spriteName = "health0";
	}
}
