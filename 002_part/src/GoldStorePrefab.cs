/*
 * Runs the gold purchase dialog. ShowGoldStore subscribes to store, network and server events and
 * calls VerifyStore. VerifyStore waits for store initialization and a server connection,
 * re-entering from the completion events, before filling up to five offer panels and enabling
 * their buttons. Purchase events then move the UI between the progress panel, the error panel and
 * a refreshed gold label. Update ticks two frame counters, where -1 means idle, to hide the
 * progress panel and detect timeouts. OnCloseStore pops the input dialog, ends the store session,
 * unsubscribes through HideGoldStore and runs the optional callback.
 */
using UnityEngine;
using System;

[Serializable]
public class GoldStorePrefab : MonoBehaviour
{
	public GoldOfferPanel 	offer1;
	public GoldOfferPanel 	offer2;
	public GoldOfferPanel 	offer3;
	public GoldOfferPanel 	offer4;
	public GoldOfferPanel 	offer5;
	public UILabel 			txtPlayerGold;
	public UIPanel 			errorPanel;
	public UILabel 			errorText;
	public UIPanel 			inProgressPanel;
	public UIButton 		back;
		
	/// <summary>
	/// Frames left before the progress panel hides; -1 means inactive. ShowBuySuccessMessage sets
	/// it to 150.
	/// </summary>
	protected int m_iSuccessCounter = 0;
	/// <summary>
	/// Frames left before OnTimeout fires; -1 means inactive. It is 400 while waiting for
	/// initialization or connection, and 800 after a purchase starts.
	/// </summary>
	protected int m_iTimeOutCounter = 0;
	/// <summary>
	/// True only between ShowGoldStore and the first VerifyStore pass, so the dialog push and
	/// counter reset happen once even though VerifyStore runs again after initialization or
	/// connection.
	/// </summary>
	protected bool m_initStore = false;
	/// <summary>
	/// Optional; invoked with an empty argument array when the store closes.
	/// </summary>
	public Boo.Lang.ICallable m_callback = null;
	
	public virtual void	Start()
	{
		string gold = Mgr<LocalizationMgr>.inst.Pluralize( (uint)M3Model.instance.GetGold(), "pluralizeGold" );
		txtPlayerGold.text = M3Model.instance.GetGold().ToString();	
		if (back) 
			back.isEnabled = true;
		// The store starts hidden and appears only when VerifyStore activates it.
		gameObject.SetActive(false);
		HideBuySuccessMessage();
		HideErrorPanel();
    }
	
	private void InitializeItems()
	{
		// Panels map in order to store items 0 through 4, and the fifth panel is optional.
		offer1.SetGoldStoreItem( M3Model.instance.GetGoldStoreItem(0) );
		offer2.SetGoldStoreItem( M3Model.instance.GetGoldStoreItem(1) );
		offer3.SetGoldStoreItem( M3Model.instance.GetGoldStoreItem(2) );
		offer4.SetGoldStoreItem( M3Model.instance.GetGoldStoreItem(3) );
		if (offer5)
			offer5.SetGoldStoreItem( M3Model.instance.GetGoldStoreItem(4) );
		offer1.gameObject.SetActive(true);
		offer2.gameObject.SetActive(true);
		offer3.gameObject.SetActive(true);
		offer4.gameObject.SetActive(true);
		if (offer5)
			offer5.gameObject.SetActive(true);
	}

	public virtual void OnDestroy()
	{
		StopAllCoroutines();
    }
		
	public virtual void OnErrorClose()
	{
		StopAllCoroutines();
		OnCloseStore();
	}
	
	protected virtual void UpdateButtons( bool state )
	{
		offer1.EnableBuyButton( state );
		offer2.EnableBuyButton( state );
		offer3.EnableBuyButton( state );
		offer4.EnableBuyButton( state );
		if (offer5)
			offer5.EnableBuyButton( state );
	}

	protected virtual void OnPurchaseStarted( EventData kEvent )
	{
		// Store events are ignored while the dialog is inactive.
		if (gameObject.activeSelf) 
		{
			txtPlayerGold.text = M3Model.instance.GetGold().ToString();	
			UpdateButtons(false);
			inProgressPanel.gameObject.SetActive(true);
			HideErrorPanel();
			if (back)
			{
				back.isEnabled = true;
				back.gameObject.SetActive(true);
			}
			m_iTimeOutCounter = 800;
		}
	}
	
