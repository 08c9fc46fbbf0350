/*
 * Drives one store offer card. SetStoreItem binds an item and fills the labels. UpdateItem works
 * out the purchase count and the button state. CheckExcluded shows remaining-time text in place of
 * the buy button while an exclusive condition holds. Update rechecks exclusive items every 61
 * frames, and OnBuy spends gold through M3Model or opens the gold store when gold is short.
 */
using UnityEngine;

public class StoreOffer : MonoBehaviour
{
	public UIButton buyButton;
	public UILabel txtOffer;
	public UILabel txtDesc;
	public UILabel txtCost;
	public UILabel txtCount;
	public UISprite m_kIcon;
	public UISprite m_kLock;
	public Transform m_kTimeLeftGroup;
	public UILabel m_kTimeLeft;
	public Transform m_kCounterGroup;
	public UISprite m_kSaleIcon;

	public M3ConsumableData m_kItem;
	protected int m_frame;
	protected StoreScene kStoreScene;
	/// <summary>
	/// Counts frames since the card was created or last handled a buy. OnBuy ignores taps until
	/// this count exceeds 60.
	/// </summary>
	protected int m_Delay = 0;

	public void EnableBuyButton(bool hasGold, bool excluded, bool locked)
	{
		UILabel buttonLabel = buyButton.GetComponentInChildren<UILabel>();
		m_kLock.gameObject.SetActive(false);
		m_kTimeLeftGroup.gameObject.SetActive(false);

		// Checks run in priority order: locked or not for sale, then excluded, then enough gold.
		// With too little gold the button stays enabled, but its label asks the player to get
		// gold.
		if (locked || !m_kItem.m_forsale)
		{
			buyButton.isEnabled = false;
			// The lock icon appears only when the button has a label.
			if (buttonLabel)
			{
				buttonLabel.text = Mgr<LocalizationMgr>.inst.StringLookup("storeLocked");
				ShowLock();
			}
		}
		else
		if (excluded)
		{
			buyButton.isEnabled = false;
			if (buttonLabel) buttonLabel.text = Mgr<LocalizationMgr>.inst.StringLookup("storeBuyButton");
		}
		else
		if (hasGold)
		{
			buyButton.isEnabled = true;
			if (buttonLabel)
				buttonLabel.text = Mgr<LocalizationMgr>.inst.StringLookup("storeBuyButton");
		}
		else
		{
			buyButton.isEnabled = true;
			if (buttonLabel)
				buttonLabel.text = Mgr<LocalizationMgr>.inst.StringLookup("storeGetGold");
		}
	}

	protected void ShowLock()
	{
		m_kIcon.gameObject.SetActive(false);
		m_kLock.gameObject.SetActive(true);
		// Puts the lock 10 units lower on z than the icon. An icon at z 0 puts the lock at -10.
		float iShift = m_kIcon.gameObject.transform.localPosition.z - 10;
		Vector3 lockPosition = m_kLock.gameObject.transform.localPosition;
		lockPosition.z = iShift;
		m_kLock.gameObject.transform.localPosition = lockPosition;
	}

	public void SetStoreItem(M3ConsumableData kItem, StoreScene kStore)
	{
		// A missing item hides the whole card, which is how empty page slots disappear.
		if (kItem == null)
		{
			gameObject.SetActive(false);
			return;
		}

		kStoreScene = kStore;
		if (kItem.m_image != string.Empty)
			m_kIcon.spriteName = kItem.m_image;
		else
			m_kIcon.gameObject.SetActive(false);

		m_kSaleIcon.gameObject.SetActive(kItem.m_onsale);
		m_kCounterGroup.gameObject.SetActive(kItem.m_showcount);

		gameObject.SetActive(true);
		m_kItem = kItem;
		txtOffer.text = Mgr<LocalizationMgr>.inst.StringLookup(m_kItem.m_sId);
		string sDescString = m_kItem.m_sId + "_desc";
		txtDesc.text = Mgr<LocalizationMgr>.inst.StringLookup(m_kItem.m_sId + "_desc");
		txtCost.text = m_kItem.m_cost.ToString();
		UpdateItem();
	}

	protected void UpdateItem()
	{
		//how many purchased... Showing this also => m_kItem.m_iCount
		int iCount = M3Model.instance.GetNumberPurchased((M3StoreItem)m_kItem);
		// Uses the item's own m_iCount first, then the purchase total, and otherwise shows 0.
		if (m_kItem.m_iCount > 0)
			txtCount.text = m_kItem.m_iCount.ToString();
		else if (iCount > 0)
			txtCount.text = iCount.ToString();
		else
			txtCount.text = "0";

		// A powerup whose consumable is still locked gets the locked title and a disabled button
		// through the excluded branch.
		if (m_kItem.m_kPowerup != null && M3Model.instance.IsConsumableUnlocked(m_kItem.m_sId) == false)
		{
			txtOffer.text = Mgr<LocalizationMgr>.inst.StringLookup("storeOfferLocked");
			EnableBuyButton(true, true, false);
		}
		else
		{
			int iGold = M3Model.instance.GetGold();
			bool bExcluded = false;
			if (m_kItem.m_sExclusive != string.Empty)
				bExcluded = CheckExcluded();
			if (bExcluded == false &&
				m_kItem.m_limit != M3StoreItem.UNLIMITED)
			{
				// A limit of 3 with 3 purchases marks the item excluded and disables the button.
				bExcluded = iCount >= m_kItem.m_limit;
			}

			EnableBuyButton(iGold >= m_kItem.m_cost, bExcluded, !m_kItem.IsUnlocked());
		}
	}

