/*
 * Shows a list of slot rewards one at a time. InitSlotResultDialog empties the list, SetReward
 * appends sprite, text and title in call order, and SetDialogPosition picks the position and final
 * scale. ShowDialog displays the current entry, punches the icon, then calls itself again every
 * two seconds. Once the list is used up it tells the slot dialog, or if that is unset the daily
 * dialog, that results are done.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public class SlotResultDialog : MonoBehaviour {
	public SlotDialog kSlotDialog;
	public DailyRewardSlotDialog kDailyDialog;
	public UILabel kTxtLabel;
	public UISprite kIcon;
	public ParticleSystem kParticles;
	public UILabel kTxtRewardNum;
	public VoucherLocalization kVoucherLocalization;
	/// <summary>
	/// ShowDialog scales up to this, and it stays 0 until SetDialogPosition runs.
	/// </summary>
	protected float fFinalScale;
	protected List<List<string>> aRewards;
	protected int iCurrIndex;
	
	public virtual void Start() {
		StopParticles();
	}
	
	public virtual void InitSlotResultDialog() {
		HideDialog();
		iCurrIndex = 0;
		// SetReward appends to this list, so InitSlotResultDialog must run first.
		aRewards = new List<List<string>>();
	}
	
	public virtual void SetReward(int index, string sSpriteName, string sText, string sTitle) {
		var list = new List<string>();
		list.Add(sSpriteName);
		list.Add(sText);
		list.Add(sTitle);
		aRewards.Add(list);
	}
	
	public virtual void SetDialogPosition(bool bCenterY) {
		if (bCenterY) {
			var localPosition = gameObject.transform.localPosition;
			localPosition.y = -140;
			gameObject.transform.localPosition = localPosition;
			fFinalScale = 1.2f;
		} else {
			var localPosition = gameObject.transform.localPosition;
			localPosition.y = 11;
			gameObject.transform.localPosition = localPosition;
			fFinalScale = 1.0f;
		}
	}
	
	public virtual void ShowDialog() {
		gameObject.SetActive(true);
		var count = aRewards.Count;
		if (iCurrIndex < count) {
			kIcon.spriteName = aRewards[iCurrIndex][0];
			// Substring needs a sprite name of at least four characters.
			if (kIcon.spriteName.Substring(0, 4) == "vouc") kVoucherLocalization.LocalizeVoucher();
			kTxtLabel.text = aRewards[iCurrIndex][1];
			var sString = aRewards[iCurrIndex][2];
			// An empty title becomes the localized reward number, which counts from 1: the first
			// reward passes value 1.
			if (sString == string.Empty) {
				var hash = new Boo.Lang.Hash();
				hash.Add("value", iCurrIndex+1);
				sString = Mgr<LocalizationMgr>.inst.StringLookup("slotRewardNumber", hash);
			}
			kTxtRewardNum.text = sString;
			gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
			iTween.ScaleTo(gameObject, iTween.Hash(new object[]{"scale", new Vector3(fFinalScale, fFinalScale, fFinalScale), "time", 0.2f, "easetype", "easeOutQuad"}));
			// Punch runs 0.4 seconds in, after the 0.2 second scale-up has finished.
			Invoke("PunchReward", 0.4f);
			Mgr<SoundMgr>.inst.PlayFx("Slot_Reward_Med");
			iCurrIndex++;
			// iCurrIndex is already advanced here, so this extra sound plays only for the first
			// reward.
			if (iCurrIndex == 1) Mgr<SoundMgr>.inst.PlayFx("SlotReward");
			Invoke("ShowDialog", 2);
		} else if (kSlotDialog) kSlotDialog.ResultIsDone();
		else if (kDailyDialog) kDailyDialog.ResultIsDone();
	}
	
	protected virtual void PunchReward() {
		// Punch size follows the icon's current scale: at scale 1 the punch is 1.6.
		var fPunch = kIcon.gameObject.transform.localScale.x*1.6f;
		iTween.PunchScale(kIcon.gameObject, iTween.Hash(new object[]{"x", fPunch, "y", fPunch, "time", 0.7f}));
		kParticles.Emit(50);
		Invoke("StopParticles", 1.8f);
	}
	
	protected virtual void StopParticles() {
		kParticles.emissionRate = 0;
		kParticles.Stop();
	}
	
	public virtual void HideDialog() {
		gameObject.SetActive(false);
	}
}
