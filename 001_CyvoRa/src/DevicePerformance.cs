/// <summary>
/// Performance tier of the device; the value is also the quality level index.
/// </summary>
public enum DevicePerformance
{
	Low		= 0,
	Medium	= 1,
	High	= 2,
}
