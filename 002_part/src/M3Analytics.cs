/// <summary>
/// Reports game events to GameAnalytics. The constructor turns debug mode off and records the build
/// version and a custom user ID. Each SubmitAnalytics overload first sets the custom area and then
/// sends a design event, but only when the type equals GA_DESIGN. Any other type is silently
/// dropped. SubmitPurchase sends a business event with currency and amount.
/// </summary>
[System.Serializable]
public class M3Analytics 
{	
    [System.NonSerialized]
    public static string GA_DESIGN = "design";

    // gameanalytics.com
    [System.NonSerialized]
    protected static string KEY = "YOUR_GAMEANALYTICS_GAME_KEY";
    [System.NonSerialized]
    protected static string SECRET = "YOUR_GAMEANALYTICS_SECRET_KEY";

	public M3Analytics(string version, string squid, string session)
	{
		GA.SettingsGA.DebugMode = false;
		GA.SettingsGA.Build = version;
		GA.SettingsGA.SetCustomUserID( squid );		
	}

	public virtual void SubmitPurchase( string eventId, string currency, int amount )
	{
		GA.API.Business.NewEvent(eventId, currency, amount);
	}	

    public virtual void SubmitAnalytics(string type, string eventId, string area, float dist, int rounds)
    {
		GA.SettingsGA.SetCustomArea( area );

		// Rounds are sent as a float in the value slot after the distance.
		if (type == GA_DESIGN) GA.API.Design.NewEvent(eventId, dist, (float)rounds, 0f);
    }

    public virtual void SubmitAnalytics(string type, string eventId)
    {
		// Clearing the area keeps an area set by an earlier call from attaching to this event.
		GA.SettingsGA.SetCustomArea( string.Empty );

		if (type == GA_DESIGN) GA.API.Design.NewEvent(eventId);
    }

    public virtual void SubmitAnalytics( string type, string eventId, float eventValue )
    {
		GA.SettingsGA.SetCustomArea( string.Empty );

		if (type == GA_DESIGN) GA.API.Design.NewEvent(eventId, eventValue);
    }
	
	public virtual void SubmitAnalytics( string type, string eventId, string area, float eventValue, float dist, int rounds)
	{
		
		GA.SettingsGA.SetCustomArea( area );
		
		if (type == GA_DESIGN) GA.API.Design.NewEvent(eventId, eventValue, dist, (float)rounds, 0f);
	}
}
