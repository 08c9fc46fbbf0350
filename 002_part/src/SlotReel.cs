/*
 * Drives one slot-machine reel of seven icon groups. InitReel records the starting layout once,
 * restacks the groups 140 units apart and gives each a random icon. StartSpin tweens a value from
 * 0 to 1, which UpdateSpin turns into downward scrolling that wraps groups back to the top, and
 * SpinDone then snaps the parent so group 0 lands in place. The winning icon can arrive before or
 * after the spin ends: it is stored, then shown on group 0 late in the spin, or at once if the
 * reel has stopped. DimReel and ResetReel fade and restore every icon and label.
 */
using System;
using UnityEngine;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class SlotReel : MonoBehaviour {
	public Transform kGroup0;
	public Transform kGroup1;
	public Transform kGroup2;
	public Transform kGroup3;
	public Transform kGroup4;
	public Transform kGroup5;
	public Transform kGroup6;
	public UISprite kItem0;
	public UISprite kItem1;
	public UISprite kItem2;
	public UISprite kItem3;
	public UISprite kItem4;
	public UISprite kItem5;
	public UISprite kItem6;
	public UILabel kText0;
	public UILabel kText1;
	public UILabel kText2;
	public UILabel kText3;
	public UILabel kText4;
	public UILabel kText5;
	public UILabel kText6;
	public Transform kItemParent;
	/// <summary>
	/// Parent's y as first laid out, read on the first InitReel only and written back on every
	/// later InitReel to undo SpinDone's snap.
	/// </summary>
	protected float kItemParentY;
	public SlotDialog kSlotDialog;
	protected UnityScript.Lang.Array aAllItems;
	protected UnityScript.Lang.Array aAllText;
	protected UnityScript.Lang.Array aAllGroups;
	protected float kStartY;
	/// <summary>
	/// One spacing below group 6's starting y; a group that scrolls below this wraps back to the
	/// top.
	/// </summary>
	protected float kEndY;
	protected float fSpaceBetweenItems;
	/// <summary>
	/// Scales diamond counts on random icons; 1.0 unless the current level supplies another value.
	/// </summary>
	protected float m_diamondMultiplier;
	protected string m_winningSprite;
	protected string m_winningText;
	/// <summary>
	/// While set, UpdateWinning leaves group 0's random icon in place.
	/// </summary>
	protected bool m_bDim;
	/// <summary>
	/// Set by SpinDone, so a winning icon that arrives after the spin is applied at once.
	/// </summary>
	protected bool m_bDone;
	protected string[] s_aItemsToWin;
	protected int s_maxItem;
	protected int[] s_aDiamondNums;
	protected int[] s_aGoldNums;
	/// <summary>
	/// Last tween value UpdateSpin saw, so each update moves by the change rather than the total.
	/// </summary>
	protected float m_fValue;
	
	public SlotReel() {
		// Sprite names UpdateIcon picks from; only indices below s_maxItem are drawn.
		s_aItemsToWin = new string[]{"coinBig", "justDiamond_HudIconLG", "bIcon_Smash", "bIcon_Revive", "bIcon_Boom", "bIcon_Column", "fpNomNom0007", "justCake_hudIconSM", "voucher"};
		s_maxItem = 7;
		// Diamond amounts are multiplied by the level multiplier in UpdateIcon; gold amounts are
		// shown as listed.
		s_aDiamondNums = new int[]{10, 20, 40, 50, 75, 150, 300};
		s_aGoldNums = new int[]{1, 2, 5};
	}
	
	public virtual void Start() {
	}
	
	public virtual void InitReel() {
		DebugInternal.LogWarning(RuntimeServices.op_Addition("InitReel ", gameObject.activeSelf));
		m_winningSprite = string.Empty;
		m_winningText = string.Empty;
		m_bDim = false;
		m_bDone = false;
		fSpaceBetweenItems = 140;
		// Reset so the first UpdateSpin of the next spin measures its step from 0, matching the
		// tween's start value.
		m_fValue = 0;
		// aAllItems is null only before the first InitReel, so the editor layout is read once;
		// later calls would read positions already restacked or scrolled.
		if (RuntimeServices.EqualityOperator(aAllItems, null)) {
			kStartY = kGroup0.gameObject.transform.localPosition.y;
			kEndY = kGroup6.gameObject.transform.localPosition.y-fSpaceBetweenItems;
			kItemParentY = kItemParent.gameObject.transform.localPosition.y;
		}
		aAllItems = new UISprite[7];
		aAllItems = new UISprite[]{kItem0, kItem1, kItem2, kItem3, kItem4, kItem5, kItem6};
		aAllText = new UILabel[7];
		aAllText = new UILabel[]{kText0, kText1, kText2, kText3, kText4, kText5, kText6};
		aAllGroups = new Transform[7];
		aAllGroups = new Transform[]{kGroup0, kGroup1, kGroup2, kGroup3, kGroup4, kGroup5, kGroup6};
		// Undoes SpinDone's move of the parent, so every spin starts from the same place.
		var kParentPosition = kItemParent.gameObject.transform.localPosition;
		kParentPosition.y = kItemParentY;
		kItemParent.gameObject.transform.localPosition = kParentPosition;
		var kGroupPosition = kGroup0.gameObject.transform.localPosition;
		// Groups are stacked from 420 down to -420 (3×140 to -3×140), with group 3 at 0.
		kGroupPosition.y = fSpaceBetweenItems*3;
		kGroup0.gameObject.transform.localPosition = kGroupPosition;
		kGroupPosition = kGroup1.gameObject.transform.localPosition;
		kGroupPosition.y = fSpaceBetweenItems*2;
		kGroup1.gameObject.transform.localPosition = kGroupPosition;
		kGroupPosition = kGroup2.gameObject.transform.localPosition;
		kGroupPosition.y = fSpaceBetweenItems;
		kGroup2.gameObject.transform.localPosition = kGroupPosition;
		kGroupPosition = kGroup3.gameObject.transform.localPosition;
		kGroupPosition.y = 0;
		kGroup3.gameObject.transform.localPosition = kGroupPosition;
		kGroupPosition = kGroup4.gameObject.transform.localPosition;
		kGroupPosition.y = -fSpaceBetweenItems;
		kGroup4.gameObject.transform.localPosition = kGroupPosition;
		kGroupPosition = kGroup5.gameObject.transform.localPosition;
		kGroupPosition.y = -fSpaceBetweenItems*2;
		kGroup5.gameObject.transform.localPosition = kGroupPosition;
		kGroupPosition = kGroup6.gameObject.transform.localPosition;
		kGroupPosition.y = -fSpaceBetweenItems*3;
		kGroup6.gameObject.transform.localPosition = kGroupPosition;
		m_diamondMultiplier = 1.0f;
		var currentLevel = M3Model.instance.GetCurrentLevel();
		if (currentLevel != null) m_diamondMultiplier = currentLevel.GetDiamondMultiplier();
		UpdateIcon(kItem0, kText0, m_diamondMultiplier);
		UpdateIcon(kItem1, kText1, m_diamondMultiplier);
		UpdateIcon(kItem2, kText2, m_diamondMultiplier);
		UpdateIcon(kItem3, kText3, m_diamondMultiplier);
		UpdateIcon(kItem4, kText4, m_diamondMultiplier);
		UpdateIcon(kItem5, kText5, m_diamondMultiplier);
		UpdateIcon(kItem6, kText6, m_diamondMultiplier);
	}
	
	protected virtual void UpdateIcon(UISprite kItem, UILabel kText, float diamondMultiplier) {
		kText.gameObject.SetActive(false);
		// The integer Range excludes its upper bound, so indices 0 to 6 are drawn.
		kItem.spriteName = s_aItemsToWin[UnityEngine.Random.Range(0, s_maxItem)];
		if (kItem.spriteName == "coinBig") {
			kText.gameObject.SetActive(true);
			kText.text = s_aGoldNums[UnityEngine.Random.Range(0, Extensions.get_length(s_aGoldNums))].ToString();
		}
		if (kItem.spriteName == "justDiamond_HudIconLG") {
			kText.gameObject.SetActive(true);
			var iDiamonds = s_aDiamondNums[UnityEngine.Random.Range(0, Extensions.get_length(s_aDiamondNums))];
			// Truncates toward zero: 75 diamonds at multiplier 1.5 shows 112.
			iDiamonds = (int) (iDiamonds*diamondMultiplier);
			kText.text = iDiamonds.ToString();
		}
	}
	
	public virtual void StartSpin(float fSpinTime, bool bDim) {
		m_bDim = bDim;
		// iTween calls UpdateSpin by name with each value from 0 to 1 and calls SpinDone at the
		// end; the spin starts after a 0.1 second delay.
		iTween.ValueTo(gameObject, iTween.Hash(new object[]{"from", 0f, "to", 1.0f, "delay", 0.1f, "time", fSpinTime, "onupdate", "UpdateSpin", "easetype", "easeInOutQuad", "onComplete", "SpinDone"}));
		DebugInternal.LogWarning(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Spin Start ", kItemParent.gameObject.transform), " "), this.gameObject.activeSelf));
	}
	
	public virtual void StopSpin() {
		// Stops every iTween on this object, including the spin's value tween.
		iTween.Stop(gameObject);
	}
	
	public virtual void UpdateWinningIcon(string sName, string sNum) {
		m_winningSprite = sName;
		m_winningText = sNum;
		// Before the spin is done, the stored values are applied later by UpdateSpin or by a later
		// call here.
		if (m_bDone) UpdateWinning();
	}

	protected virtual void UpdateWinning() {
		if (m_bDim) return;
		// Without a reward yet, group 0 falls back to a diamond with no count and an error is
		// logged.
		if (m_winningSprite == string.Empty) {
			m_winningSprite = "justDiamond_HudIconLG";
			m_winningText = string.Empty;
			DebugInternal.LogError("UpdateWinning doesn't have a reward yet");
		}
		kItem0.spriteName = m_winningSprite;
		// Only coin and diamond icons show a count label.
		if (kItem0.spriteName == "coinBig" || kItem0.spriteName == "justDiamond_HudIconLG") {
			kText0.gameObject.SetActive(true);
			kText0.text = m_winningText;
		} else kText0.gameObject.SetActive(false);
	}
	
	protected virtual void UpdateSpin(float fValue) {
		float fSpinDistance = 20050;
		// Spreads 20050 units of travel over the tween: going from 0.50 to 0.51 moves every group
		// down 200.5.
		var fStep = fSpinDistance*(fValue-m_fValue);
		m_fValue = fValue;
		for (var i = 0; i < aAllGroups.length; i++) {
			object kGroupObj = aAllGroups[i];
			if (!(kGroupObj is Transform)) kGroupObj = RuntimeServices.Coerce(kGroupObj, typeof(Transform));
			var kGroup = (Transform) kGroupObj;
			var fNewY = kGroup.localPosition.y-fStep;
			// 980 is 7×140, so a wrapped group re-enters above the others at the same spacing; the
			// loop handles a step that passes more than one wrap.
			while (fNewY < kEndY) {
				fNewY += 980;
				// In the last 6% of the tween, group 0 takes the winning icon each time it wraps,
				// so the reel stops on it.
				if (i == 0 && fValue > 0.94f) UpdateWinning();
				else if (UnityEngine.Random.Range(0, 20) < 10) {
					object kItemObj = aAllItems[i];
					if (!(kItemObj is UISprite)) kItemObj = RuntimeServices.Coerce(kItemObj, typeof(UISprite));
					var kItem = (UISprite) kItemObj;
					object kTextObj = aAllText[i];
					if (!(kTextObj is UILabel)) kTextObj = RuntimeServices.Coerce(kTextObj, typeof(UILabel));
					var kText = (UILabel) kTextObj;
					this.UpdateIcon(kItem, kText, m_diamondMultiplier);
				}
			}
			var localPosition = kGroup.localPosition;
			localPosition.y = fNewY;
			kGroup.localPosition = localPosition;
		}
	}
	
	protected virtual void SpinDone() {
		var fGroupY = kGroup0.transform.localPosition.y;
		// Moves the parent by minus group 0's offset, so group 0 ends where the parent stood
		// before the snap: with the parent at 0 and group 0 at 35, the parent tweens to -35.
		var fTargetY = kItemParent.gameObject.transform.localPosition.y-fGroupY;
		iTween.MoveTo(kItemParent.gameObject, iTween.Hash(new object[]{"y", fTargetY, "time", 0.2f, "islocal", true, "easetype", "easeInQuint"}));
		Mgr<SoundMgr>.inst.PlayFx("SlotReelsStop");
		m_bDone = true;
	}
	
	public virtual void DimReel() {
		m_bDim = true;
		// aAllItems is null until InitReel has run; aAllText is indexed by the same i, so both
		// hold seven entries.
		if (aAllItems != null) {
			for (var i = 0; i < aAllItems.length; i++) {
				object kItemObj = aAllItems[i];
				if (!(kItemObj is UISprite)) kItemObj = RuntimeServices.Coerce(kItemObj, typeof(UISprite));
				var kItem = (UISprite) kItemObj;
				kItem.alpha = 0.3f;
				object kTextObj = aAllText[i];
				if (!(kTextObj is UILabel)) kTextObj = RuntimeServices.Coerce(kTextObj, typeof(UILabel));
				var kText = (UILabel) kTextObj;
				kText.alpha = 0.3f;
			}
		}
	}
	
	public virtual void ResetReel() {
		m_bDim = false;
		if (aAllItems != null) {
			for (var i = 0; i < aAllItems.length; i++) {
				object kItemObj = aAllItems[i];
				if (!(kItemObj is UISprite)) kItemObj = RuntimeServices.Coerce(kItemObj, typeof(UISprite));
				var kItem = (UISprite) kItemObj;
				kItem.alpha = 1.0f;
				object kTextObj = aAllText[i];
				if (!(kTextObj is UILabel)) kTextObj = RuntimeServices.Coerce(kTextObj, typeof(UILabel));
				var kText = (UILabel) kTextObj;
				kText.alpha = 1.0f;
			}
		}
	}
}
