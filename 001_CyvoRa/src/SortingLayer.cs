using UnityEngine;

/// <summary>
/// Sorting layer attached to an origin of a world objet (player, enemy, etc).
/// This will set Sprite's SortingLayerID for all children objects that recursively deep search for any
/// SpriteRenderer attached to them.
/// </summary>
public class SortingLayer : SortingBase 
{
    public SortingLayer()
    {

    }

    #region Mono
    /// <summary>
    /// Pushes the serialized layer and order down the subtree once at startup.
    /// </summary>
    protected void Start()
    {
        UpdateSortingLayerID(transform);
        UpdateSortingOrder(transform);
	}
    #endregion
}
