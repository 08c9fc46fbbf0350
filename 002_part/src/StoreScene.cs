/*
 * Drives the store window: four small buttons on a main menu lead to the stamina, power-up and
 * boost item panels, or to a separate gold-purchase overlay. iCurrCategory records which of these
 * is open, so HidePanels knows how to close it. Other scenes choose the panel to open and the
 * scene to return to through static fields set before the store starts. Completed store
 * transactions arrive through a model event and are confirmed with the server. A status panel
 * shows purchasing and success, and an error dialog reports failures.
 */
using UnityEngine;

[System.Serializable]
public class StoreScene : RBWindow {
	public GoldStorePrefab	goldStore;
	public StoreSmallButton kSmallButton1;
	public StoreSmallButton kSmallButton2;
	public StoreSmallButton kSmallButton3;
	public StoreSmallButton kSmallButton4;
	public StoreCategory	kStoreCat1;
	public StoreCategory	kStoreCat2;
	public StoreCategory	kStoreCat3;
	public Transform		kMainMenu;
	public Transform		kBackButton;
	public UILabel			kTitleText;
	public Transform		kSuccessPanel;
	public UILabel			kSuccessPanelHeader;
	public UILabel			kSuccessPanelMessage;
	public VitaPage			kVitaPage;

	/// <summary>
	/// Panel currently shown; MENU means the small-button menu. HidePanels reads it before
	/// resetting it, so it must match what is actually open.
	/// </summary>
	protected StorePanelType	iCurrCategory;
	[System.NonSerialized]
	public static StorePanelType	s_target = StorePanelType.MENU;
	[System.NonSerialized]
	public static SceneName		s_returnScene = SceneName.STORE;

	public StoreScene() : base() {
		m_sPageName = SceneName.STORE;
	}
	
	public static void SetTarget(StorePanelType category)
	{
		StoreScene.s_target = category;
		
		// Also applies the category to the live store instance at once, so calling this while the
		// store is showing switches its panel immediately.
		MasterUIScene.inst.kStoreScene.CategorySelected(category);
	}
	
	public static void SetReturn(SceneName returnScene)
	{
		StoreScene.s_returnScene = returnScene;
	}
	
	override public void StartScene()
	{
		base.StartScene();
		
		M3Model model = M3Model.instance;
		// Subscribed here and removed only in OnDestroy, so it stays active across CloseScene and
		// RestartScene; RestartScene does not subscribe again.
		model.eventStoreTransactionComplete += OnStoreDone;
		
		model.GetAnalytics().SubmitAnalytics(M3Analytics.GA_DESIGN, "SceneStore");
		
		// Each button gets its category and whether the model reports a sale item in the matching
		// store category, which drives its sale icon.
		kSmallButton1.InitSmallButton(StorePanelType.STAMINA, model.HasSaleItem(M3StoreItem.CAT_STAMINA));
		kSmallButton2.InitSmallButton(StorePanelType.POWERUP, model.HasSaleItem(M3StoreItem.CAT_POWERUP));
		kSmallButton3.InitSmallButton(StorePanelType.BOOST, model.HasSaleItem(M3StoreItem.CAT_BOOST));
		kSmallButton4.InitSmallButton(StorePanelType.GOLD, model.HasSaleItem(M3StoreItem.CAT_GOLD));
		
		kTitleText.text = Mgr<LocalizationMgr>.inst.StringLookup("StoreTitle");
		HideSuccessPanel();
		
		kBackButton.gameObject.SetActive(false);
		
		iCurrCategory = StorePanelType.MENU;
		
		goldStore.gameObject.SetActive(false);
		int yVal = 0;
		// The gold store starts hidden with its local y reset to 0, keeping x and z.
		goldStore.transform.localPosition = new Vector3(goldStore.transform.localPosition.x, yVal, goldStore.transform.localPosition.z);
		// The gold store calls OnCloseStore when it closes itself.
		goldStore.SetCallback(CallableWrapper.From(OnCloseStore));

		// OpenCategory is run by name after 0.1s. With no target, the first-time check waits 1s,
		// and CategorySelected cancels it if the player picks a category first.
		if (s_target != StorePanelType.MENU) {
			iCurrCategory = s_target;
			Invoke("OpenCategory", 0.1f);
		} else {
			Invoke("CheckFirstTime", 1f);
		}
	}
	
	override protected void RestartScene()
	{
		base.RestartScene();
		
		HideSuccessPanel();
		HidePanels();
		
		if (s_target != StorePanelType.MENU) {
			iCurrCategory = s_target;
			Invoke("OpenCategory", 0.1f);
		} else {
			// Unlike StartScene, a restart with no target shows the menu directly and runs no
			// first-time check.
			ShowMainMenu();
		}
	}
	
	override public void CloseScene()
	{
		HidePanels();
		
		base.CloseScene();
	}
	
	override public void CheckFirstTime()
	{
		// Players with gold get the power-up tutorial; with 0 gold or less they get the no-gold
		// prompt instead.
		if (M3Model.instance.GetGold() > 0)
			M3Model.instance.GetFirstTimeHandler().CheckFirstTime("TUTORIAL_STORE_POWERUP");
		else
			M3Model.instance.GetFirstTimeHandler().CheckFirstTime("FIRST_STORE_NOGOLD");
	}
	
