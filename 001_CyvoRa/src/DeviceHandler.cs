/*
 * MonoBehaviour base that applies device-specific properties. In Awake it asks the subclass for
 * the best matching DeviceProperties and calls OnSet on them with itself. The base search returns
 * null, so nothing is applied unless a subclass overrides it.
 */
using System.Collections;
using UnityEngine;

public class DeviceHandler : MonoBehaviour 
{
    #region Mono
    protected void Awake()
	{
		UpdateProperties();
	}
    #endregion
    
    #region Methods
    /// <summary>
    /// Public and virtual so the choice can be made again after a setting changes.
    /// </summary>
    public virtual void UpdateProperties()
	{
		DeviceProperties deviceProperties = FindClosestDeviceProperties();
		if(deviceProperties != null)
		{
			deviceProperties.OnSet(this);
		}
  	 }

  	 protected virtual DeviceProperties FindClosestDeviceProperties()
	 {
		return null;
	 }
  	 
  	 protected virtual IEnumerable GetDevicePropertiesArray()
	 {
		return null;
  	 }
  	 #endregion
}
