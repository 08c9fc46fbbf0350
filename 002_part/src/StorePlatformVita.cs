/*
 * Implements IStorePlatform over the Sony NP Commerce and Ticketing APIs. Initialization signs in,
 * then runs coroutines on BootMgr that create a commerce session and request the product list;
 * each coroutine waits on sessionIniting, which the commerce callbacks clear. A purchase either
 * opens the product browser or fetches product details and checks out; after checkout, a ticket is
 * requested. The ticket's entitlements decide between dispatching receipt verification or
 * cancellation. purchasingProductId marks a purchase whose result is still owed, and each ticket
 * handler clears it when it dispatches that result.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Sony.NP;
using Messages = Sony.NP.Messages;

// @SERIALIZED
[Serializable]
public class StorePlatformVita : IStorePlatform
{
	/// <summary>
	/// Defaults to true and is never reassigned in this class. It selects the BrowseProduct path
	/// and makes a system resume request a ticket.
	/// </summary>
	protected bool browse = true;
	/// <summary>
	/// Set after the first successful initialization, so that coming back online re-runs
	/// Initialize.
	/// </summary>
	protected bool prevInit = false;

	protected List<Commerce.CommerceEntitlement> entitlementList = new List<Commerce.CommerceEntitlement>();
	protected List<IStoreItem> storeItemList = new List<IStoreItem>();

	protected bool storeInitialized = false;
	/// <summary>
	/// Shared by JobCreateSession and JobRequestProductList. It is set true when a request is
	/// accepted and cleared by OnSessionCreated, OnSessionAborted, OnGotProductList or
	/// OnCommerceError.
	/// </summary>
	protected bool sessionIniting = false;

	/// <summary>
	/// Keeps JobAcquireTicket from issuing a second request while one is pending; OnGotTicket and
	/// OnTicketError clear it.
	/// </summary>
	protected bool ticketAcquiring = false;

	/// <summary>
	/// A non-empty value means a purchase result event is still owed when the ticket arrives or
	/// fails.
	/// </summary>
	protected string purchasingProductId;

	protected Ticketing.Ticket ticket;

	//=========================================
	// @INITIALIZATION
	//=========================================

	public StorePlatformVita()
	{
		// The network and NP handlers are attached at construction, so they are in place before
		// the first Initialize call.
		Mgr<NetworkMgr>.inst.platform.eventOnline += OnOnline;
		Mgr<NetworkMgr>.inst.platform.eventSysResume += OnSysResume;
		
		Commerce.OnSessionCreated += OnSessionCreated;
		Commerce.OnSessionAborted += OnSessionAborted;
		Commerce.OnGotProductList += OnGotProductList;
		Commerce.OnGotProductInfo += OnGotProductInfo;
		Commerce.OnCheckoutStarted += OnCheckoutStarted;
		Commerce.OnCheckoutFinished += OnCheckoutFinished;
		
		Commerce.OnError += OnCommerceError;
		
		// Ticketing related
		Ticketing.OnGotTicket += OnGotTicket;
		Ticketing.OnError += OnTicketError;
	}

	public virtual void OnRegister()
	{
	}

	//=================================

	protected virtual void OnOnline(EventData kEvent)
	{
		// Reconnecting re-initializes only a store that has already initialized successfully once.
		if(prevInit) Initialize(false);
	}

	protected virtual void OnSysResume(EventData kEvent)
	{
		// On resume, a fresh ticket is requested. If a purchase is pending, that ticket resolves
		// it.
		if(browse) AcquireTicket();
	}

	//=================================

	public virtual void Initialize(bool showDialog)
	{
		// Sign-in is requested first, then the init job is queued; the job waits one frame before
		// doing anything.
		Mgr<NetworkMgr>.inst.platform.SignIn(showDialog);
		BootMgr.inst.PushJob(JobInitialize(showDialog));
	}


	//=================================

	// ready to purchase?
	public virtual object initialized
	{
		// Requires both a received product list and being online now. Going offline makes this
		// false without clearing storeInitialized.
		get{ return (storeInitialized && Mgr<NetworkMgr>.inst.platform.IsOnline()); }
	}


	//=================================
	// @STATES
	//=================================

	public virtual void StoreBegin()
	{
		// display store logo
		SydeLixPlugin.ShowStoreLogo( SydeLixPlugin.StoreLogo.Center );
	}
	
	public virtual void StoreEnd()
	{
		SydeLixPlugin.ShowStoreLogo( SydeLixPlugin.StoreLogo.Hide );
	}
	
	public virtual void CheckEntitlements()
	{
		// The non-empty "init" marker makes the ticket outcome be dispatched as a purchase result.
		// Unless a product has the id "init", GetStoreItem returns null, so those events carry a
		// null item.
		purchasingProductId = "init";
		BootMgr.inst.StartCoroutine(JobAcquireTicket());
	}

	//=================================
	// @INITIALIZE
	//=================================

	protected virtual IEnumerator JobInitialize(bool showDialog)
	{
		yield return null; // wait a frame

		// Once the product list is loaded, a re-init skips both network steps and only rechecks
		// the online state.
		if(!storeInitialized)
		{
			yield return BootMgr.inst.StartCoroutine(JobCreateSession());
			yield return BootMgr.inst.StartCoroutine(JobRequestProductList());
		}

		// Unboxes the initialized property, so the online check is repeated after the jobs finish.
		if((bool)initialized)
		{
			prevInit = true;
			Mgr<StoreMgr>.inst.eventInitializeCompleted.Dispatch();
		}
		else
		{
			Mgr<StoreMgr>.inst.eventInitializeFailed.Dispatch();
		}
	}


	protected virtual IEnumerator JobCreateSession()
	{	
		// The loop is skipped when offline or when a request is already pending. Otherwise it
		// waits while Commerce is busy and then makes a single attempt.
		while(Mgr<NetworkMgr>.inst.platform.IsOnline() && !sessionIniting)
		{
			// wait while busy
			if(Commerce.IsBusy() )
			{
				yield return null;
				continue;
			}
			
			// create new purchase session and verify result
			sessionIniting = VerifyCommerceResult(Commerce.CreateSession());

			// wait while session is iniiting
			while(Mgr<NetworkMgr>.inst.platform.IsOnline() && sessionIniting)
				yield return null;
			// A rejected CreateSession leaves sessionIniting false, and the job ends here without
			// retrying.
			break;
		}
	}
	
	//=================================
	
	protected virtual IEnumerator JobRequestProductList()
	{		
		// Same pattern as JobCreateSession; here OnGotProductList or OnCommerceError ends the
		// wait.
		while(Mgr<NetworkMgr>.inst.platform.IsOnline() && !sessionIniting)
		{		
			// wait while busy
			if(Commerce.IsBusy() )
			{
				yield return null;
				continue;
			}
			
			// request product list
			sessionIniting = VerifyCommerceResult(Commerce.RequestProductList(string.Empty));

			// wait while session is iniiting
			while(Mgr<NetworkMgr>.inst.platform.IsOnline() && sessionIniting)
				yield return null;
			// If the request fails, storeInitialized stays false, so JobInitialize dispatches
			// eventInitializeFailed.
			break;
		}
	}


	//=================================


	protected virtual void OnSessionCreated (Messages.PluginMessage msg)
	{
		// Clearing the flag releases the waiting loop in JobCreateSession.
		sessionIniting = false;
	}

	protected virtual void OnSessionAborted (Messages.PluginMessage msg)
	{
		sessionIniting = false;
	}

	protected virtual void OnCommerceError (Messages.PluginMessage msg)
	{
		LogCommerceError();
		// Clearing the flag here also releases whichever session job is waiting, so that a job
		// that errors does not hang.
		sessionIniting = false;
	}

	//=================================
	// @PURCHASE
	//=================================

	public virtual void InitiatePurchase(string id)
	{
		Mgr<StoreMgr>.inst.eventPurchaseStarted.Dispatch();
		purchasingProductId = id;
		
		// The browse path hands the product to Commerce.BrowseProduct. Otherwise a detail request
		// leads to OnGotProductInfo, which starts the checkout.
		if(browse) Commerce.BrowseProduct(purchasingProductId);
		else Commerce.RequestDetailedProductInfo(purchasingProductId);
	}

	//=================================

	public virtual IStoreItem GetStoreItem(string id)
	{
		IStoreItem kStoreItem = null;

		// Linear search in which object.Equals compares each boxed id with the string. The first
		// match wins, and null is returned if nothing matches.
		foreach(IStoreItem iter in storeItemList)
		{
			if(object.Equals(iter.id, id))
			{
				kStoreItem = iter;
				break;
			}
		}

		return kStoreItem;
	}

	//=============================

	public virtual bool CanMakePurchase()
	{
		return !Commerce.IsBusy();
	}

	public virtual bool IsStoreEmpty(string category)
	{
		// The emptiness check is delegated to SydeLixPlugin for the given category.
		return SydeLixPlugin.IsStoreEmpty(category);
	}

	//=============================

	public virtual string GetError()
	{
		// This platform supplies no error text.
		return string.Empty;
	}

	//=============================

	// @CALLBACK
	protected virtual void OnGotProductList(Messages.PluginMessage msg)
	{
		// The list is rebuilt on every product-list callback, so items from earlier lists are
		// dropped.
		storeItemList.Clear();

		Commerce.CommerceProductInfo[] products = Commerce.GetProductList();
		for(int i=0; i<products.Length; i++)
		{
			StoreItemVita kStoreItem = new StoreItemVita();
			kStoreItem.product = products[i];
			storeItemList.Add(kStoreItem);
		}

		// Clears the wait in JobRequestProductList and marks the store as loaded.
		sessionIniting = false;
		storeInitialized = true;
	}

	protected virtual void OnGotProductInfo(Messages.PluginMessage msg)
	{
		Commerce.CommerceProductInfoDetailed product = Commerce.GetDetailedProductInfo();
		// Checks out the single SKU from the detailed info returned for the requested product.
		Commerce.Checkout(new string[]{ product.skuId });
	}

	protected virtual void OnCheckoutStarted(Messages.PluginMessage msg)
	{
		SydeLixPlugin.ShowStoreLogo( SydeLixPlugin.StoreLogo.Hide );
	}

	/// <summary>
	/// After checkout, the logo is shown again and a ticket is requested; the ticket's entitlements
	/// report what was bought.
	/// </summary>
	protected virtual void OnCheckoutFinished(Messages.PluginMessage msg)
	{
		// display store logo
		SydeLixPlugin.ShowStoreLogo( SydeLixPlugin.StoreLogo.Center );

		// request ticket (reponse for gotEntitlement event)
		AcquireTicket();
	}

	//=================================
	// @NP.TICKETING
	//=================================

	// request ticket
	protected virtual void AcquireTicket()
	{
		BootMgr.inst.StartCoroutine(JobAcquireTicket());
	}

	protected virtual IEnumerator JobAcquireTicket()
	{
		// Same guard pattern as the session jobs. A ticket request that is already pending makes
		// this job do nothing.
		while(Mgr<NetworkMgr>.inst.platform.IsOnline() && !ticketAcquiring)
		{
			// wait while busy
			if(Ticketing.IsBusy() )
			{
				yield return null;
				continue;
			}

			// Request the ticket
			ticketAcquiring = VerifyTicketResult(Ticketing.RequestTicket());

			// A rejected request resolves any pending purchase right away as failed with
			// "GoldStore.NoReceipt".
			if(!ticketAcquiring && !string.IsNullOrEmpty(purchasingProductId))
			{
				IStoreItem kStoreItem = GetStoreItem(purchasingProductId);
				purchasingProductId = string.Empty;
				Mgr<StoreMgr>.inst.eventPurchaseFailed.Dispatch(new EventData(new Hashtable{{"item", kStoreItem}, {"error", "GoldStore.NoReceipt"}}));
			}
			break;
		}
	}

	// called when server responeded with ticket
	protected virtual void OnGotTicket(Messages.PluginMessage msg)
	{
		// The ticket is stored even when no purchase is pending.
		ticket = Ticketing.GetTicket();
		ticketAcquiring = false;

		IStoreItem kStoreItem;
		Ticketing.TicketEntitlement[] entitlements;

		if(!string.IsNullOrEmpty(purchasingProductId))
		{
			kStoreItem = GetStoreItem(purchasingProductId);
			purchasingProductId = string.Empty;

			entitlements = Ticketing.GetTicketEntitlements(ticket);
			// Any entitlement at all counts as success. The raw ticket data and size are passed
			// on, with "VITA" as the receipt value.
			if(entitlements.Length > 0)
			{
				Mgr<StoreMgr>.inst.eventVerifyReceipt.Dispatch(new EventData(new Hashtable{{"item", kStoreItem}, {"receipt", "VITA"}, {"data", ticket.data}, {"datasize", ticket.dataSize}}));
			}
			else
			{
				Mgr<StoreMgr>.inst.eventPurchaseCancelled.Dispatch(new EventData(new Hashtable{{"item", kStoreItem}}));
			}
		}
	}

	// server error
	protected virtual void OnTicketError(Messages.PluginMessage msg)
	{
		LogTicketError();
		// Clearing the flag lets the next JobAcquireTicket issue a new request.
		ticketAcquiring = false; // unblock

		if(!string.IsNullOrEmpty(purchasingProductId))
		{
			IStoreItem kStoreItem = GetStoreItem(purchasingProductId);
			purchasingProductId = string.Empty;
			Mgr<StoreMgr>.inst.eventPurchaseFailed.Dispatch(new EventData(new Hashtable{{"item", kStoreItem}, {"error", "GoldStore.NoReceipt"}}));
		}
	}

	//=================================
	// @UTILS
	//=================================	

	protected virtual bool VerifyCommerceResult(ErrorCode nErrorCode)
	{
		bool bOk = false;

		// Only NP_OK counts as success; any other code is logged, and false is returned.
		if (nErrorCode == ErrorCode.NP_OK)
		{
			bOk = true;
		}
		else
		{
			LogCommerceError();
		}

		return bOk;
	}
	
	// Log Commerce Error
	protected virtual void LogCommerceError()
	{
		ResultCode commerceResult = new ResultCode();
		Commerce.GetLastError(ref commerceResult);
		// The SCE code is printed as eight hex digits, so 255 appears as 0x000000FF.
		DebugInternal.LogWarning(commerceResult.className + ": " + commerceResult.lastError + ", sce error 0x" + commerceResult.lastErrorSCE.ToString("X8"));
	}
	
	protected virtual bool VerifyTicketResult(ErrorCode nErrorCode)
	{
		bool bOk = false;

		if (nErrorCode == ErrorCode.NP_OK)
		{
			bOk = true;
		}
		else
		{
			// The ticket error is logged the same way as commerce errors, using Ticketing's last
			// error.
			LogTicketError();
		}

		return bOk;
	}

	// Log Ticket Error
	protected virtual void LogTicketError()
	{
		ResultCode ticketResult = new ResultCode();
		Ticketing.GetLastError(ref ticketResult);
		DebugInternal.LogWarning(ticketResult.className + ": " + ticketResult.lastError + ", sce error 0x" + ticketResult.lastErrorSCE.ToString("X8"));
	}
}