	override public void OnDestroy()
	{
		M3Model.instance.eventStoreTransactionComplete -= OnStoreDone;
		
		base.OnDestroy();
	}
	
	override public void OnNavigation(InputNavigation navigation)
	{
		switch (navigation)
		{
		case InputNavigation.ENTER:
			break;
		case InputNavigation.CANCEL:
			MasterUIScene.inst.GoBack();
			break;
		};
	}
	
	override public void HidePanels()
	{
		//will send a close event to the store
		if (iCurrCategory == StorePanelType.GOLD) {
			goldStore.OnCloseStore();
		} else if (iCurrCategory != StorePanelType.MENU) {
			Mgr<InputMgr>.inst.PopNavigation(InputDialog.STOREPANEL);
		}
		
		// Reset only after the branch above, which needs the old category to pick the right
		// cleanup. Item panels pop the STOREPANEL navigation entry, while MENU needs none.
		iCurrCategory = StorePanelType.MENU;
		kStoreCat1.HidePanel();
		kStoreCat2.HidePanel();
		kStoreCat3.HidePanel();
		kBackButton.gameObject.SetActive(false);
	}
	
	override public void CategorySelected(StorePanelType iParentNum)
	{
		// Any selection dismisses first-time prompts and cancels the pending delayed
		// CheckFirstTime, even when the category is unchanged.
		M3Model.instance.eventHideFirstTime.Dispatch();
		CancelInvoke("CheckFirstTime");
		
		// Reselecting the open category does nothing more; choosing BOOST while BOOST is open
		// leaves the panel as it is.
		if (iParentNum != iCurrCategory) {
			HidePanels();
			iCurrCategory = iParentNum;
			OpenCategory();
		}
	}
	
	/// <summary>
	/// Hides only the four category buttons; the title and back button are left as they are.
	/// </summary>
	override protected void HideMainMenu()
	{
		kSmallButton1.gameObject.SetActive(false);
		kSmallButton2.gameObject.SetActive(false);
		kSmallButton3.gameObject.SetActive(false);
		kSmallButton4.gameObject.SetActive(false);
	}
	
	override public void ShowMainMenu()
	{
		kSmallButton1.gameObject.SetActive(true);
		kSmallButton2.gameObject.SetActive(true);
		kSmallButton3.gameObject.SetActive(true);
		kSmallButton4.gameObject.SetActive(true);
		kBackButton.gameObject.SetActive(false);
		
		// Sets the category to MENU but closes no panel, so HidePanels must run first if one is
		// open, as CloseCategory and RestartScene do.
		iCurrCategory = StorePanelType.MENU;
		kTitleText.text = Mgr<LocalizationMgr>.inst.StringLookup("StoreTitle");
		UpdateVitaTitleText(kTitleText.text);
	}
	
	/// <summary>
	/// Empty here. OpenCategory and ShowMainMenu call it after each title change, so an override
	/// can mirror the title elsewhere.
	/// </summary>
	override protected void UpdateVitaTitleText(string sText)
	{
	}
	
	/// <summary>
	/// Shows the panel for iCurrCategory, which callers set beforehand. StartScene and RestartScene
	/// also run it by name through Invoke.
	/// </summary>
	override protected void OpenCategory()
	{
		if (iCurrCategory == StorePanelType.MENU) {
			ShowMainMenu();
		} else if (iCurrCategory == StorePanelType.GOLD) {
			OnGoldStore();
		} else {
			// The three item categories share one path: panel, title, then back button and hidden
			// menu. A category matching none of them still gets the back button and a hidden menu,
			// with no panel shown.
			if (iCurrCategory == StorePanelType.STAMINA) {
				M3Model.instance.GetAnalytics().SubmitAnalytics(M3Analytics.GA_DESIGN, "SceneStore.Stamina");
				kStoreCat1.ShowPanel(M3StoreItem.CAT_STAMINA, this);
				kTitleText.text = Mgr<LocalizationMgr>.inst.StringLookup("STORE_CAT1");
				UpdateVitaTitleText(kTitleText.text);
			} else if (iCurrCategory == StorePanelType.POWERUP) {
				M3Model.instance.GetAnalytics().SubmitAnalytics(M3Analytics.GA_DESIGN, "SceneStore.Powerup");
				kStoreCat2.ShowPanel(M3StoreItem.CAT_POWERUP, this);
				kTitleText.text = Mgr<LocalizationMgr>.inst.StringLookup("STORE_CAT2");
				UpdateVitaTitleText(kTitleText.text);
			} else if (iCurrCategory == StorePanelType.BOOST) {
				M3Model.instance.GetAnalytics().SubmitAnalytics(M3Analytics.GA_DESIGN, "SceneStore.Boost");
				kStoreCat3.ShowPanel(M3StoreItem.CAT_BOOST, this);
				kTitleText.text = Mgr<LocalizationMgr>.inst.StringLookup("STORE_CAT3");
				UpdateVitaTitleText(kTitleText.text);
			}
			
			kBackButton.gameObject.SetActive(true);
			HideMainMenu();
		}
	}
	
