/*
 * Shows a timed popup each time the trophy manager raises an award event, and queues awards that
 * arrive while one is on screen. Each award is looked up by key, labelled by its category and
 * revealed with a star that lights up after a delay. OnDone hides the popup after
 * ACHIEVEMENT_DURATION seconds and pops the next queued key, so awards play one after another in
 * the order they arrived.
 */
using System.Collections.Generic;
using System;

using UnityEngine;

[System.SerializableAttribute]
public class AchievementPopup : RBPopup
{
	public UILabel txtName;
	public UISprite kIcon;
	public Transform kStarGroup;
	public ParticleSystem kParticles;
	protected float ACHIEVEMENT_DURATION = 3.0f;

	protected string m_sKey;
	protected List<string> m_list;

	public override void Start ()
	{
		base.Start();
		Mgr< TrophyMgr >.inst.eventTrophyAwarded += OnShow;
		Hide();
		m_list = new List<string>();
		StopParticles();
	}

	public override void OnDestroy ()
	{
		Mgr< TrophyMgr >.inst.eventTrophyAwarded -= OnShow;
	}

	protected virtual void OnShow( EventData kEvent )
	{
		string sKey = kEvent.data["key"] as string;
		// activeSelf acts as the busy flag: while a popup is showing, the key waits in m_list
		// until OnDone takes it.
		if(this.gameObject.activeSelf) m_list.Add( sKey );
		else { Popup( sKey, kEvent ); }
	}

	protected virtual void Popup( string sKey, EventData kEvent )
	{
		m_sKey = sKey;
		ITrophy trophy = Mgr< TrophyMgr >.inst.GetTrophy( m_sKey );
		int iType = trophy.GetCategory();
		switch (iType) {
		case 1: {
			txtName.text = Mgr< LocalizationMgr >.inst.StringLookup("dailyQuestComplete");
			break;
		}
		case 2: {
			txtName.text = Mgr< LocalizationMgr >.inst.StringLookup("levelQuestComplete");
			break;
		}
		// Category 0 shows nothing and goes straight to OnDone, which moves on to the next queued
		// key. Any category other than 0, 1 and 2 still shows, keeping the label's previous text.
		case 0: {
			OnDone();
			return;
		}}
		Show();
		ShowStar();
		Invoke( "OnDone", ACHIEVEMENT_DURATION );
	}

	protected virtual void ShowStar()
	{
		kIcon.spriteName = "star_unlit";
		Invoke( "PunchStar", 0.5f );
	}

	protected virtual void PunchStar()
	{
		// The punch size is 1.6 times the icon's current x scale; for example, a scale of 0.5
		// gives 0.8.
		float starScale = (float)kIcon.gameObject.transform.localScale.x * 1.60f;
		iTween.PunchScale(kIcon.gameObject, iTween.Hash("x", starScale, "y", starScale, "time", 0.70f));
		kParticles.gameObject.SetActive(true);
		kParticles.Emit(40);
		kIcon.spriteName = "star_Lit";
		Invoke( "StopParticles", 1.8f );
		Mgr< SoundMgr >.inst.PlayFx("VictoryEarnStar");
	}
	
	protected virtual void StopParticles()
	{
		kParticles.gameObject.SetActive(false);
	}

	public virtual void OnDone ()
	{
		Hide();
		if( m_list.Count > 0 )
		{
			string sNext = m_list[0];
			m_list.RemoveAt(0);
			Popup( sNext, null );
		}
	}
}
