using UnityEngine;

/// <summary>
/// Sorting aligner sets sorting layer and order of any attached sprite(s).
/// Useful for dynamically creating objects an aligning it to the parent SortingLayer.
/// </summary>
public class SortingAligner : SortingBase 
{
    public SortingAligner()
    {

    }

	#region Mono
	/// <summary>
	/// Copies the layer and order of the nearest SortingLayer parent; the setters then push them to
	/// this subtree.
	/// </summary>
	protected void Start()
    {
		var parentSortingLayer = RigUtils.FindParent<SortingLayer>(transform);
        if(parentSortingLayer != null)
        {
            sortingLayerID = parentSortingLayer.sortingLayerID;
            sortingOrder = parentSortingLayer.sortingOrder;
        }
	}
    #endregion
}
