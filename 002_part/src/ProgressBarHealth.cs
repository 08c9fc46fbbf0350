/*
 * Fills a slider with the chosen hero's current health divided by maximum health, clamped to 0–1.
 * It starts full and is recomputed on each hero health or damage event from M3Model.
 */
using System;
using UnityEngine;

[System.Serializable]
public class ProgressBarHealth : MonoBehaviour
{
	protected UISlider slider;
	public HeroIndex iHero;
	
	public ProgressBarHealth()
	{
		iHero = HeroIndex.HERO_WARRIOR;
	}

	public virtual void Awake()
	{
		slider = transform.Find("Slider").GetComponent<UISlider>();
		slider.value = 1.0f;		
	}

	virtual protected void Start()
	{
		M3Model.instance.eventHeroHealth += OnHealth;
		M3Model.instance.eventHeroDamage += OnHealth;
	}

	virtual public void OnDestroy()
	{
		M3Model.instance.eventHeroHealth -= OnHealth;
		M3Model.instance.eventHeroDamage -= OnHealth;
	}

	virtual protected void OnHealth(EventData kEvent)
	{
		// Example: health 30 of max 120 gives 0.25. Negative health gives 0, and anything above
		// max gives 1.
		float fHealth = Mathf.Clamp((1.0f * M3Model.instance.GetHealth(iHero)) / M3Model.instance.GetMaxHealth(iHero), 0, 1);
		slider.value = fHealth;
	}



}
