/*
 * Fills one page with a StoreOffer per entry of kItems, stopping at the category's item count or
 * the array length, whichever is smaller. Null entries produce offers that hide themselves.
 */
using UnityEngine;

public class StoreCategoryPanel : MonoBehaviour
{
	public Transform kOfferPrefab;
	protected StoreCategoryParent m_kParent;
	protected StoreScene m_kStore;

	public void InitPanel(int iCategory, UnityScript.Lang.Array kItems, StoreCategoryParent kParent, StoreScene kStore)
	{
		m_kParent = kParent;
		m_kStore = kStore;
		int iMax = M3Model.instance.GetStoreItemCount(iCategory);
		for (int n = 0; n < iMax && n < kItems.length; n++)
		{
			GameObject kOffer = NGUITools.AddChild(gameObject, kOfferPrefab.gameObject);
			StoreOffer kOne = kOffer.GetComponent<StoreOffer>();
			kOne.SetStoreItem(kItems[n] as M3ConsumableData, m_kStore);
		}
	}
}
