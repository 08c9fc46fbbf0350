/*
 * Adapts a PurchasableItem to IStoreItem, returning its id, name, description and localized price
 * string as objects; purchasableItem must be set before any property is read.
 */
using UnityEngine;
using System;

[Serializable]
public class StoreItemUnibill : IStoreItem
{
  public PurchasableItem purchasableItem;

  public virtual object id { get { return purchasableItem.Id; } }
  public virtual object name { get { return purchasableItem.name; } }
  public virtual object description { get { return purchasableItem.description; } }
  public virtual object cost { get { return purchasableItem.localizedPriceString; } }

  public StoreItemUnibill() {
  }
}
