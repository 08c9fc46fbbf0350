/// <summary>
/// Contract for a store backend: initialization, begin and end of a session, entitlement checks,
/// purchase initiation, item lookup and error text.
/// </summary>
public interface IStorePlatform
{
void Initialize(bool bShowDialog);
    object initialized { get; }
    void StoreBegin();
void StoreEnd();
void CheckEntitlements();
bool CanMakePurchase();
bool IsStoreEmpty(string category);
void InitiatePurchase(string id);
IStoreItem GetStoreItem(string id);
string GetError();
void OnRegister();
}
