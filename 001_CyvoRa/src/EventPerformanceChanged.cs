/// <summary>
/// Raised by PerformanceHandler when the device performance changes.
/// </summary>
public delegate void EventPerformanceChanged();
