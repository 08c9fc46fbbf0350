/*
 * Shows the current attack's range as a horizontal bar beside fixed tick marks, turning
 * milliseconds into local x through M3Model.DISTANCE_PER_MSEC. Start subscribes to the model's
 * attack event and the board's attack-range event, then places the ticks at 0, 3000 and 6000 ms.
 * Both handlers move the bar's left edge to the minimum range and stretch its x scale to the range
 * width, so the bar covers exactly the span from minimum to maximum range.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public class CombatRangeBar : MonoBehaviour
{
	protected UISprite bar;
	
	public CombatRangeBar()
	{
	}

	// engine //////////////////////////////////////////////////
	public virtual void Awake()
	{
		bar = transform.Find("Bar").GetComponent<UISprite>();
		bar.enabled = false;
	}

	protected virtual void Start()
	{
		M3Model.instance.eventAttack += OnAttack;
		Match3Board.instance.eventAttackRange += OnAttackRange;
		
		int tick0X = 0;
		Vector3 localPosition = transform.Find("Tick0").localPosition;
		float x = (float)tick0X;
		localPosition.x = x;
		transform.Find("Tick0").localPosition = localPosition;
		float tick3X = (float)3000 * M3Model.DISTANCE_PER_MSEC;
		Vector3 localPosition2 = transform.Find("Tick3").localPosition;
		localPosition2.x = tick3X;
		transform.Find("Tick3").localPosition = localPosition2;
		float tick6X = (float)6000 * M3Model.DISTANCE_PER_MSEC;
		Vector3 localPosition3 = transform.Find("Tick6").localPosition;
		localPosition3.x = tick6X;
		transform.Find("Tick6").localPosition = localPosition3;
	}
	
	public virtual void OnDestroy()
	{
		M3Model.instance.eventAttack -= OnAttack;
	}
	
	protected virtual void OnAttackRange(EventData kEvent)
	{
		var attackRangeEvent = (kEvent as M3AttackRangeEvent);
		// Example: minRange 1000 and maxRange 4000 put the bar's left edge at
		// 1000*DISTANCE_PER_MSEC with a width of 3000*DISTANCE_PER_MSEC; equal ranges hide the
		// bar.
		float vMin = M3Model.DISTANCE_PER_MSEC * (float)attackRangeEvent.minRange;
		float vMax = M3Model.DISTANCE_PER_MSEC * (float)attackRangeEvent.maxRange;
		
		if (vMax != vMin) {
			Vector3 localPosition = bar.transform.localPosition;
			float x = vMin;
			localPosition.x = x;
			bar.transform.localPosition = localPosition;
			Vector3 localScale = bar.transform.localScale;
			float width = vMax - vMin;
			// The x scale equals the width in local units, since dividing by 1 leaves it
			// unchanged.
			localScale.x = width / (float)1;
			bar.transform.localScale = localScale;
			bar.enabled = true;
		} else {
			bar.enabled = false;
		}
	}

	protected virtual void OnAttack(EventData kEvent)
	{
		var attackEvent = (kEvent as M3AttackEvent);
		
		// A null attack hides the bar. Otherwise only the first powerup's range is used, and when
		// its min and max are equal the bar keeps its previous state.
		if (attackEvent.attack == null) bar.enabled = false;
		else {
			// aPowerups must hold at least one entry here.
			float vMin = M3Model.DISTANCE_PER_MSEC * (float)attackEvent.attack.aPowerups[0].minRange;
			float vMax = M3Model.DISTANCE_PER_MSEC * (float)attackEvent.attack.aPowerups[0].maxRange;
			
			if (vMax != vMin) {
				Vector3 localPosition = bar.transform.localPosition;
				float x = vMin;
				localPosition.x = x;
				bar.transform.localPosition = localPosition;
				Vector3 localScale = bar.transform.localScale;
				float width = vMax - vMin;
				localScale.x = width / (float)1;
				bar.transform.localScale = localScale;
				bar.enabled = true;
			}
		}
	}
}
