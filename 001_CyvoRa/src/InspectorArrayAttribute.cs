using UnityEngine;

/// <summary>
/// Marker for an InspectorArray field in the inspector.
/// </summary>
public class InspectorArrayAttribute : PropertyAttribute
{
	public InspectorArrayAttribute() {}
}

/// <summary>
/// Marks the element array inside InspectorArray.
/// </summary>
public class InspectorArrayElementsAttribute : PropertyAttribute
{
	public InspectorArrayElementsAttribute() {}
}