	public void Update()
	{
		if (m_kItem != null && string.IsNullOrEmpty(m_kItem.m_sExclusive) == false)
		{
			m_frame++;
			// The counter runs from 1 to 61 before each check. Refreshing only when the item is no
			// longer excluded brings the buy button back once the rental or stamina condition
			// ends.
			if (m_frame > 60)
			{
				if (CheckExcluded() == false)
					UpdateItem();
				m_frame = 0;
			}
		}
		m_Delay++;
	}

	/// <summary>
	/// Changes the card as well as returning a result. When excluded, it hides the buy button and
	/// shows sHasItem in the time-left group. Otherwise it restores the description and the button.
	/// </summary>
	protected bool CheckExcluded()
	{
		bool bExcluded = false;
		string sHasItem = string.Empty;

		switch (m_kItem.m_sExclusive)
		{
			case "RENTAL_Health":
				bExcluded = M3Model.instance.m_kPlayer.m_rentalHealth.HasRental();
				if (bExcluded)
					sHasItem = M3Model.instance.m_kPlayer.m_rentalHealth.LocalizedText("RENTAL_HEALTH");
				break;
			case "RENTAL_Damage":
				bExcluded = M3Model.instance.m_kPlayer.m_rentalDamage.HasRental();
				if (bExcluded)
					sHasItem = M3Model.instance.m_kPlayer.m_rentalDamage.LocalizedText("RENTAL_DAMAGE");
				break;
			case "RENTAL_Diamond":
				bExcluded = M3Model.instance.m_kPlayer.m_rentalDiamond.HasRental();
				if (bExcluded)
					sHasItem = M3Model.instance.m_kPlayer.m_rentalDiamond.LocalizedText("RENTAL_DIAMOND");
				break;
			case "RENTAL_Cake":
				bExcluded = M3Model.instance.m_kPlayer.m_rentalCake.HasRental();
				if (bExcluded)
					sHasItem = M3Model.instance.m_kPlayer.m_rentalCake.LocalizedText("RENTAL_CAKE");
				break;
			case "RENTAL_Gems":
				bExcluded = M3Model.instance.m_kPlayer.m_rentalGems.HasRental();
				if (bExcluded)
					sHasItem = M3Model.instance.m_kPlayer.m_rentalGems.LocalizedText("RENTAL_GEMS");
				break;
			case "RENTAL_Revive":
				bExcluded = M3Model.instance.m_kPlayer.m_rentalRevive.HasRental();
				if (bExcluded)
					sHasItem = M3Model.instance.m_kPlayer.m_rentalRevive.LocalizedText("RENTAL_REVIVE");
				break;
			// Infinite stamina alone excludes the item with the plain stamina text. An active
			// stamina rental excludes it with the rental's own text.
			case "InfiniteStamina":
				bExcluded = M3Model.instance.HasInfiniteStamina();
				if (M3Model.instance.m_kPlayer.m_rentalStamina.HasRental())
				{
					bExcluded = true;
					sHasItem = M3Model.instance.m_kPlayer.m_rentalStamina.LocalizedText("RENTAL_STAMINA");
				}
				else
					sHasItem = Mgr<LocalizationMgr>.inst.StringLookup("RENTAL_STAMINA");
				break;
			case "FullStamina":
				int iMaxStam = M3Model.instance.GetMaxStamina();
				bExcluded = M3Model.instance.HasInfiniteStamina();
				if (!bExcluded)
					bExcluded = M3Model.instance.GetStamina() >= iMaxStam;
				sHasItem = Mgr<LocalizationMgr>.inst.StringLookup("STORE_FULLSTAMINA");
				break;
		}

		if (!bExcluded)
		{
			txtDesc.text = Mgr<LocalizationMgr>.inst.StringLookup(m_kItem.m_sId + "_desc");
			buyButton.gameObject.SetActive(true);
		}
		else
		{
			m_kTimeLeftGroup.gameObject.SetActive(true);
			buyButton.gameObject.SetActive(false);
			m_kTimeLeft.text = sHasItem;
		}

		return bExcluded;
	}

	public void OnBuy()
	{
		if (m_Delay > 60)
		{
			if (M3Model.instance.GetGold() >= m_kItem.m_cost)
			{
				kStoreScene.PurchaseStarted();
				M3Model.instance.BuyStoreItem((M3StoreItem)m_kItem);
				UpdateItem();
			}
			else
			{
				// Looks up the scene by the object name Store, then opens the gold store for this
				// item.
				kStoreScene = GameObject.Find("Store").GetComponent<StoreScene>();
				kStoreScene.ShowGoldStore(m_kItem.m_sId);
			}
			m_Delay = 0;
		}
	}
}