	protected virtual void OnTimeout()
	{
		// Resetting to -1 makes Update fire OnTimeout only once per countdown.
		m_iTimeOutCounter = -1;
		ShowErrorPanel("ErrorNetworkTimeout");
	}
	
	protected virtual void OnStoreDone( bool punch )
	{
		if (gameObject.activeSelf) 
		{
			m_iTimeOutCounter = -1;
			txtPlayerGold.text = M3Model.instance.GetGold().ToString();	
			if (punch)
				iTween.PunchScale( txtPlayerGold.gameObject, iTween.Hash( "x", 5, "y", 5, "time", 1 ) );
			StopAllCoroutines();
			if (back) 
			{
				back.gameObject.SetActive(true);
				back.isEnabled = true;
			}
			UpdateButtons(true);
			// This hides the progress panel at once, cutting short any running success countdown.
			HideBuySuccessMessage();
		}
	}
	
	protected virtual void HideErrorPanel()
	{
		errorPanel.gameObject.SetActive( false );
	}
		
	protected virtual void ShowErrorPanel (string error)
	{
		HideBuySuccessMessage();
		// Buttons stay disabled until OnStoreDone or a VerifyStore pass that reaches the offer
		// list re-enables them.
		UpdateButtons(false);
		errorPanel.gameObject.SetActive(true);
		
		errorText.text = Mgr<LocalizationMgr>.inst.StringLookup(error);

	}
	
	protected virtual void HideBuySuccessMessage()
	{
		// Setting -1 also stops the success countdown in Update.
		m_iSuccessCounter = -1;
		inProgressPanel.gameObject.SetActive(false);
	}
	
	public virtual void ShowBuySuccessMessage()
	{
		inProgressPanel.gameObject.SetActive(true);	
		txtPlayerGold.text = M3Model.instance.GetGold().ToString();	
		M3Model.instance.eventGold.Dispatch();
		m_iSuccessCounter = 150;
	}
	
	public virtual void HideGoldStore()
	{
		// Removes each handler that ShowGoldStore added; the connection handlers added by
		// VerifyStore are removed in OnServerConnected and OnServerError.
		Mgr<NetworkMgr>.inst.platform.eventOffline 			-= OnOffline; 
		Mgr<StoreMgr>.inst.eventInitializeCompleted 		-= OnInitializeCompleted; 
		Mgr<StoreMgr>.inst.eventInitializeFailed 			-= OnInitializeFailed; 
		Mgr<StoreMgr>.inst.eventPurchaseStarted 			-= OnPurchaseStarted; 
		Mgr<StoreMgr>.inst.eventVerifyReceipt 				-= OnVerifyReceipt; 
		Mgr<StoreMgr>.inst.eventPurchaseCancelled 			-= OnPurchaseCancelled; 
		Mgr<StoreMgr>.inst.eventPurchaseFailed 				-= OnPurchaseFailed; 
		M3Server.inst.eventVerifyReceiptSuccess				-= OnVerifyReceiptSuccess; 
		M3Server.inst.eventVerifyReceiptFailure				-= OnVerifyReceiptFailure; 
		HideBuySuccessMessage();
		HideErrorPanel();
		M3Model.instance.eventGold.Dispatch();
		gameObject.SetActive(false);
	}
	
	public virtual void SetCallback( Boo.Lang.ICallable callback )
	{
		m_callback = callback;
	}
	