	override public void CloseCategory()
	{
		//need to know which scene to go back to
		if (StoreScene.s_returnScene == SceneName.STORE) {
			HidePanels();
			ShowMainMenu();
		} else {
			// Leave to the requesting scene, then reset it. With return UPGRADE, the first close
			// goes to UPGRADE and later closes stay in the store menu.
			MasterUIScene.inst.GoToScene(StoreScene.s_returnScene);
			StoreScene.s_returnScene = SceneName.STORE;
		}
	}
	
	override protected void OnStoreDone(EventData kEvent)
	{
		// Transactions are ignored while the gold store is showing, so only purchases made from
		// the item panels are handled here.
		if (!goldStore.gameObject.activeSelf) {
			M3TransactionEvent kTran = kEvent as M3TransactionEvent;
			if (kTran != null) {
				if (kTran.sType == M3TransactionEvent.EVENT_ITEM_COMPLETED) {
					// A completed transaction is confirmed with the server by item id;
					// OnStoreSuccess or OnStoreFailure then reports the result.
					StartCoroutine(M3Server.inst.BuyItem(kTran.sItemId,
														 CallableWrapper.From(OnStoreSuccess),
														 CallableWrapper.From(OnStoreFailure)));
				} else {
					// Any other transaction type shows its sNote, looked up as a localization key,
					// in the error dialog. With no dialog instance the event is dropped without
					// notice.
					if (ErrorDialog.inst)
						ErrorDialog.inst.ShowErrorDialog(ErrorDialogCategory.STORE,
														 Mgr<LocalizationMgr>.inst.StringLookup("StoreErrorTitle"),
														 Mgr<LocalizationMgr>.inst.StringLookup(kTran.sNote),
														 CallableWrapper.From(OnErrorClose));
				}
			} else {
				// An event that is not an M3TransactionEvent falls back to the generic error text.
				if (ErrorDialog.inst)
					ErrorDialog.inst.ShowErrorDialog(ErrorDialogCategory.STORE,
													 Mgr<LocalizationMgr>.inst.StringLookup("StoreErrorTitle"),
													 Mgr<LocalizationMgr>.inst.StringLookup("StoreErrorGeneric"),
													 CallableWrapper.From(OnErrorClose));
			}
		}
	}
	
	/// <summary>
	/// Passed as the close callback for every store error dialog; nothing else happens on close.
	/// </summary>
	override public void OnErrorClose()
	{}
	
	override public void PurchaseStarted()
	{
		// Reuses the success panel as a purchasing indicator: header only, message cleared,
		// category buttons hidden. OnStoreSuccess later replaces the text, or OnStoreFailure hides
		// the panel.
		kSuccessPanel.gameObject.SetActive(true);
		kSuccessPanelHeader.text = Mgr<LocalizationMgr>.inst.StringLookup("StorePurchasingHeader");
		kSuccessPanelMessage.text = string.Empty;
		
		HideMainMenu();
	}
	
	override protected void OnStoreSuccess()
	{
		kSuccessPanel.gameObject.SetActive(true);
		kSuccessPanelHeader.text = Mgr<LocalizationMgr>.inst.StringLookup("StoreSuccessHeader");
		kSuccessPanelMessage.text = Mgr<LocalizationMgr>.inst.StringLookup("StoreSuccessMessage");
		
		// The success text stays for 2 seconds before the panel hides itself.
		Invoke("HideSuccessPanel", 2);
	}
	
	override protected void HideSuccessPanel()
	{
		kSuccessPanel.gameObject.SetActive(false);
	}
	
	override protected void OnStoreFailure(string error)
	{
		HideSuccessPanel();
		
		// The error string is looked up as a localization key; without a dialog the failure is
		// only logged.
		if (ErrorDialog.inst == null) Debug.LogError("No error dialog instance");
		else ErrorDialog.inst.ShowErrorDialog(ErrorDialogCategory.STORE,
											  Mgr<LocalizationMgr>.inst.StringLookup("StoreErrorTitle"),
											  Mgr<LocalizationMgr>.inst.StringLookup(error),
											  CallableWrapper.From(OnErrorClose));
	}
	
	override public void ShowGoldStore(string referrer)
	{
		// The referrer gets a prefix for the gold store, so "Boost" becomes "StoreItem.Boost";
		// OnGoldStore passes "StoreDialog" instead.
		goldStore.ShowGoldStore("StoreItem." + referrer);
		
		HideMainMenu();
	}
	
	override public void OnGoldStore()
	{
		goldStore.ShowGoldStore("StoreDialog");
		
		HideMainMenu();
	}
	
	override public void OnCloseStore() {
		goldStore.gameObject.SetActive(false);
		// If the gold store was the open category, closing it returns to the menu. If it was
		// opened over an item panel, the buttons stay hidden so that panel remains in view.
		if (iCurrCategory == StorePanelType.GOLD) ShowMainMenu();
		else HideMainMenu();
	}

}
