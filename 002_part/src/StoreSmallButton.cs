/*
 * A store menu button holds one category, shows its localized label and sale icon, and reports
 * clicks to the store scene.
 */
using UnityEngine;

[System.Serializable]
public class StoreSmallButton : MonoBehaviour {
	public StoreScene	kStoreScene;
	public UILabel		txtCat;
	public UISprite		txtIcon;
	public UISprite		saleIcon;
	
	protected StorePanelType	iParentNum;

	// Use this for initialization
	public virtual void Start () {
	
	}
	
	public virtual void InitSmallButton(StorePanelType iParent, bool onSale )
	{
		iParentNum = iParent;
		// MENU, or any category not listed, leaves the label text unchanged.
		switch (iParentNum)
		{
		case StorePanelType.STAMINA:	txtCat.text = Mgr<LocalizationMgr>.inst.StringLookup("STORE_CAT1");	break;
		case StorePanelType.POWERUP:	txtCat.text = Mgr<LocalizationMgr>.inst.StringLookup("STORE_CAT2");	break;
		case StorePanelType.BOOST:		txtCat.text = Mgr<LocalizationMgr>.inst.StringLookup("STORE_CAT3");	break;
		case StorePanelType.GOLD:		txtCat.text = Mgr<LocalizationMgr>.inst.StringLookup("STORE_CAT4");	break;
		};
		
		saleIcon.gameObject.SetActive(onSale);
	}
	
	public virtual void OnButtonClick()
	{
		// CategorySelected ignores a click on the category that is already open.
		kStoreScene.CategorySelected(iParentNum);		
	}

}