	public virtual void ShowGoldStore(string referrer)
	{
		M3Model.instance.GetAnalytics().SubmitAnalytics( M3Analytics.GA_DESIGN, "GoldStore."+referrer );
		// Offers stay hidden until VerifyStore reaches InitializeItems.
		offer1.gameObject.SetActive(false);
		offer2.gameObject.SetActive(false);
		offer3.gameObject.SetActive(false);
		offer4.gameObject.SetActive(false);
		if (offer5)
			offer5.gameObject.SetActive(false);
		Mgr<NetworkMgr>.inst.platform.eventOffline			+= OnOffline; 
		Mgr<StoreMgr>.inst.eventInitializeCompleted 		+= OnInitializeCompleted; 
		Mgr<StoreMgr>.inst.eventInitializeFailed 			+= OnInitializeFailed; 
		Mgr<StoreMgr>.inst.eventPurchaseStarted 			+= OnPurchaseStarted; 
		Mgr<StoreMgr>.inst.eventVerifyReceipt 				+= OnVerifyReceipt; 
		Mgr<StoreMgr>.inst.eventPurchaseCancelled 			+= OnPurchaseCancelled; 
		Mgr<StoreMgr>.inst.eventPurchaseFailed 				+= OnPurchaseFailed; 
		M3Server.inst.eventVerifyReceiptSuccess				+= OnVerifyReceiptSuccess; 
		M3Server.inst.eventVerifyReceiptFailure				+= OnVerifyReceiptFailure; 

		m_initStore = true;
		VerifyStore();
	}

	protected virtual void VerifyStore()
	{
		if (m_initStore)
		{
			m_initStore = false;
			
			// OnCloseStore is registered as the close action for this dialog, and it pops the same
			// dialog.
			Mgr<InputMgr>.inst.PushDialog( InputDialog.GOLDSTORE, new CallableDelegate( new Action( OnCloseStore ) ) );
			
			// Ensure the position is sane
			transform.localPosition = new Vector3(0, 0, transform.localPosition.z);
			gameObject.SetActive(true);
			
			m_iSuccessCounter = -1;
			m_iTimeOutCounter = -1;
		}
		
		UpdateStore();
		
		// Checks run in order: platform initialized, then server connected, then purchases allowed
		// and store not empty. Each of the first two arms a 400-frame timeout and waits for an
		// event that calls VerifyStore again. For example, an uninitialized platform calls
		// Initialize, OnInitializeCompleted re-enters with m_initStore false, and the connection
		// check runs next.
		if (!Boo.Lang.Runtime.RuntimeServices.ToBool(Mgr<StoreMgr>.inst.platform.initialized))
		{
			m_iTimeOutCounter = 400;
			Mgr<StoreMgr>.inst.platform.Initialize(true);
		}
		else if (!M3Server.inst.IsConnected())
		{
			ShowErrorPanel("ServerAttemptToConnect");
			m_iTimeOutCounter = 400;
			M3Server.inst.eventError			+= OnServerError;
			M3Server.inst.eventDone				+= OnServerConnected;
			M3Server.inst.AttemptToConnect();
		}
		else
		{
			m_iTimeOutCounter = -1;
			if (!Mgr<StoreMgr>.inst.platform.CanMakePurchase())
			{
				ShowErrorPanel("StoreDisallowed");
			}
			else if (Mgr<StoreMgr>.inst.platform.IsStoreEmpty(M3Model.instance.GetGoldStoreCategory()))
			{
				// When ShowMsg returns true, the store waits for the dialog's close event, which
				// closes the store; otherwise the error panel is shown.
				if (Mgr<DialogMgr>.inst.platform.ShowMsg(DialogMgr.Msg.EmptyStore, 0) == true)
				{
					Mgr<DialogMgr>.inst.eventClose += OnErrorDone;
				}
				else
				{
					ShowErrorPanel("StoreDisallowed");
				}
			}
			else 
			{
				InitializeItems();
				M3Model.instance.GetAnalytics().SubmitAnalytics( M3Analytics.GA_DESIGN, "SceneStore.Gold" );
				Mgr<StoreMgr>.inst.platform.StoreBegin();
				UpdateButtons(true);
			}
		}
	}

	protected virtual void UpdateStore()
	{
		txtPlayerGold.text = M3Model.instance.GetGold().ToString();	
		HideBuySuccessMessage();
		HideErrorPanel();
		// Each VerifyStore pass starts from this neutral state with buy buttons disabled.
		UpdateButtons(false);
	}
	
	protected virtual void OnOffline( EventData kEvent )
	{
		OnCloseStore();
	}
	
	protected virtual void OnErrorDone( EventData kEvent )
	{
		// The handler unsubscribes itself first, so a later dialog close does not close the store
		// again.
		Mgr<DialogMgr>.inst.eventClose -= OnErrorDone;
		OnCloseStore();
	}
	
