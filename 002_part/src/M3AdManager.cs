/// <summary>
/// Sets up two video ad services when constructed. It hooks the AdColony start and finish
/// callbacks, configures AdColony with one zone, and initialises Chartboost with the Android
/// credentials. The callbacks do nothing here, so subclasses override them to react. PlayAVideo
/// asks AdColony whether a zone has a video before showing it.
/// </summary>
[System.Serializable]
public class M3AdManager 
{
     //AdColony
     protected string ADCOLONY = "YOUR_ADCOLONY_APP_ID"; 
     protected string ADCOLONY_ZONES = "YOUR_ADCOLONY_ZONE_ID";
     // android
     protected string CB_APP_ID_ANDROID = "YOUR_CHARTBOOST_ANDROID_APP_ID";
     protected string CB_APP_SIG_ANDROID = "YOUR_CHARTBOOST_ANDROID_APP_SIGNATURE";
     // ios
     protected string CB_APP_ID_IOS = "YOUR_CHARTBOOST_IOS_APP_ID";
     protected string CB_APP_SIG_IOS = "YOUR_CHARTBOOST_IOS_APP_SIGNATURE";
	
	public M3AdManager(string customId)
	{		
		AdColony.OnVideoStarted = OnAdColonyStarted;
		AdColony.OnVideoFinished = OnAdColonyFinished;
		
		// The configure key combines the bundle version with a store label.
		string key = "version:"+Version.BUNDLE+",store:google"; 		
		AdColony.Configure( key, ADCOLONY, new string[]{ADCOLONY_ZONES} );
		
		// Chartboost android google play store
		Chartboost.CBBinding.init(CB_APP_ID_ANDROID, CB_APP_SIG_ANDROID);
	}

	public virtual void OnAdColonyStarted()
	{
	}

    public virtual void OnAdColonyFinished( bool played )
    {
    }

	public virtual void PlayAVideo( string zoneID )
	{
		if (AdColony.IsVideoAvailable(zoneID)) 
		{
           AdColony.ShowVideoAd( zoneID );			
		}
	}	
}
