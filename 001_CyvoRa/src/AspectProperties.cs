/// <summary>
/// Device properties keyed by a device aspect, matched by AspectHandler.
/// </summary>
public class AspectProperties : DeviceProperties
{
    [Device]
    public DeviceAspects aspect = DeviceAspects.iPhone_2x3;
}