	public virtual void OnCloseStore()
	{
		Mgr<InputMgr>.inst.PopDialog( InputDialog.GOLDSTORE );
		Mgr<StoreMgr>.inst.platform.StoreEnd();
		HideGoldStore();
		// The callback runs after all handlers are removed and the object is hidden.
		if (m_callback != null)
			m_callback.Call(new object[0]);
		M3Model.instance.eventGoldStoreCancelled.Dispatch();
	}
		
	protected virtual void OnServerConnected( EventData kEvent )
	{
		M3Server.inst.eventError			-= OnServerError;
		M3Server.inst.eventDone				-= OnServerConnected;
		VerifyStore();
	}
	
	protected virtual void OnServerError( EventData kEvent )
	{
		M3Server.inst.eventError			-= OnServerError;
		M3Server.inst.eventDone				-= OnServerConnected;
		ShowErrorPanel("StoreDisconnected");
	}

	private void OnInitializeCompleted( EventData kEvent )
	{
		VerifyStore();
	}

	private void OnInitializeFailed( EventData kEvent )
	{
		string error = Mgr<StoreMgr>.inst.platform.GetError();
		// An empty platform error falls back to the StoreNotInitialized key, and the same key is
		// sent to analytics.
		if (error==string.Empty)
			error = "StoreNotInitialized";
		ShowErrorPanel(error);
		M3Model.instance.GetAnalytics().SubmitAnalytics( M3Analytics.GA_DESIGN, "GoldStoreError."+error );
	}

	private void OnPurchaseCancelled( EventData kEvent )
	{
		IStoreItem item = kEvent.data["item"] as IStoreItem;
		if (item!=null)
		{
			M3Model.instance.GetAnalytics().SubmitAnalytics( M3Analytics.GA_DESIGN, "PurchaseCancelled:"+item.id );
		}
		// Cleared here as well, because OnStoreDone resets the counter only while the object is
		// active.
		m_iTimeOutCounter = -1;
		OnStoreDone( false ); // Left without purchasing
	}

	private void OnPurchaseFailed( EventData kEvent )
	{
		IStoreItem item = kEvent.data["item"] as IStoreItem;
		if (item!=null)
			M3Model.instance.GetAnalytics().SubmitAnalytics( M3Analytics.GA_DESIGN, "PurchaseFailed:"+item.id );
		object errorData = kEvent.data["error"];
		// The error may be a non-string value, so Boo coerces it. An empty result picks
		// StoreDisconnected when the server is offline and StoreDisallowed otherwise.
		if (!(errorData is string))
			errorData = Boo.Lang.Runtime.RuntimeServices.Coerce(errorData, typeof(string));
		string error = (string)errorData;
		if (error == string.Empty)
			if (!M3Server.inst.IsConnected())
				error = "StoreDisconnected";
			else
				error = "StoreDisallowed";
		ShowErrorPanel(error);
		m_iTimeOutCounter = -1;
	}

	protected virtual void OnVerifyReceipt( EventData kEvent )
	{
		// The progress panel shows for up to 150 frames and the timeout stops; the server's verify
		// success or failure event then calls OnStoreDone.
		ShowBuySuccessMessage();
		m_iTimeOutCounter = -1;
	}

	protected virtual void OnVerifyReceiptSuccess( EventData kEvent )
	{
		OnStoreDone( true ); //Success
	}
	
	protected virtual void OnVerifyReceiptFailure( EventData kEvent )
	{
		// OnStoreDone runs after the error panel is shown and does not hide it, so the error stays
		// visible while the buy buttons are re-enabled.
		ShowErrorPanel("StoreErrorVerification");
		OnStoreDone( false );
	}
	
	public virtual void Update()
	{
		// A counter set to n fires on the nth Update: 150 counts down to 0 and then hides the
		// panel, which resets the counter to -1.
		if (m_iSuccessCounter >= 0)
		{
			--m_iSuccessCounter;
			if (m_iSuccessCounter <= 0)
			{
				HideBuySuccessMessage();
			}
		}
		if (m_iTimeOutCounter >= 0)
		{
			--m_iTimeOutCounter;
			if (m_iTimeOutCounter <= 0)
				OnTimeout();
		}
	}
};
