/*
 * Grants and presents the Facebook reward from the player's pending rewards. Start hides the popup
 * and its particles and listens for the model's pending-reward event. ShowReward looks for a
 * REWARD_FACEBOOK entry, pushes FBREWARD navigation and asks the server to consume the reward. On
 * success the model's reward list is cleared, the reward is granted and the player is saved; the
 * icon, labels and centred position are then filled in before the popup appears with a delayed
 * punch and particle burst. The static open flag turns away further requests while one is in
 * flight or shown, and HideReward resets it and raises the closed event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boo.Lang;
using Boo.Lang.Runtime;

[Serializable]
public class FacebookReward : MonoBehaviour
{
	public UILabel txtTitle;
	public UILabel txtDesc;
	public UILabel txtReward;
	public UISprite kIcon; 
	public ParticleSystem kParticles;
	
	protected string m_reward;
	
	[NonSerialized]
	public static bool open;
	
	public FacebookReward()
	{
		m_reward = string.Empty;
	}

	// engine //////////////////////////////////////////////////
	public virtual void Start()
	{
		StopParticles();
		HideReward();
		M3Model.instance.eventPendingReward += OnShowReward;
	}
	
	public virtual void OnDestroy()
	{
		M3Model.instance.eventPendingReward -= OnShowReward;
	}
	
	public virtual void OnNavigation(InputNavigation navigation)
	{
		// ENTER is ignored; only CANCEL closes the popup.
		if (navigation == InputNavigation.ENTER) {
		} else if (navigation == InputNavigation.CANCEL) {
			CloseReward();
		}
	}
	
	public virtual bool ShowReward()
	{
		// While a reward is already open, this returns true so callers treat it as handled.
		if (open) return true;
		string[] rewards = M3Model.instance.GetPendingRewards();
		
		int i = 0;
		// The loop stops at the first REWARD_FACEBOOK entry. With none found, the popup is hidden,
		// the closed event is raised and false is returned.
		while (i < rewards.Length) {
			m_reward = rewards[i];
			
			if (m_reward == "REWARD_FACEBOOK") {
				DebugInternal.LogWarning("ShowFBReward - " + m_reward);
				Mgr<InputMgr>.inst.PushNavigation(InputDialog.FBREWARD, new BooCallable(navigation => OnNavigation((InputNavigation)navigation)));
				// The reward is granted and shown once the server has consumed it (onSuccess); the
				// call runs on the server's object, since this popup stays inactive until then.
				M3Server.inst.StartCoroutine(M3Server.inst.ConsumePendingReward(m_reward, new BooCallable(result => onSuccess((Hashtable)result)), new BooCallable(error => onFailure((string)error))));
				open = true;
				M3Model.instance.eventFBRewardOpen.Dispatch();
				return true;
			}
			
			i++;
		}
		
		HideReward();
		return false;
	}
	
	protected virtual void onFailure(string error)
	{
		// Only this reward leaves the local queue; the others (e.g. the daily reward) stay pending.
		var pending = new System.Collections.Generic.List<string>(M3Model.instance.GetPendingRewards());
		pending.Remove(m_reward);
		M3Model.instance.m_kPlayer.m_aPendingRewards = pending.ToArray();
		HideReward();
	}
	
	protected virtual void onSuccess(Hashtable result)
	{
		UpdateReward();
	}
	
	protected virtual void UpdateReward()
	{
		M3Model.instance.ClearRewardList();
		M3Model.instance.GrantReward(m_reward);
		M3Model.instance.m_kPlayer.ForceSave();
		
		var rewardList = M3Model.instance.GetRewardList();
		// If granting produced no reward entry, the popup is never activated.
		if (rewardList.Count == 0) return;
		
		var reward = rewardList[0];
		
		if (null != reward) {
			RewardType type = reward.type;
			
			// Only GOLD and WOOD pick a specific icon; other types keep the current sprite.
			if (RewardType.GOLD == type) kIcon.spriteName = "coinBig";
			else if (RewardType.WOOD == type) kIcon.spriteName = "justDiamond_HudIconLG";
		}
		
		kIcon.gameObject.SetActive(true);
		txtTitle.text = Mgr<LocalizationMgr>.inst.StringLookup("FBRewardTitle");
		txtDesc.text = Mgr<LocalizationMgr>.inst.StringLookup("FBRewardDesc");
		txtReward.text = reward.count.ToString();
		Invoke("PunchReward", 0.4f);
		
		int centerX = 0;
		Vector3 localPosition = gameObject.transform.localPosition;
		float x = (float)centerX;
		localPosition.x = x;
		gameObject.transform.localPosition = localPosition;
		int centerY = 0;
		Vector3 localPosition2 = gameObject.transform.localPosition;
		float y = (float)centerY;
		localPosition2.y = y;
		gameObject.transform.localPosition = localPosition2;
		gameObject.SetActive(true);
	}
	
	public virtual void HideReward()
	{
		gameObject.SetActive(false);
		open = false;
		M3Model.instance.eventFBRewardClosed.Dispatch();
	}
	
	public virtual void CloseReward()
	{
		if (gameObject.activeSelf) {
			Mgr<InputMgr>.inst.PopNavigation(InputDialog.FBREWARD);
			M3Model.instance.eventWood.Dispatch();
			M3Model.instance.eventGold.Dispatch();
			HideReward();
		}
	}
	
	protected virtual void PunchReward()
	{
		// Punches the icon to 1.6 times its current x scale over 0.7 s, emits 40 particles and
		// turns the particles off after 1.8 s.
		float punchAmount = kIcon.gameObject.transform.localScale.x * 1.6f;
		Hashtable args = iTween.Hash(new object[] { "x", punchAmount, "y", punchAmount, "time", 0.7f });
        iTween.PunchScale(kIcon.gameObject, args);
		kParticles.gameObject.SetActive(true);
		kParticles.Emit(40);
		Invoke("StopParticles", 1.8f);
	}
	
	protected virtual void StopParticles()
	{
		kParticles.gameObject.SetActive(false);
	}
	
	protected virtual void OnShowReward(EventData kEvent)
	{
		ShowReward();
	}
}
