/*
 * Array wrapper edited from the inspector. InspectorAdd and InspectorRemove only record a request.
 * InspectorDirty reports whether one is pending, and InspectorUpdate applies it. Each change
 * builds a new array and copies the old elements across, and enumeration walks the array. The
 * new() constraint lets added elements of reference types be created instead of left null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable()]
public class DeviceArray<T> : InspectorArrayHandler, IEnumerable, IEnumerable<T> where T : new()
{
	protected bool	inspectorAddItem = false;
    [DeviceArrayElements]
	public T[]	    array = new T[0];
	/// <summary>
	/// -1 means no removal is pending; any other value is the index to remove.
	/// </summary>
	protected int   inspectorRemoveItem = -1;

    IEnumerator<T> 	IEnumerable<T>.GetEnumerator()
	{
		foreach(var element in array)
			yield return element;
	}

	IEnumerator 	IEnumerable.GetEnumerator()
	{
		foreach(var element in array)
			yield return element;
	}

	public T this[int index]
	{
		get {
			return array[index];
		}
		set { array[index] = value; }
	}

	public override void InspectorAdd()
	{
		inspectorAddItem = true;
	}

	public override void InspectorRemove(int nIndex)
	{
		inspectorRemoveItem = nIndex;
	}

	public override bool InspectorDirty()
	{
		if(inspectorRemoveItem != -1)
			return true;

		if(inspectorAddItem)
			return true;

		return false;
	}

	public override void InspectorUpdate()
	{
        // Removal runs before addition, so a pending index refers to the array as it was before
        // the new element.
        if(inspectorRemoveItem != -1)
		{
			RemoveItem(inspectorRemoveItem);
			inspectorRemoveItem = -1;
        }

		if(inspectorAddItem)
		{
			AddItem();
			inspectorAddItem = false;
        }
	}

	public T 	AddItem()
	{
        var tempArray = array;
        array = new T[tempArray.Length + 1];
		System.Array.Copy(tempArray, 0, array, 0, tempArray.Length);
		// default(T) is null only for reference types, which get new T(); value types get their
		// default.
		array[tempArray.Length] = default(T) == null ? new T() : default(T);

        return array[tempArray.Length];
    }

	/// <summary>
	/// nIndex must be within the array: with length 4 and index 1, element 0 and then elements 2
	/// and 3 are copied into a new array of length 3.
	/// </summary>
	public void	RemoveItem(int nIndex)
	{
		var tempArray = array;
		array = new T[tempArray.Length - 1];
		System.Array.Copy(tempArray, 0, array, 0, nIndex);
		System.Array.Copy(tempArray, nIndex + 1, array, nIndex, tempArray.Length - (nIndex + 1));
    }
}
