/*
 * Splits a category into pages of ITEM_COUNT offers laid side by side and builds them once, on the
 * first ShowPanel call. Each page is a StoreCategoryPanel prefab that gets up to four items,
 * fetched by their index across the whole category. Cancel navigation closes the category through
 * StoreScene.
 */
using UnityEngine;

public class StoreCategoryParent : SlidingPanels
{
	public Transform m_kPanelPrefab;
	public Transform m_kPanelsParent;
	public int m_iWidthBetweenPanels = 650;

	protected StoreScene m_kStoreScene;
	protected int m_iCategory;
	protected bool m_bCreatedPanels = false;
	protected int ITEM_COUNT = 4;

	public void Start()
	{
		HidePanel();
		m_bCreatedPanels = false;
	}

	public void ShowPanel(int iCategory, StoreScene kStoreScene)
	{
		//create the prefabs
		if (m_bCreatedPanels == false)
		{
			m_iCategory = iCategory;
			m_kStoreScene = kStoreScene;
			float iCount = M3Model.instance.GetStoreItemCount(m_iCategory);
			// iCount is a float, so the division keeps the fraction: 9 items / 4 = 2.25, which
			// rounds up to 3 pages.
			int iNumPanels = Mathf.CeilToInt(iCount / ITEM_COUNT);
			for (int n = 0; n < iNumPanels; n++)
			{
				Transform kOffer = (Transform)Instantiate(m_kPanelPrefab, new Vector3(0, 0, 0), Quaternion.identity);
				kOffer.parent = m_kPanelsParent;
				kOffer.localScale = new Vector3(1, 1, 1);

				//move the prefab
				Vector3 position = kOffer.localPosition;
				// Pages are spaced along x. With the default width, the third page (n = 2) sits at
				// x = 1300.
				position.x = n * m_iWidthBetweenPanels;
				position.y = 0;
				position.z = 0;
				kOffer.localPosition = position;

				//grab the items
				UnityScript.Lang.Array kItems = new M3ConsumableData[ITEM_COUNT];
				for (int i = 0; i < ITEM_COUNT; i++)
				{
					// Page n asks for indices n*4 to n*4+3. A null result leaves that slot empty,
					// and the offer built for it later hides itself.
					M3ConsumableData consumableData = M3Model.instance.GetStoreItem(m_iCategory, (n * ITEM_COUNT) + i);
					if (consumableData != null)
						kItems[i] = consumableData;
				}
				StoreCategoryPanel kPanel = kOffer.gameObject.GetComponent<StoreCategoryPanel>();
				kPanel.InitPanel(m_iCategory, kItems, this, m_kStoreScene);
			}
			m_bCreatedPanels = true;
		}
		Mgr<InputMgr>.inst.PushNavigation(InputDialog.STOREPANEL, CallableWrapper.From(OnNavigation));
		gameObject.SetActive(true);
	}

	public override void UpdateArrows()
	{
		// Both scroll arrows are always hidden, whatever page is showing.
		leftScrollButton.gameObject.SetActive(false);
		rightScrollButton.gameObject.SetActive(false);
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

	public void HidePanel()
	{
		gameObject.SetActive(false);
	}

}
