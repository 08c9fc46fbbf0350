using UnityEngine;

/// <summary>
/// Used for HDs, when switching between devices causes all the SDs to contain the size and type from last HD element in the array.
/// </summary>
public class DeviceArrayAttribute : PropertyAttribute
{
	/// <summary>
	/// Marker for a DeviceArray field in the inspector.
	/// </summary>
	public DeviceArrayAttribute() {}
}

/// <summary>
/// Used for HDs, when switching between devices causes all the SDs to contain the size and type from last HD element in the array.
/// </summary>
public class DeviceArrayElementsAttribute : PropertyAttribute
{
	/// <summary>
	/// Marks the element array inside DeviceArray.
	/// </summary>
	public DeviceArrayElementsAttribute() {}
}
