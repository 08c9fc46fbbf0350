/// <summary>
/// Device properties chosen by PerformanceHandler according to their performance level.
/// </summary>
public class PerformanceProperties : DeviceProperties
{
    [Device]
    public DevicePerformance performance;
}
