/*
 * Holds the global performance level and picks device properties for it. Setting devicePerformance
 * changes Unity's quality level and raises eventPerformanceChanged. Each handler instance, through
 * DeviceHandler, then chooses the properties whose performance level is at or above the current
 * one.
 */
using UnityEngine;

public class PerformanceHandler : DeviceHandler 
{
	#region Globals
    public static event EventPerformanceChanged eventPerformanceChanged;
	
 	/// <summary>
 	/// True until the first assignment, so that first set always applies quality settings even when
 	/// the value equals the default High.
 	/// </summary>
 	protected static bool 				m_init = true;
 	public static DevicePerformance 	m_devicePerformance = DevicePerformance.High;
	#endregion
	
    #region Static Methods
    public static DevicePerformance devicePerformance
	{
		get {
			return m_devicePerformance;
        }
		set {
			if(m_init || m_devicePerformance != value)
			{
				m_init = false;
				m_devicePerformance = value;

				// In the editor the level is fixed at 2; elsewhere the enum's integer value is the
				// quality index. True applies the expensive changes as well.
				QualitySettings.SetQualityLevel(Application.isEditor ? 2 : (int)m_devicePerformance, true);

				if(eventPerformanceChanged != null)
				{
					eventPerformanceChanged();
				}
			}
		}
	}
	#endregion
	
    #region Methods
    protected override DeviceProperties	FindClosestDeviceProperties()
	{
		DeviceProperties     	closestProperties = null;

        // Determine the closest performance device properties to the chosen DevicePerformance.
        foreach(PerformanceProperties performanceProperties in GetDevicePropertiesArray())
		{
			// No break, so the last matching element in array order wins; with none matching the
			// result is null.
			if(PerformanceHandler.devicePerformance <= performanceProperties.performance)
			{
				closestProperties = performanceProperties;
			}
		}
		return closestProperties;
	}
	#endregion
}
