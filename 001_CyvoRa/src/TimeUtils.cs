using System;

/// <summary>
/// Unix time conversions and countdown text.
/// </summary>
public static class TimeUtils
{
	static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	/// <summary>
	/// Whole seconds since 1970-01-01 UTC.
	/// </summary>
	public static int UTCDateTimeToUnixTimestamp(DateTime utc)
	{
		return (int)(utc - UNIX_EPOCH).TotalSeconds;
	}

	public static DateTime UnixTimestampToDateTime(int seconds)
	{
		return UNIX_EPOCH.AddSeconds(seconds);
	}

	/// <summary>
	/// A countdown such as 4:05, or 1:02:03 once it reaches an hour.
	/// </summary>
	public static string DurationToString(int seconds)
	{
		TimeSpan span = TimeSpan.FromSeconds(Math.Max(seconds, 0));
		int hours = (int)span.TotalHours;
		if (hours > 0)
			return string.Format("{0}:{1:00}:{2:00}", hours, span.Minutes, span.Seconds);
		return string.Format("{0}:{1:00}", span.Minutes, span.Seconds);
	}
}
