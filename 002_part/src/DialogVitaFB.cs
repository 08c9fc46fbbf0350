/*
 * A popup that reports the result of a Facebook feed post. It listens for the feed-started event
 * when a SocialMgr exists and hides itself at Start. FacebookResponded swaps in the localized
 * success or failure text and reveals the close button. Intercepted buttons close the popup only
 * once that button is visible. Closing unhooks the feed-completed handler, pops the GOLDSTORE
 * input dialog and hides the popup after 0.5 seconds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public class DialogVitaFB : RBPopup
{
	public UILabel sText;
	public Transform kButton;
	
	public DialogVitaFB()
	{
	}

	// engine //////////////////////////////////////////////////
	public override void Awake()
	{
	}
	
	public override void Start()
	{
		base.Start();
		if (Mgr<SocialMgr>.inst != null) Mgr<SocialMgr>.inst.facebook.eventFeedStarted += OnFeedStarted;
		Hide();
	}

	public override void OnDestroy()
	{
		if (Mgr<SocialMgr>.inst != null) Mgr<SocialMgr>.inst.facebook.eventFeedStarted -= OnFeedStarted;
	}
	
	public virtual void ShowVitaFB()
	{
	}
	
	protected override void OnInterceptButtons()
	{
		if (kButton.gameObject.activeSelf) OnClose();
	}
	
	public virtual void FacebookResponded(bool bSuccess)
	{
		if (bSuccess) sText.text = Mgr<LocalizationMgr>.inst.StringLookup("DialogVitaFBSuccess");
		else sText.text = Mgr<LocalizationMgr>.inst.StringLookup("DialogVitaFBFailure");
		kButton.gameObject.SetActive(true);
	}
	
	public override void OnClose()
	{
		if (gameObject.activeSelf) {
			Mgr<SocialMgr>.inst.facebook.eventFeedCompleted -= OnFeedCompleted;
			Mgr<InputMgr>.inst.PopDialog(InputDialog.GOLDSTORE);
			Invoke("Hide", 0.5f);
		}
	}

	protected virtual void OnFeedStarted(EventData kEvent)
	{
		ShowVitaFB();
	}
	
	protected virtual void OnFeedCompleted(EventData kEvent)
	{
		var eventFeed = (kEvent as EventFeed);
		FacebookResponded(eventFeed.success);
	}
}
