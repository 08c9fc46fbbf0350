using UnityEngine;
using System;

[Serializable]
public class GamePerformanceMgr : PerformanceMgr
{
	/// <summary>
	/// The base result is always overwritten here, and this picks the level from the core count.
	/// </summary>
	protected override void UpdatePerformance()
	{                      
		base.UpdatePerformance();

		// Workaround for Android particularly old devices that have mediocre GPU but high core count
		var img = SystemInfo.deviceModel;
		// This model has many cores but a weak GPU, so a core count would rate it too high.
		if (img == "HTC HTC6500LVW")
			PerformanceHandler.devicePerformance = DevicePerformance.Medium;
		else
		{
			// Default
			int iCores = SystemInfo.processorCount;
			if (1 == iCores)
				PerformanceHandler.devicePerformance = DevicePerformance.Low;
			else if (2 == iCores)
				PerformanceHandler.devicePerformance = DevicePerformance.Medium;
			else
				PerformanceHandler.devicePerformance = DevicePerformance.High;
		}

		DebugInternal.LogWarning ("Performance is set to " + PerformanceHandler.devicePerformance);
	}

	/// <summary>
	/// Width is scaled to keep the aspect, with integer division: 1920x1080 becomes 1820x1024.
	/// Under 768 lines nothing changes.
	/// </summary>
	public virtual void DownRes()
	{
		// Downres (keep aspect)
		if (Screen.height >= 1024)
			Screen.SetResolution(1024 * Screen.width / Screen.height, 1024, true);
		else if (Screen.height >= 768)
			Screen.SetResolution(768 * Screen.width / Screen.height, 768, true);
	}

	public override void UpdateResolution()
	{
		// Don't do anything, do NOT jump 2x res
	}
}
