/*
 * Adapts the Unibiller billing library to IStorePlatform. The constructor attaches the biller
 * callbacks, Initialize starts the biller once, and each callback turns a biller outcome into a
 * StoreMgr event. A purchase runs from InitiatePurchase, which dispatches the started event, to
 * one of three outcomes: receipt verification, cancellation, or failure. A failure carries a
 * category string that GetError derives from the first biller error. Biller items are handed out
 * wrapped in StoreItemUnibill.
 */
using System;
using System.Collections;

// @SERIALIZED
[Serializable]
public class StorePlatformUnibill : IStorePlatform
{
	protected bool m_initialized = false;

	// @INITIALIZATION
	//========================================

	public StorePlatformUnibill()
	{
		// The handlers are attached at construction, before any Initialize call, so the biller's
		// ready callback cannot fire before OnInitialised is listening.
		Unibiller.onBillerReady += OnInitialised;
		Unibiller.onPurchaseCancelled += OnPurchaseCancelled;
		Unibiller.onPurchaseComplete += OnPurchaseComplete;
		Unibiller.onPurchaseFailed += OnPurchaseFailed;
	}

	public virtual void OnRegister()
	{
		// Registration starts billing without a dialog; this class ignores the dialog flag.
		Initialize(false);
	}
	
	public virtual void Initialize(bool bShowDialog)
	{
		// The flag is set before the biller answers, so repeat calls made while initialisation is
		// pending do nothing. OnInitialised clears it on failure so that a later call can retry.
		if(!m_initialized)
		{
			m_initialized = true;
			Unibiller.Initialise();
		}
	}

	/// <summary>
	/// Returns a boxed bool that becomes true on the first Initialize call, before the biller has
	/// reported that it is ready.
	/// </summary>
	public virtual object initialized {get{ return m_initialized; }}

	//========================================

	public virtual void StoreBegin()
	{
	}
	
	public virtual void StoreEnd()
	{
	}
	
	public virtual void CheckEntitlements()
	{
	}

	public virtual bool CanMakePurchase()
	{
		return Unibiller.canMakePurchase();
	}

	public virtual bool IsStoreEmpty(string category)
	{
		// This platform never reports a category as empty.
		return false;
	}

	//=============================
	// Start @InitializeCallbacks
	private void OnInitialised(UnibillState result)
	{
		// SUCCESS_WITH_ERRORS also counts as ready, so a partly loaded catalog still raises
		// eventInitializeCompleted.
		if(result == UnibillState.SUCCESS || result == UnibillState.SUCCESS_WITH_ERRORS)
		{
			m_initialized = true;
			Mgr<StoreMgr>.inst.eventInitializeCompleted.Dispatch();
		}
		else
		{
			DebugInternal.LogError("StoreMgr.OnInitialised error:" + result);
			
			Mgr<StoreMgr>.inst.eventInitializeFailed.Dispatch();
			m_initialized = false;
		}
	}
	// End @InitializeCallbacks
	//=============================

	//=============================

	public virtual IStoreItem GetStoreItem(string id)
	{
		PurchasableItem purchasableItem = Unibiller.GetPurchasableItemById(id);
		return (purchasableItem != null) ? ConvertFromPurchasableItem(purchasableItem) : null;
	}

	//=============================

	public virtual string GetError()
	{
		// Only the first entry is mapped to a category. An empty array returns string.Empty, and
		// [PURCHASING_DISABLED, BANNED_PRODUCT] returns "StoreDisallowed".
		UnibillError[] res = Unibiller.Errors;

		string error = string.Empty;

		if(res.Length > 0)
		{
			switch(res[0])
			{
				case UnibillError.NO_ERROR:
				case UnibillError.UNIBILL_NOT_READY:
				case UnibillError.UNIBILL_NO_PRODUCTS_AVAILABLE:
				case UnibillError.UNIBILL_INVALID_INVENTORY_RESULT:
					error = "StoreConfigurationError";
					break;
					
				case UnibillError.PURCHASING_DISABLED:
				case UnibillError.UNIBILL_DISPOSED:
					error = "StoreDisallowed";
					break;
					
				case UnibillError.BAD_RESPONSE_FROM_SERVER:
				case UnibillError.BANNED_PRODUCT:
				case UnibillError.NOT_PURCHASABLE:
				case UnibillError.PAYMENT_NOT_ALLOWED:
				case UnibillError.STORE_PRODUCT_UNAVAILABLE:
				case UnibillError.UNIBILL_PURCHASE_FAILED:
				case UnibillError.UNIBILL_SAMSUNG_CID_RETRIEVAL_FAILED:
				case UnibillError.UNIBILL_SAMSUNG_RESTORE_FAILED:
				case UnibillError.UNIBILL_SYSTEM_INVALID_STATE:
				case UnibillError.UNIBILL_SYSTEM_REJECTED:
					error = "StoreProductError";
					break;
				
				// Any code not listed above, including enum values added later, falls into the
				// general category.
				default:
					error = "StoreGeneralError";
					break;
			}
		}

		return error;
	}

	//=============================
	// Start @PurchaseCallbacks
	private void OnPurchaseCancelled(PurchasableItem item)
	{
		IStoreItem kStoreItem = ConvertFromPurchasableItem(item);
		Mgr<StoreMgr>.inst.eventPurchaseCancelled.Dispatch(new EventData(new Hashtable{{"item", kStoreItem}}));
	}

	private void OnPurchaseComplete(PurchasableItem item)
	{
		IStoreItem kStoreItem = ConvertFromPurchasableItem(item);
		// With receipts [a, b, c], only the last one, "c", is sent for verification. With no
		// receipts, the purchase is reported as failed with "GoldStore.NoReceipt".
		string[] res = Unibiller.GetAllPurchaseReceipts(item);

		if(res.Length > 0)
		{
			string str = res[res.Length - 1];
			Mgr<StoreMgr>.inst.eventVerifyReceipt.Dispatch(new EventData(new Hashtable{{"item", kStoreItem}, {"receipt", str}}));
		}
		else
		{
			Mgr<StoreMgr>.inst.eventPurchaseFailed.Dispatch(new EventData(new Hashtable{{"item", kStoreItem}, {"error", "GoldStore.NoReceipt"}}));
		}
	}

	private void OnPurchaseFailed(PurchasableItem item)
	{
		IStoreItem kStoreItem = ConvertFromPurchasableItem(item);
		// The error is read from Unibiller.Errors when the callback runs, and is string.Empty if
		// the biller has recorded none.
		string error = GetError();

		Mgr<StoreMgr>.inst.eventPurchaseFailed.Dispatch(new EventData(new Hashtable{{"item", kStoreItem}, {"error", error}}));
	}
	// End @PurchaseCallbacks
	//=============================

	public virtual void InitiatePurchase(string id)
	{
		// The started event is dispatched before the request, so it precedes any completion,
		// cancellation or failure event for this purchase.
		Mgr<StoreMgr>.inst.eventPurchaseStarted.Dispatch();

		Unibiller.initiatePurchase(id);
	}

	//=============================

	protected virtual IStoreItem ConvertFromPurchasableItem(PurchasableItem item)
	{
		// Each call creates a new wrapper around the same biller item; no data is copied into it.
		var kStoreItem = new StoreItemUnibill();
		kStoreItem.purchasableItem = item;
		return kStoreItem;
	}

	//=============================

	protected virtual PurchasableItem ConvertToPurchasableItem(IStoreItem item)
	{
		// An item of any type other than StoreItemUnibill makes the as-cast yield null, and the
		// member access then throws a NullReferenceException.
		return (item as StoreItemUnibill).purchasableItem;
	}
}
