/*
 * Serializable store item that wraps one Sony NP commerce product and exposes its id, name, short
 * description and price through IStoreItem.
 */
using System;
using Sony.NP;

// @SERIALIZED
[Serializable]
public class StoreItemVita : IStoreItem
{
	public Commerce.CommerceProductInfo product;

	//=================================

	public virtual object id {get{return product.productId;}}
	public virtual object name {get{return product.productName;}}
	public virtual object description {get{return product.shortDescription;}}
	public virtual object cost {get{return product.price;}}
}
