// Stand-in for the Unibill billing library (Unibiller, PurchasableItem, UnibillState, UnibillError): nothing is paid here, so a purchase fails on the next frame unless a test's own call completes it.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum UnibillState { SUCCESS, SUCCESS_WITH_ERRORS }

public enum UnibillError
{
    NO_ERROR, UNIBILL_NOT_READY, UNIBILL_NO_PRODUCTS_AVAILABLE, UNIBILL_INVALID_INVENTORY_RESULT, PURCHASING_DISABLED,
    UNIBILL_DISPOSED, BAD_RESPONSE_FROM_SERVER, BANNED_PRODUCT, NOT_PURCHASABLE, PAYMENT_NOT_ALLOWED, STORE_PRODUCT_UNAVAILABLE,
    UNIBILL_PURCHASE_FAILED, UNIBILL_SAMSUNG_CID_RETRIEVAL_FAILED, UNIBILL_SAMSUNG_RESTORE_FAILED, UNIBILL_SYSTEM_INVALID_STATE,
    UNIBILL_SYSTEM_REJECTED,
}

/// <summary>A product of the store. With no store catalogue here, its name is its id and it has no price text.</summary>
public class PurchasableItem
{
    internal PurchasableItem(string id) { Id = id; name = id; description = ""; localizedPriceString = ""; }
    public string Id { get; private set; }
    public string name { get; private set; }
    public string description { get; private set; }
    public string localizedPriceString { get; private set; }
    internal readonly List<string> receipts = new List<string>();
}

public static class Unibiller
{
    public static event Action<UnibillState> onBillerReady;
    public static event Action<PurchasableItem> onPurchaseComplete;
    public static event Action<PurchasableItem> onPurchaseCancelled;
    public static event Action<PurchasableItem> onPurchaseFailed;

    static readonly Dictionary<string, PurchasableItem> s_items = new Dictionary<string, PurchasableItem>();
    static readonly List<string> s_pending = new List<string>();
    static int s_pendingFrame;
    static UnibillDriver s_driver;

    /// <summary>Errors of initialisation: none.</summary>
    public static UnibillError[] Errors { get { return new UnibillError[0]; } }

    /// <summary>Reports ready at once.</summary>
    public static void Initialise()
    {
        if (onBillerReady != null) onBillerReady(UnibillState.SUCCESS);
    }

    public static bool canMakePurchase() { return true; }

    /// <summary>Every non-empty id names a product (there is no catalogue to check it against).</summary>
    public static PurchasableItem GetPurchasableItemById(string id)
    {
        if (string.IsNullOrEmpty(id)) return null;
        PurchasableItem item;
        if (!s_items.TryGetValue(id, out item)) s_items[id] = item = new PurchasableItem(id);
        return item;
    }

    /// <summary>Opens the purchase; with nothing paid it fails on the next frame (onPurchaseFailed) unless a test completes it first.</summary>
    public static void initiatePurchase(string id)
    {
        if (!s_driver)
        {
            s_pending.Clear();
            var go = new GameObject("~Unibill");
            go.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(go);
            s_driver = go.AddComponent<UnibillDriver>();
        }
        s_pending.Add(id);
        s_pendingFrame = Time.frameCount;
    }

    public static string[] GetAllPurchaseReceipts(PurchasableItem item) { return item.receipts.ToArray(); }

    /// <summary>
    /// For a test's own call only: completes a purchase of the product as if it were paid — drops a pending purchase of
    /// it, adds a receipt and raises onPurchaseComplete.
    /// </summary>
    public static void CompletePurchaseForTest(string id, string receipt = null)
    {
        s_pending.Remove(id);
        PurchasableItem item = GetPurchasableItemById(id);
        item.receipts.Add(receipt ?? "test-receipt-" + id + "-" + (item.receipts.Count + 1));
        if (onPurchaseComplete != null) onPurchaseComplete(item);
    }

    /// <summary>A new run of the app (Host.Reset): the store platforms of the run before no longer listen, and no purchase is open.</summary>
    internal static void Reset()
    {
        onBillerReady = null;
        onPurchaseComplete = onPurchaseCancelled = onPurchaseFailed = null;
        s_items.Clear();
        s_pending.Clear();
        s_driver = null;
    }

    internal static void FailPending()
    {
        if (s_pending.Count == 0 || Time.frameCount <= s_pendingFrame) return;
        string[] ids = s_pending.ToArray();
        s_pending.Clear();
        foreach (string id in ids)
            if (onPurchaseFailed != null) onPurchaseFailed(GetPurchasableItemById(id) ?? new PurchasableItem(id ?? ""));
    }
}

/// <summary>The hidden object whose frames let an unpaid purchase fail.</summary>
internal sealed class UnibillDriver : MonoBehaviour
{
    void Update() { Unibiller.FailPending(); }
}
