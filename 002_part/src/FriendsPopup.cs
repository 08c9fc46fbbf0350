/*
 * Runs the bridge team dialog, where the player gathers friends, by invite or by paying gold, to
 * unlock a bridge for a level or map region. Both show methods push BRIDGE navigation, center and
 * pop in the dialog, load the team from the model, ask the server to start it if new, and
 * subscribe to Facebook invite results. CloseFriendsPopup undoes the navigation and the
 * subscription. Server callbacks refresh the slots through UpdateBT. On a completed team, cancel
 * becomes a build request whose success unlocks the bridge and closes the dialog.
 */
using UnityEngine;
using System.Collections;
public class FriendsPopup : MonoBehaviour
{
	public UILabel txtHeader;
	public UILabel txtRequired;
	public ErrorDialog errorDialog;
	
	public BridgeTeamFriend friend1;
	public BridgeTeamFriend friend2;
	public BridgeTeamFriend friend3;
	public BridgeTeamFriend friend4;
	public BridgeTeamFriend friend5;
	public Transform buildBtn;
	public BridgeTeamPickPopup pickerPopup;
	
	public GoldStorePrefab kGoldStore;
	
	protected BridgeTeamFriend[] m_aFriends;
	
	/// <summary>
	/// Team being shown; set by either show method and read by every callback, so the callbacks
	/// assume a show ran first.
	/// </summary>
	protected M3BridgeTeam m_bt;
	
public virtual void Start ()
{
	HideFriendsPopup();
	m_aFriends = new BridgeTeamFriend[] { friend1, friend2, friend3, friend4, friend5 };
}

public virtual void OnDestroy()
{
}

public virtual void OnNavigation (InputNavigation navigation)
{
	switch (navigation)
	{
	case InputNavigation.ENTER:
		break;
	case InputNavigation.CANCEL:
		OnCancel();
		break;
	}
}

/// <summary>
/// Same flow as ShowFriendsPopup but for a map region; both push navigation, which
/// CloseFriendsPopup pops.
/// </summary>
public virtual void ShowRegionPopup(M3MapRegion kRegion)
{
	Mgr<InputMgr>.inst.PushNavigation(InputDialog.BRIDGE, CallableWrapper.From(OnNavigation));
	
	gameObject.SetActive(true);
	gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
	Vector3 vPosition = gameObject.transform.localPosition;
	vPosition.x = 0;
	vPosition.y = 0;
	gameObject.transform.localPosition = vPosition;
	iTween.ScaleTo (gameObject, iTween.Hash("scale", new Vector3(0.8222f, 0.8222f, 0.8222f), "time", 0.3f, "easeType", "easeOutQuad"));

	buildBtn.gameObject.SetActive(false);
	
	m_bt = M3Model.instance.GetBridgeTeam(kRegion);
	UpdateBT();
	
	if(m_bt.status == M3BridgeTeamStatus.NEW)
	{
		StartCoroutine_Auto(M3Server.inst.BridgeTeamStart(m_bt, OnBTStart, OnBTStartFail));
	}
	
	ListenToFacebook();
}

public virtual void ShowFriendsPopup (M3LevelData kLevelData)
{
	Mgr<InputMgr>.inst.PushNavigation(InputDialog.BRIDGE, CallableWrapper.From(OnNavigation));
	
	gameObject.SetActive(true);
	gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
	Vector3 vPosition = gameObject.transform.localPosition;
	vPosition.x = 0;
	vPosition.y = 0;
	gameObject.transform.localPosition = vPosition;
	iTween.ScaleTo (gameObject, iTween.Hash("scale", new Vector3(0.8222f, 0.8222f, 0.8222f), "time", 0.3f, "easeType", "easeOutQuad"));

	// The build button stays hidden until UpdateBT finds the team completed.
	buildBtn.gameObject.SetActive(false);
	
	m_bt = M3Model.instance.GetBridgeTeam(kLevelData);
	UpdateBT();
	
	if(m_bt.status == M3BridgeTeamStatus.NEW)
	{
		StartCoroutine_Auto(M3Server.inst.BridgeTeamStart(m_bt, OnBTStart, OnBTStartFail));
	}
	
	ListenToFacebook();
}


/// <summary>
/// Adds a handler on each call; CloseFriendsPopup removes one, so each show needs to be matched by
/// one close.
/// </summary>
public virtual void ListenToFacebook()
{
	SocialPlatformFacebook facebook = (SocialPlatformFacebook)Mgr<SocialMgr>.inst.facebook;
	if(facebook != null)
		facebook.eventSocialInvite += OnSocialInvite;
}

public virtual void OnInvite()
{
	SocialPlatformFacebook facebook = (SocialPlatformFacebook)Mgr<SocialMgr>.inst.facebook;
	if(facebook != null)
	{
		// Without a session the press only starts login; no invite request is sent in this call.
		if(facebook.authenticated)
		{
			SocialInvite kShareInvite = new SocialInvite();
			kShareInvite.message = Mgr<LocalizationMgr>.inst.StringLookup("BridgeInviteMessage");
			kShareInvite.title = Mgr<LocalizationMgr>.inst.StringLookup("BridgeInviteTitle");
			kShareInvite.maxRecipients = 5;
			facebook.AppRequest (kShareInvite);
		}
		else
		{
			facebook.Login(true);
		}
	}
}

protected virtual void OnSocialInvite(EventData kEvent)
{
	EventSocialInvite kSocialEvent = kEvent as EventSocialInvite;
	if (kSocialEvent != null)
    {
        if (kSocialEvent.sent)
        {
			string sIDs = string.Empty;
			SocialPlatformFacebook facebook = (SocialPlatformFacebook)Mgr<SocialMgr>.inst.facebook;
			if(facebook != null)
			{
				string sID;
				int i;
				
				int iSend = 0;
				// Builds a semicolon list of new recipients and records them on the team: if to is
				// a, b, c and b is already invited, sIDs becomes a;c. Recipients not found among
				// the friends are left out.
				for (i = 0; i < kSocialEvent.to.Count; ++i)
        		{
					sID = kSocialEvent.to[i];
					ISocialUser friend = facebook.FindFriend(sID);
				
					if(friend != null)
					{
						if(!m_bt.aInvited.Contains(friend))
						{
							m_bt.aInvited.Add(friend);
							
							if(iSend > 0)
								sIDs += ";";
							
							sIDs += sID;
							iSend++;
						}
					}
				}
			}
			
			StartCoroutine_Auto(
				M3Server.inst.BridgeTeamInvite (m_bt.sName, sIDs, 1, OnBTInvite, OnBTInviteFail));
        }
    }
	
}

protected virtual void OnBTInvite()
{
	UpdateBT();
}

protected virtual void OnBTInviteFail(string error)
{
}

public virtual void OnBuyAFriend()
{
	// Below the price in gold, the gold store opens instead and no purchase is sent.
	if(M3Model.instance.GetGold() < M3Model.instance.GetBridgeExtraFriendGold())
	{
		kGoldStore.ShowGoldStore("BuyFriend");
	}
	else
	StartCoroutine_Auto(M3Server.inst.BridgeTeamGold (m_bt.sName, 1, OnBTGold, OnBTGoldFail));
}



public virtual void OnCancel ()
{
	// A completed team makes cancel, and so the build button, send the build request; the dialog
	// then closes from the build callbacks.
	if(m_bt != null && m_bt.status == M3BridgeTeamStatus.COMPLETED)
	{
		StartCoroutine_Auto(M3Server.inst.BridgeTeamBuild(m_bt.sName, OnBTBuild, OnBTBuildFail));
	}
	else
		CloseFriendsPopup();
}

public virtual void OnBuild()
{
	OnCancel();
}

public virtual void OnBTStart()
{
	UpdateBT();
}

public virtual void OnBTStartFail(string error)
{
	// The server's error string is used as a localization key.
	errorDialog.ShowErrorDialog(ErrorDialogCategory.BRIDGETEAM, Mgr<LocalizationMgr>.inst.StringLookup("BridgeTeam_ErrorTitle"),
		Mgr<LocalizationMgr>.inst.StringLookup(error));
	CloseFriendsPopup();
}

public virtual void OnBTGold()
{
	// The model records the paid slot only after the server confirms it.
	M3Model.instance.BridgeGold(m_bt, 1);
	UpdateBT();
}

public virtual void OnBTGoldFail(string error)
{
	errorDialog.ShowErrorDialog(ErrorDialogCategory.BRIDGETEAM, Mgr<LocalizationMgr>.inst.StringLookup("BridgeTeam_ErrorTitle"),
		Mgr<LocalizationMgr>.inst.StringLookup(error));
	UpdateBT();
}

public virtual void OnBTBuild()
{
	if(m_bt.iRegion > 0)
	{
		M3Model.instance.UnlockBridge(m_bt);
	}
	else
	{		
		M3Model.instance.UnlockBridge(m_bt);
	}
	CloseFriendsPopup();
}

public virtual void OnBTBuildFail(string error)
{
	errorDialog.ShowErrorDialog(ErrorDialogCategory.BRIDGETEAM, Mgr<LocalizationMgr>.inst.StringLookup("BridgeTeam_ErrorTitle"),
		Mgr<LocalizationMgr>.inst.StringLookup(error));
	CloseFriendsPopup();
}

/// <summary>
/// Rebuilds the header and friend slots from m_bt. Slots fill first with accepted friends, then
/// paid slots, then empty slots that show pending invitees. A slot stays visible when it holds an
/// accepted or paid entry, or when its index is below the required count.
/// </summary>
public virtual void UpdateBT()
{
	int i;
	int paidCount = 0;
	int acceptedCount = 0;
	int invitedIndex = 0;
	int iBuyFriend = M3Model.instance.GetBridgeExtraFriendGold();
	int iMaxFriends = m_aFriends.Length;
	BridgeTeamFriend bridgeFriend = null;
	if(m_bt.status == M3BridgeTeamStatus.COMPLETED)
	{
		txtHeader.text = Mgr<LocalizationMgr>.inst.StringLookup("BridgeTeam_CompletedHeader");
		txtRequired.text = string.Empty;
		buildBtn.gameObject.SetActive(true);
	}
	else
	{
		txtHeader.text = Mgr<LocalizationMgr>.inst.StringLookup("BridgeTeam_ActiveHeader");
		string sFriends = Mgr<LocalizationMgr>.inst.Pluralize((uint)m_bt.iRequiredFriends, "pluralizeFriends");
		txtRequired.text = Mgr<LocalizationMgr>.inst.StringLookup("UnlockLevelFriendsNeeded", new Hashtable { { "friends", sFriends } });
	}
	
	for (i = 0; i < iMaxFriends; ++i)
	{
		// Example: 3 required, one accepted A, one paid, invited A and B. Slot 0 shows A, slot 1
		// is paid, slot 2 is empty and shows B, and slots 3 and 4 are hidden.
		bool bNeed = i < m_bt.iRequiredFriends;
		bridgeFriend = m_aFriends[i];
		if(m_bt.aAccepted.Count > acceptedCount)
		{
			bridgeFriend.SetAccepted(m_bt.aAccepted[acceptedCount]);
			acceptedCount++;
			bNeed = true;
		}
		else if(m_bt.iPaid > i - acceptedCount)
		{
			bridgeFriend.SetPaid();
			paidCount++;
			bNeed = true;
		}
		else
		{
			bridgeFriend.SetEmpty(iBuyFriend);
			// Skips invitees who already accepted, since they were shown above; invitedIndex
			// tracks the next invitee not yet placed or skipped.
			while(m_bt.aInvited.Count > invitedIndex)
			{
				ISocialUser friend = m_bt.aInvited[invitedIndex];
				
				if(m_bt.aAccepted.Contains(friend))
				{
					invitedIndex++;
				}
				else
				{
					bridgeFriend.SetInvited(iBuyFriend, friend);
					invitedIndex++;
					break;
				}
			}
		}
		
		bridgeFriend.gameObject.SetActive(bNeed);
	}
}

protected virtual void HideFriends()
{
	int i;
	
	for (i = 0; i < m_aFriends.Length; ++i)
	{
		BridgeTeamFriend friend = m_aFriends[i];
		friend.gameObject.SetActive(false);
	}
}

public virtual void CloseFriendsPopup ()
{
	// Guarding on activeSelf keeps a second close from popping navigation again.
	if(gameObject.activeSelf)
	{
	// HideFriendsPopup runs through iTween's oncomplete message once the 0.2 s shrink ends.
	iTween.ScaleTo (gameObject, iTween.Hash("scale", new Vector3(0.01f, 0.01f, 0.01f), "time", 0.2f, "oncomplete", "HideFriendsPopup"));
	Mgr<InputMgr>.inst.PopNavigation(InputDialog.BRIDGE);
	SocialPlatformFacebook facebook = (SocialPlatformFacebook)Mgr<SocialMgr>.inst.facebook;
	if(facebook != null)
		facebook.eventSocialInvite -= OnSocialInvite;
	}
}

public virtual void HideFriendsPopup()
{
	gameObject.SetActive(false);
}
}
