using System;

/// <summary>
/// Non-generic handle an inspector uses to request an add or a removal on an array, and then apply it.
/// </summary>
[Serializable()]
public abstract class InspectorArrayHandler
{
	public abstract void InspectorAdd();
	public abstract void InspectorRemove(int nIndex);
	public abstract bool InspectorDirty();
	public abstract void InspectorUpdate();
}
