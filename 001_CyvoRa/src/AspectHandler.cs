/*
 * Picks the device properties whose aspect ratio best matches the screen, and maps each
 * DeviceAspects value to a width/height ratio and to a game view size entry. The chosen device
 * aspect and its ratio are static, so every AspectHandler shares them. On a device, viewAspect
 * reads the real screen size; in the editor it returns the ratio of the chosen deviceAspect. When
 * DeviceHandler runs FindClosestDeviceProperties, each element of the subclass's properties array
 * is scored against viewAspect.
 */
using UnityEngine;

public class AspectHandler : DeviceHandler
{
    #region Static Methods
    /// <summary>
    /// These two fields are kept in step only through the deviceAspect setter, which recomputes the
    /// ratio from the enum.
    /// </summary>
    protected static DeviceAspects m_deviceAspect = DeviceAspects.iPhone_2x3;
    protected static float m_viewAspect = 2.0f / 3.0f;

    public static DeviceAspects deviceAspect
    {
		get {
			return m_deviceAspect;
        }
		set {
			m_deviceAspect = value;
            m_viewAspect = GetAspect(m_deviceAspect);
		}
    }
    
    public static float viewAspect
	{
		get {
            // In the editor the ratio comes from deviceAspect; elsewhere it is the real screen
            // width over height, e.g. 768x1024 gives 0.75.
            if(Application.isEditor)
            {
                return m_viewAspect;
            }
            return (float)Screen.width / (float)Screen.height;
		}
	}

    public static float GetAspect(DeviceAspects nDeviceAspects)
    {
        // Any enum value without a case below keeps this 1.0.
        float aspect = 1.0f;
        switch(nDeviceAspects)
        {
            case DeviceAspects.iPhone_2x3:
                aspect = 2.0f / 3.0f;
                break;
            case DeviceAspects.iPhone5_640x1136:
                // Ratios are width over height, so 640/1136 is about 0.563 and the landscape
                // entries come out above 1.
                aspect = 640.0f / 1136.0f;
                break;
            case DeviceAspects.iPad_3x4:
                aspect = 3.0f / 4.0f;
                break;
            case DeviceAspects.iPad_4x3:
                aspect = 4.0f / 3.0f;
                break;
            case DeviceAspects.Device_9x16:
                aspect = 9.0f / 16.0f;
                break;
            case DeviceAspects.Device_3x5:
                aspect = 3.0f / 5.0f;
                break;
            case DeviceAspects.Device_16x9:
                aspect = 16.0f / 9.0f;
                break;
            case DeviceAspects.Vita_960x544:
                aspect = 960.0f / 544.0f;
                break;
        }
        return aspect;
    }

    public static OlGameViewSize GetGameViewSize(DeviceAspects nDeviceAspects)
    {
        OlGameViewSize viewSize = new OlGameViewSize();
        // The label is the enum name; a value without a case leaves width and height at 0 and
        // sizeType at its default.
        viewSize.baseText = nDeviceAspects.ToString();
        switch(nDeviceAspects)
        {
            case DeviceAspects.iPhone_2x3:
                viewSize.width = 2;
                viewSize.height = 3;
                viewSize.sizeType = GameViewSizeType.AspectRatio;
                break;
            case DeviceAspects.iPhone5_640x1136:
                viewSize.width = 640;
                viewSize.height = 1136;
                // Only the two pixel-sized entries are FixedResolution; the others give a ratio as
                // AspectRatio.
                viewSize.sizeType = GameViewSizeType.FixedResolution;
                break;
            case DeviceAspects.iPad_3x4:
                viewSize.width = 3;
                viewSize.height = 4;
                viewSize.sizeType = GameViewSizeType.AspectRatio;
                break;
            case DeviceAspects.iPad_4x3:
                viewSize.width = 4;
                viewSize.height = 3;
                viewSize.sizeType = GameViewSizeType.AspectRatio;
                break;
            case DeviceAspects.Device_9x16:
                viewSize.width = 9;
                viewSize.height = 16;
                viewSize.sizeType = GameViewSizeType.AspectRatio;
                break;
            case DeviceAspects.Device_3x5:
                viewSize.width = 3;
                viewSize.height = 5;
                viewSize.sizeType = GameViewSizeType.AspectRatio;
                break;
            case DeviceAspects.Device_16x9:
                viewSize.width = 16;
                viewSize.height = 9;
                viewSize.sizeType = GameViewSizeType.AspectRatio;
                break;
            case DeviceAspects.Vita_960x544:
                viewSize.width = 960;
                viewSize.height = 544;
                viewSize.sizeType = GameViewSizeType.FixedResolution;
                break;
        }
        return viewSize;
    }
    #endregion
    
    #region Methods
    protected override DeviceProperties	FindClosestDeviceProperties()
	{
		DeviceProperties     	closestProperties = null;
        float                   closestDelta = float.PositiveInfinity;

        // Each element must be an AspectProperties, or the foreach cast throws.
        foreach(AspectProperties aspectProperties in GetDevicePropertiesArray())
		{
			// Squared difference, so sign does not matter: a 0.75 screen scores 0 against iPad_3x4
			// and about 0.0069 against iPhone_2x3.
			float delta = (AspectHandler.viewAspect - GetAspect(aspectProperties.aspect));
            delta *= delta;

			// Strict less-than keeps the earliest element on a tie; with no elements the result
			// stays null.
			if(delta < closestDelta)
        	{
       	        closestProperties = aspectProperties;
	            closestDelta = delta;
			}
		}
		return closestProperties;
	}
	#endregion
}
