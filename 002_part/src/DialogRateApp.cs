/*
 * Asks the player to rate the app when RatingMgr allows it. Showing it pushes a GOLDSTORE input
 * dialog whose intercepted buttons count as Later, records the source tag and logs an analytics
 * open event. Each of the Rate, Later and Never choices informs RatingMgr, logs an event tagged
 * with the same source, sends poll rank 5, 1 or 0 to the server and closes. The static instance is
 * set at Start and cleared on destroy only if it still points here.
 */
using System;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public class DialogRateApp : RBPopup
{
	[NonSerialized]
	public static DialogRateApp instance;
	
	protected string m_source;
	
	public DialogRateApp()
	{
	}

	// engine //////////////////////////////////////////////////
	public override void Start()
	{
		base.Start();
		Hide();
		instance = this;
	}
	
	public override void OnDestroy()
	{
		if (instance == this)
        {
            instance = null;
        }
	}
	
	public virtual void ShowDialogRateApp(string source, bool bSessions)
	{
		if (Mgr<RatingMgr>.inst.CanShowRatingDialog(bSessions))
        {
            Mgr<InputMgr>.inst.PushDialog(InputDialog.GOLDSTORE, new BooCallable(args => OnInterceptButtons()));
            Mgr<RatingMgr>.inst.Show();
            m_source = source;
            M3Model.instance.GetAnalytics().SubmitAnalytics(M3Analytics.GA_DESIGN, "RatingDialogOpen" + '.' + m_source);
            Show();
        }
	}
	
	protected override void OnInterceptButtons()
	{
		OnLater();
	}
	
	public virtual void OnRate()
	{
		Mgr<RatingMgr>.inst.Rate();
		
		M3Model.instance.GetAnalytics().SubmitAnalytics(M3Analytics.GA_DESIGN, "RatingDialogRate" + '.' + m_source);
		SendPoll(5);
		OnClose();
	}
	
	public virtual void OnLater()
	{
		Mgr<RatingMgr>.inst.Later();
		M3Model.instance.GetAnalytics().SubmitAnalytics(M3Analytics.GA_DESIGN, "RatingDialogLater" + '.' + m_source);
		SendPoll(1);
		OnClose();
	}
	
	public virtual void OnNever()
	{
		Mgr<RatingMgr>.inst.Never();
		M3Model.instance.GetAnalytics().SubmitAnalytics(M3Analytics.GA_DESIGN, "RatingDialogNever" + '.' + m_source);
		SendPoll(0);
		OnClose();
	}
	
	public override void OnClose()
	{
		// The activeSelf check keeps a second close from popping the input dialog again.
		if (gameObject.activeSelf) {
			Mgr<InputMgr>.inst.PopDialog(InputDialog.GOLDSTORE);
			Invoke("Hide", 0.3f);
		}
	}
	
	protected virtual void SendPoll(int rank)
	{
		// The poll runs as a coroutine on this popup, and a server error is only logged.
		StartCoroutine(M3Server.inst.SetPollResult(m_source, rank, new BooCallable(args => OnServerDone()), new BooCallable(error => OnServerError((string)error))));
	}
	
	protected virtual void OnServerDone()
	{
	}
	
	protected virtual void OnServerError(string error)
	{
		DebugInternal.LogError("Rating error");
	}
}
