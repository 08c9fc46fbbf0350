/*
 * Caches a slider, set to empty in Awake, and a label under this object. Start and OnRedOrbs both
 * route to the virtual UpdateRedOrbs, which has an empty body in this class.
 */
using System;
using UnityEngine;

[System.Serializable]
public class ProgressBarXP : MonoBehaviour
{
	protected UISlider slider;
	protected UILabel label;
	
	public virtual void Awake()
	{
		slider = transform.Find("Slider").GetComponent<UISlider>();
		slider.value = 0;
		label = transform.Find("Label").GetComponent<UILabel>();
	}

	protected virtual void Start()
	{
		UpdateRedOrbs();
	}

	virtual public void OnDestroy()
	{
	}

	virtual protected void OnRedOrbs(EventData kEvent)
	{
		UpdateRedOrbs();
	}
	
	virtual protected void UpdateRedOrbs()
	{
	}
}
