using UnityEngine;
using System.Collections;

/// <summary>
/// Sorting base can be inherited from sorting classes to easily set the sorting order
/// of 2D objects. Note, unlike Render Queue (for 3D) the Sorting Order establishes
/// the draw order of an object within the current Sorting Layer as opposed to being a
/// global draw order. This allows for additional unity 2D objects and 3D overlays / UI
/// elements to draw exactly in-between any of the 2D layers if needed.
/// </summary>
public class SortingBase : MonoBehaviour 
{
    /// <summary>
    /// Sorting layer ID applied to this object's renderer and to every descendant renderer.
    /// </summary>
    [SerializeField]
    protected int m_sortingLayerID = 0;

    [SerializeField]
    protected int m_sortingOrder = 0;

    public SortingBase()
    {

    }

    #region Properties
    /// <summary>
    /// Setting the ID re-applies it to the whole subtree at once.
    /// </summary>
    public int sortingLayerID
    {
        get {
                return m_sortingLayerID; 
            }
        set {
                m_sortingLayerID = value;
                UpdateSortingLayerID(transform);
            }
    }

    public int sortingOrder
    {
        get {
                return m_sortingOrder; 
            }
        set {
                m_sortingOrder = value;
                UpdateSortingOrder(transform);
            }
    }
    #endregion
    
    #region Methods
    /// <summary>
    /// Recurses through children that have no SortingBase. A child SortingAligner is set through
    /// its property, which continues down its own subtree. Any other SortingBase, such as a nested
    /// SortingLayer, stops the walk and keeps its own values.
    /// </summary>
    protected void UpdateSortingLayerID(Transform kTransform)
    {
        if(kTransform.renderer != null)
        {
            kTransform.renderer.sortingLayerID = sortingLayerID;
        }

        foreach(Transform child in kTransform)
        {
            SortingBase sortingBase = child.GetComponent<SortingBase>();
            if(sortingBase == null)
            {
                UpdateSortingLayerID(child);
            }
            else
            {
                SortingAligner sortingAligner = sortingBase as SortingAligner;
                if(sortingAligner != null)
                {
                    sortingAligner.sortingLayerID = sortingLayerID;
                }
            }
        }
    }

     /// <summary>
     /// Same walk as UpdateSortingLayerID, applied to the order within the layer.
     /// </summary>
     protected void UpdateSortingOrder(Transform kTransform)
    {
        if(kTransform.renderer != null)
        {
            kTransform.renderer.sortingOrder = sortingOrder;
        }

        foreach(Transform child in kTransform)
        {
            SortingBase sortingBase = child.GetComponent<SortingBase>();
            if(sortingBase == null)
            {
                UpdateSortingOrder(child);
            }
            else
            {
                SortingAligner sortingAligner = sortingBase as SortingAligner;
                if(sortingAligner != null)
                {
                    sortingAligner.sortingOrder = sortingOrder;
                }
            }
        }
    }
    #endregion
}
