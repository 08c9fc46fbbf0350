/*
 * Shows a category as a popup list inside one of three listing parents. It creates one StoreOffer
 * per item and destroys them again when hidden. ShowDialog stacks offers downward, resets the
 * parent's anchor and plays a scale-up tween. OnBack, also reached through cancel navigation, pops
 * the navigation entry, hides the dialog and closes the category. Start subscribes UpdateItems to
 * M3Model's store transaction event, and OnDestroy removes it.
 */
using System.Collections.Generic;
using UnityEngine;

public class StorePanel : MonoBehaviour
{
	public StoreScene kStoreScene;
	public Transform kStoreOfferPrefab;
	public Transform kListingsParent1;
	public Transform kListingsParent2;
	public Transform kListingsParent3;

	public static int ITEM_COUNT = 4;

	protected float kListingsParentStartY;
	protected List<Transform> kItems;
	protected int m_category;
	protected int m_shift;

	public void Start()
	{
		M3Model.instance.eventStoreTransactionStart += OnStoreStart;
		kListingsParentStartY = 262;
		// Runs before any ShowDialog, while kItems is still null, so here it only deactivates the
		// panel.
		HideDialog();
	}

	public void OnDestroy()
	{
		M3Model.instance.eventStoreTransactionStart -= OnStoreStart;
	}

	public void OnNavigation(InputNavigation navigation)
	{
		switch (navigation)
		{
			case InputNavigation.ENTER:
				break;
			case InputNavigation.CANCEL:
				OnBack();
				break;
		}
	}

	protected void HideAllListingParents()
	{
		kListingsParent1.gameObject.SetActive(false);
		kListingsParent2.gameObject.SetActive(false);
		kListingsParent3.gameObject.SetActive(false);
	}

	public void ShowDialog(int iCategory, int iParentNum)
	{
		Mgr<InputMgr>.inst.PushNavigation(InputDialog.STOREPANEL, CallableWrapper.From(OnNavigation));

		//initialize
		kItems = new List<Transform>();
		float iIndex = 0;
		float iCount = M3Model.instance.GetStoreItemCount(iCategory);

		//create the prefabs
		HideAllListingParents();
		Transform parent = kListingsParent1;

		   // Any iParentNum other than 2 or 3 falls back to the first parent.
		   if (iParentNum == 2)
			parent = kListingsParent2;
		   else if (iParentNum == 3)
			parent = kListingsParent3;

		parent.gameObject.SetActive(true);
		for (int n = 0; n < iCount; n++)
		{
			Transform kOffer = (Transform)Instantiate(kStoreOfferPrefab, new Vector3(0, 0, 0), Quaternion.identity);

			//parent
			kOffer.parent = parent;
			kOffer.localPosition = new Vector3(0, 0, 0);
			Vector3 offerPosition = kOffer.localPosition;
			offerPosition.y = iIndex;
			kOffer.localPosition = offerPosition;

			//scale and roate
			kOffer.localScale = new Vector3(0.93f, 0.93f, 0.93f);

			//pick an illustration
			StoreOffer kOne = kOffer.GetComponent<StoreOffer>();
			kOne.SetStoreItem(M3Model.instance.GetStoreItem(iCategory, n), kStoreScene);

			//add to list
			kItems.Add(kOffer);

			//next
			iIndex -= 150;
		}

		//reposition the anchor
		Vector3 parentPosition = parent.localPosition;
		// The parent moves back to y 262 on every show.
		parentPosition.y = kListingsParentStartY;
		parent.localPosition = parentPosition;

		//animation
		gameObject.SetActive(true);
		Vector3 dialogPosition = gameObject.transform.localPosition;
		dialogPosition.x = 0;
		gameObject.transform.localPosition = dialogPosition;
		dialogPosition = gameObject.transform.localPosition;
		dialogPosition.y = 0;
		gameObject.transform.localPosition = dialogPosition;

		// The panel starts almost invisible and grows to 1.08 over 0.2 seconds.
		gameObject.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
		iTween.ScaleTo(gameObject, iTween.Hash("scale", new Vector3(1.08f, 1.08f, 1.08f), "time", 0.20f,
		"islocal", true, "easeType", "easeOutQuad"));
	}

	public void HideDialog()
	{
		//kill any items
		if (kItems != null)
		{
			// kItems holds only the offers from the last ShowDialog, and the list itself is not
			// cleared.
			for (int n = 0; n < kItems.Count; n++)
				Destroy(kItems[n].gameObject);
		}

		//hide
		gameObject.SetActive(false);
	}

	public void OnBack()
	{
		Mgr<InputMgr>.inst.PopNavigation(InputDialog.STOREPANEL);
		HideDialog();
		kStoreScene.CloseCategory();
	}

	public void Set(int id, int category, int shift)
	{
		//static data
		m_category = category;
		m_shift = shift;

		//update the items
		UpdateItems();
	}

	protected void OnStoreStart(EventData kEvent)
	{
		UpdateItems();
	}

	public void UpdateItems()
	{
	}
}
