/*
 * Shows one gold pack in the store. SetGoldStoreItem fills the quantity and price labels from a
 * store item, and the buy button passes that stored item to the model for purchase.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class GoldOfferPanel : MonoBehaviour
{
    public UIButton buyButton;

    public UILabel txtOffer;

    public UILabel txtCost;

    public M3StoreItem m_kItem;

    public virtual void Start()
    {
    }

    public virtual void OnDestroy()
    {
    }

    public virtual void EnableBuyButton(bool enable)
    {
        buyButton.isEnabled = enable;
    }

    public virtual void SetGoldStoreItem(M3StoreItem kItem)
    {
        m_kItem = kItem;
        // A null item clears m_kItem and leaves the labels as they were.
        if (RuntimeServices.EqualityOperator(m_kItem, null)) return;
        string gold = Mgr<LocalizationMgr>.inst.Pluralize(
            (uint) m_kItem.m_quantity, "pluralizeGold");
        txtOffer.text = Mgr<LocalizationMgr>.inst.StringLookup("goldStoreOffer",
            new System.Collections.Hashtable()
            {
                {"gold", gold}
            });
        IStoreItem item = Mgr<StoreMgr>.inst.platform.GetStoreItem(kItem.m_sId);
        if (item != null)
        {
            object kCost = item.cost;
            if (!(kCost is string)) kCost = RuntimeServices.Coerce(kCost, typeof(string));
            string sItemCost = (string) kCost;
            // A price string containing " 0.00" or " 0,00", such as "$ 0.00", shows the localized
            // free label instead; "$0.99" is shown as is.
            if (sItemCost.IndexOf(" 0.00") != -1 || sItemCost.IndexOf(" 0,00") != -1)
                txtCost.text = Mgr<LocalizationMgr>.inst.StringLookup("slotsFreeButton");
            else
                txtCost.text = sItemCost;
        }
        else
        {
            // With no matching platform store item, the price label is left blank.
            txtCost.text = string.Empty;
        }
    }

    public virtual void OnBuy()
    {
        M3Model.instance.BuyStoreItem(m_kItem);
    }
}
