using UnityEngine;

/// <summary>
/// Used for HDs, when a given device is the only one being changed in the array.
/// </summary>
public class DeviceAttribute : PropertyAttribute
{
	/// <summary>
	/// Marker for a per-device field in the inspector.
	/// </summary>
	public DeviceAttribute() {}
}
