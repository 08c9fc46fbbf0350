/*
 * Tracks a team that unlocks a bridge: its requirements, its progress counters and the friends
 * invited or accepted. CreateBridgeTeam rebuilds a team from a saved Hashtable, starting it as
 * STARTED and marking it COMPLETED when the saved flag is true. Update promotes a team to
 * COMPLETED once the star or daily target is met, and Build makes it FINAL. SaveBridgeTeam writes
 * every non-FINAL team's numeric fields and completed flag back under the keys that
 * CreateBridgeTeam reads.
 */
using System.Collections;
using System.Collections.Generic;
using CyvoRa;

[System.Serializable]
public class M3BridgeTeam 
{
	public string sName;
	public M3BridgeTeamStatus status;
	public int iRequiredFriends;
	public int iRequiredDaily;
	public int iRequiredStars;
	public int iBridgeIndex;
	public int iRegion;
	public int iPaid;
	public int iDaily;
	public List<ISocialUser> aInvited;
	public List<ISocialUser> aAccepted;
	public List<ISocialUser> aDeclined;

	public M3BridgeTeam(string name)
	{
		sName = name;
		status = M3BridgeTeamStatus.NEW;
		iRequiredFriends = 0;
		iRequiredDaily = 0;
		iRequiredStars = 0;
		iBridgeIndex = 0;
		iRegion = 0;
		iPaid = 0;
		iDaily =0;
		aInvited = new List<ISocialUser>();
		aAccepted = new List<ISocialUser>();
        aDeclined = new List<ISocialUser>();
	}
	public virtual void Update()
	{
		// A built team is never changed again.
		if (status == M3BridgeTeamStatus.FINAL)
		{
			return;
		}
		// The star and daily checks are independent, so either one completes the team. Nothing
		// here sets the status back from COMPLETED, and iRequiredFriends is not checked.
		if (iRequiredStars > 0)
		{
			if (M3Model.instance.GetTotalStars() >= iRequiredStars)
			{
				status = M3BridgeTeamStatus.COMPLETED;				
			}
		}
		
		if (iRequiredDaily > 0)
		{
			if (iDaily >= iRequiredDaily)
			{
				status = M3BridgeTeamStatus.COMPLETED;				
			}
		}
	}
	
	public virtual void Build()
	{
		status = M3BridgeTeamStatus.FINAL;
	}

	public static M3BridgeTeam CreateBridgeTeam( string sName, Hashtable data )
	{
		M3BridgeTeam kBridge = new M3BridgeTeam(sName);
		
		kBridge.status = M3BridgeTeamStatus.STARTED;
		
		object oKey = null;
		string key;
		string sValue;
		foreach(object entry in data.Keys)
		{
			oKey = entry;
			key = oKey.ToString();
			sValue = data[key].ToString();
			switch(key)
			{
				case "bridge" : kBridge.iBridgeIndex = (int)OlMathUtils.TryParse(sValue, kBridge.iBridgeIndex); break;				
				case "region" : kBridge.iRegion = (int)OlMathUtils.TryParse(sValue, kBridge.iRegion); break;
				case "paid" : kBridge.iPaid = (int)OlMathUtils.TryParse(sValue, kBridge.iPaid); break;
				case "daily" : kBridge.iDaily = (int)OlMathUtils.TryParse(sValue, kBridge.iDaily); break;
				case "required" : kBridge.iRequiredFriends = (int)OlMathUtils.TryParse(sValue, kBridge.iRequiredFriends); break;
				case "requiredDaily" : kBridge.iRequiredDaily = (int) OlMathUtils.TryParse(sValue, kBridge.iRequiredDaily); break;
				case "requiredStars" : kBridge.iRequiredStars = (int) OlMathUtils.TryParse(sValue, kBridge.iRequiredStars); break;
				case "completed" :
					if (OlMathUtils.TryParse(sValue, false))
					{
						kBridge.status = M3BridgeTeamStatus.COMPLETED;
					}
					break;
				case "invited" :
					// This value must be a JSON array, because it is cast to ArrayList.
					ParseBTFriends( kBridge.aInvited, (System.Collections.ArrayList)(data[key]) );
					break;
				case "accepted" :
					ParseBTFriends( kBridge.aAccepted, (System.Collections.ArrayList)(data[key]) );
					break;
				// Declined entries are read past and left out of aDeclined.
				case "declined" : break;
					
			}
		}
			
		return kBridge;
	}
		
	public static void ParseBTFriends( List<ISocialUser> target, System.Collections.ArrayList sValue  )
	{		  
		SocialPlatformFacebook kSPF = (SocialPlatformFacebook)Mgr<SocialMgr>.inst.facebook;
		string aID = null;
		object kEntry = null;
		
		for(int i = 0; i < sValue.Count; i++)
		{						
			kEntry = sValue[i];
			aID = kEntry.ToString();
			ISocialUser friend = null;
			
			// Each entry is first looked up among the server's friends. Failing that, the part
			// after the first colon is searched among the Facebook friends.
			M3Friend m3friend = M3Server.inst.GetFriendById(aID);
			if (m3friend != null)
			{
				friend = m3friend.user;
			}
			else
			{
				string[] strArray = aID.Split(':');
				if (strArray.Length > 1 && kSPF != null)
				{
					friend = kSPF.FindFriend(strArray[1]);
				}				
			}

			// Ids that resolve to no user are dropped without notice.
			if (friend != null)
			{					
				target.Add(friend);					
			}
		}							
	}	
	
	public static Hashtable SaveBridgeTeam( Dictionary<string,M3BridgeTeam> btList )
	{
		Hashtable btJSON = new Hashtable();
		
		object oKey = null;			
		string key = null;
		M3BridgeTeam kBridge = null;
		foreach(object entry in btList.Keys)
		{
			oKey = entry;
			key = oKey.ToString();
			kBridge = btList[key];
			if (kBridge.status != M3BridgeTeamStatus.FINAL) // final == not saved				
			{
				Hashtable btData = new Hashtable();				
				btData.Add("bridge", kBridge.iBridgeIndex);
				btData.Add("region", kBridge.iRegion);
				btData.Add("paid", kBridge.iPaid);
				btData.Add("daily", kBridge.iDaily);
				btData.Add("required", kBridge.iRequiredFriends);
				btData.Add("requiredDaily", kBridge.iRequiredDaily);
				btData.Add("requiredStars", kBridge.iRequiredStars); 
				// Only COMPLETED is saved as a flag, so on reload any other status comes back as
				// STARTED.
				btData.Add("completed", kBridge.status == M3BridgeTeamStatus.COMPLETED);
				
				// Each team is stored under its dictionary key, which CreateBridgeTeam takes as
				// the name.
				btJSON[(object)key] = btData;
			}
		}
		
		return btJSON;
	}
}
