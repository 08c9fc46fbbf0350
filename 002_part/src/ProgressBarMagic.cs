/*
 * Keeps a slider at the player's magic divided by maximum magic, clamped to 0–1. It starts empty
 * and updates only when M3Model raises its use-magic event.
 */
using System;
using UnityEngine;

[System.Serializable]
public class ProgressBarMagic : MonoBehaviour
{
	protected UISlider slider;
	
	public virtual void Awake()
	{
		slider = transform.Find("Slider").GetComponent<UISlider>();
		slider.value = 0;		
	}

	protected virtual void Start()
	{
		M3Model.instance.eventUseMagic += OnMagic;
	}

	virtual public void OnDestroy()
	{
		M3Model.instance.eventUseMagic -= OnMagic;
	}

	virtual protected void OnMagic(EventData kEvent)
	{
		// Example: magic 15 of max 60 gives 0.25.
		float fMagic = Mathf.Clamp((1.0f * M3Model.instance.GetMagic()) / M3Model.instance.GetMaxMagic(), 0, 1);
		slider.value = fMagic;
	}
}
