using UnityEngine;
using System;

/// <summary>
/// Abstract class for HD/SD switching. 
/// !!! This class should NOT use MonoBehaviour !!!
/// Otherwise when you switch between HD/SD, this properties will ALSO be changed.
/// </summary>
[Serializable]
public class DeviceProperties
{
    #region Methods
    /// <summary>
    /// Base implementations do nothing and return false; subclasses apply or read their values.
    /// </summary>
    public virtual bool OnGet(DeviceHandler kDeviceHandler)
	{
        return false;
	}

	public virtual bool OnSet(DeviceHandler kDeviceHandler)
	{
        return false;
	}

    public virtual UnityEngine.Object GetLinkedObject(DeviceHandler kDeviceHandler)
    {
        return null;
    }
    #endregion
}
