// Stand-in for the AdColony video ads SDK (AdColony): no ads here; no video is ever available.
using System;

public static class AdColony
{
    public static Action OnVideoStarted;
    public static Action<bool> OnVideoFinished;

    public static void Configure(string clientOptions, string appId, string[] zoneIds) { }

    public static bool IsVideoAvailable(string zoneId) { return false; }

    /// <summary>Nothing can play: the finish callback says so at once.</summary>
    public static void ShowVideoAd(string zoneId)
    {
        if (OnVideoFinished != null) OnVideoFinished(false);
    }
}
