// Stand-in for the GameAnalytics SDK (GA): nothing is sent; the settings are kept, and with DebugMode on each event is written to the log.
using UnityEngine;

/// <summary>
/// Each design or business event becomes one text line, logged with the build, user id and area
/// from SettingsGA only while DebugMode is on, and dropped otherwise.
/// </summary>
public static class GA
{
    public static readonly Settings SettingsGA = new Settings();
    public static readonly Api API = new Api();

    public class Settings
    {
        public bool DebugMode;
        public string Build;
        public string CustomUserID { get; private set; }
        /// <summary>Attached to the following events until changed.</summary>
        public string CustomArea { get; private set; }

        public void SetCustomUserID(string id) { CustomUserID = id; }
        public void SetCustomArea(string area) { CustomArea = area; }
    }

    public class Api
    {
        public readonly DesignApi Design = new DesignApi();
        public readonly BusinessApi Business = new BusinessApi();
    }

    public class DesignApi
    {
        public void NewEvent(string eventId) { Report("design " + eventId); }
        public void NewEvent(string eventId, float value) { Report("design " + eventId + " value " + value); }
        public void NewEvent(string eventId, float x, float y, float z) { Report("design " + eventId + " at " + new Vector3(x, y, z)); }
        public void NewEvent(string eventId, float value, float x, float y, float z) { Report("design " + eventId + " value " + value + " at " + new Vector3(x, y, z)); }
    }

    public class BusinessApi
    {
        public void NewEvent(string eventId, string currency, int amount) { Report("business " + eventId + " " + amount + " " + currency); }
    }

    static void Report(string text)
    {
        if (SettingsGA.DebugMode)
            Debug.Log("GA " + text + " (build " + SettingsGA.Build + ", user " + SettingsGA.CustomUserID + ", area " + SettingsGA.CustomArea + ")");
    }
}
