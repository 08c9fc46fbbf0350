/*
 * Builds a list of store offers for one category the first time it is shown and reuses that list
 * on later shows. ShowPanel reads the category's items from M3Model and keeps the ones that are
 * for sale. It also keeps items that are not for sale if the player bought them or holds the
 * matching rental. Each kept item goes to a new StoreOffer. Every show pushes a navigation
 * handler, and its cancel action asks StoreScene to close the category.
 */
using UnityEngine;

public class StoreCategory : MonoBehaviour
{
	public Transform m_kOfferPrefab;
	public Transform m_kOfferParent;
	public UIScrollView m_kDraggablePanel;
	public UITable m_kTable;

	/// <summary>
	/// Set once the offers exist, so later ShowPanel calls skip the rebuild. Start hides the object
	/// only if ShowPanel has not already run.
	/// </summary>
	protected bool m_bCreatedPanels = false;
	protected StoreScene m_kStoreScene;
	protected int m_iCategory;
	protected int ITEM_COUNT = 4;

	public void Start()
	{
		if (!m_bCreatedPanels)
			HidePanel();
	}

	/// <summary>
	/// Returns true only when exlusion names one of the six rental keys and that rental is active.
	/// Any other string, including an empty one, gives false.
	/// </summary>
	protected bool StillHasRental(string exlusion)
	{
		bool bExcluded = false;
		switch (exlusion)
		{
			case "RENTAL_Health":
				bExcluded = M3Model.instance.m_kPlayer.m_rentalHealth.HasRental();
				break;
			case "RENTAL_Damage":
				bExcluded = M3Model.instance.m_kPlayer.m_rentalDamage.HasRental();
				break;
			case "RENTAL_Diamond":
				bExcluded = M3Model.instance.m_kPlayer.m_rentalDiamond.HasRental();
				break;
			case "RENTAL_Cake":
				bExcluded = M3Model.instance.m_kPlayer.m_rentalCake.HasRental();
				break;
			case "RENTAL_Gems":
				bExcluded = M3Model.instance.m_kPlayer.m_rentalGems.HasRental();
				break;
			case "RENTAL_Revive":
				bExcluded = M3Model.instance.m_kPlayer.m_rentalRevive.HasRental();
				break;
		}
		return bExcluded;
	}

	public void ShowPanel(int iCategory, StoreScene kStoreScene)
	{
		//create the prefabs
		if (m_bCreatedPanels == false)
		{
			m_iCategory = iCategory;
			m_kStoreScene = kStoreScene;
			float iCount = M3Model.instance.GetStoreItemCount(m_iCategory);
			for (int n = 0; n < Mathf.CeilToInt(iCount); n++)
			{
				M3ConsumableData consumableData = M3Model.instance.GetStoreItem(m_iCategory, n);
				if (consumableData == null)
					continue;
				bool bShow = true;
				// An item not for sale is shown only if it was bought at least once, or, with zero
				// purchases, while its exclusive rental is still running.
				if (consumableData.m_forsale == false)
				{
					int iAmount = M3Model.instance.GetNumberPurchased((M3StoreItem)consumableData);
					bool bExcluded = (iAmount > 0);
					if (iAmount <= 0)
						bExcluded = StillHasRental(consumableData.m_sExclusive);
					bShow = bExcluded;
				}

				if (bShow)
				{
					GameObject kOffer = NGUITools.AddChild(m_kOfferParent.gameObject, m_kOfferPrefab.gameObject);
					kOffer.transform.localScale = new Vector3(1, 1, 1);
					StoreOffer kOne = kOffer.GetComponent<StoreOffer>();
					kOne.SetStoreItem(consumableData, kStoreScene);
				}
			}
			m_bCreatedPanels = true;
		}
		// Pushed on every call, including repeat shows where the offers already exist.
		Mgr<InputMgr>.inst.PushNavigation(InputDialog.STOREPANEL, CallableWrapper.From(OnNavigation));
		gameObject.SetActive(true);

		//do any reposition/resize
		m_kTable.Reposition();
		// Runs after the table lays out its children, so the scroll view is reset against the
		// final layout.
		m_kDraggablePanel.ResetPosition();
	}

	public void HidePanel()
	{
		gameObject.SetActive(false);
	}

	public void OnNavigation(InputNavigation navigation)
	{
		switch (navigation)
		{
			case InputNavigation.ENTER:
				break;
			case InputNavigation.CANCEL:
				m_kStoreScene.CloseCategory();
				break;
		}
	}
}
