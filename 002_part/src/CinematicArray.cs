/*
 * Serializable list of CinematicHandler entries, so they can be edited as one inspector array.
 */
using UnityEngine;

[System.Serializable]
public class CinematicArray : InspectorArray<CinematicHandler>
{
	public CinematicArray() {}
}
