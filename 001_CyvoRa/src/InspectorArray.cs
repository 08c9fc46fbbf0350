/*
 * Array wrapper edited from the inspector. Add and remove requests are recorded as flags and
 * applied in InspectorUpdate, which builds a new array and copies the old elements across. Unlike
 * DeviceArray, T has no new() constraint, so an added slot is left at default(T), which is null
 * for reference types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable()]
public class InspectorArray<T> : InspectorArrayHandler, IEnumerable, IEnumerable<T>
{
	protected bool	inspectorAddItem = false;
    [InspectorArrayElements]
	public T[]	    array = new T[0];
	/// <summary>
	/// -1 means no removal is pending.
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
        if(inspectorRemoveItem != -1)
		{
    		var tempArray = array;
			array = new T[array.Length - 1];
			// With length 3 and index 0, elements 1 and 2 move to positions 0 and 1 of a new array
			// of length 2.
			System.Array.Copy(tempArray, 0, array, 0, inspectorRemoveItem);
			System.Array.Copy(tempArray, inspectorRemoveItem + 1, array, inspectorRemoveItem, tempArray.Length - (inspectorRemoveItem + 1));
			inspectorRemoveItem = -1;
        }

		// Runs after any removal in the same update, so both requests can be applied at once.
		if(inspectorAddItem)
		{
            var tempArray = array;
            array = new T[tempArray.Length + 1];
			// The last slot is not filled and stays default(T).
			System.Array.Copy(tempArray, 0, array, 0, tempArray.Length);
			inspectorAddItem = false;
        }
	}
}
