/*
 * Shows a popup for each trophy in category 0 that TrophyMgr awards. A trophy that arrives while
 * the popup is visible joins a queue. Each popup hides after three seconds, and OnDone then shows
 * the next queued trophy, so trophies appear one at a time in arrival order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TrophyPopup : RBPopup {
	public UILabel txtTitle;
	public UILabel txtDesc;
	protected float fDuration;
	protected Queue<M3TrophyData> m_queue;
	
	public TrophyPopup() {
		fDuration = 3.0f;
	}
	
	public override void Start() {
		base.Start();
		// The queue is created before subscribing, so OnShow always has it.
		m_queue = new Queue<M3TrophyData>();
		Mgr<TrophyMgr>.inst.eventTrophyAwarded += OnShow;
		Hide();
	}
	
	public override void OnDestroy() {
		// Removes the handler added in Start, so the manager stops calling a destroyed popup.
		Mgr<TrophyMgr>.inst.eventTrophyAwarded -= OnShow;
	}
	
	protected virtual void OnShow(EventData kEvent) {
		var sKey = kEvent.data["key"] as string;
		var kTrophy = (M3TrophyData) (object) Mgr<TrophyMgr>.inst.GetTrophy(sKey);
		// Trophies in other categories are ignored.
		if (kTrophy.GetCategory() == 0) { 			if (IsVisible()) m_queue.Enqueue(kTrophy); 			else UpdateTrophy(kTrophy); 		}
	}
	
	protected virtual void UpdateTrophy(M3TrophyData kTrophy) {
		txtTitle.text = Mgr<LocalizationMgr>.inst.StringLookup(kTrophy.GetTitleText());
		txtDesc.text = kTrophy.GetTranslatedText();
		Show();
		Mgr<SoundMgr>.inst.PlayFx("Achievement");
		Invoke("OnDone", fDuration);
	}
	
	public virtual void OnDone() {
		Hide();
		if (m_queue.Count > 0) {
			var kTrophy = m_queue.Dequeue();
			UpdateTrophy(kTrophy);
		}
	}
}
