using UnityEngine;

/// <summary>
/// Marker for a field the inspector shows on one line.
/// </summary>
public class CompactAttribute : PropertyAttribute
{
	public CompactAttribute() {}
}
