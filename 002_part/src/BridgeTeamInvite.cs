/*
 * Shows one incoming bridge-team invite and lets the player accept or decline it. SetInvite parses
 * a comma-separated string into a friend id and a region id, then resolves the friend and the
 * localized region name. OnAccept and OnDecline read m_who and m_sRegionName, so SetInvite must
 * have returned true first. Each choice starts a server coroutine whose callbacks either update
 * the label or hide the row.
 */
using UnityEngine;
using System;
using Boo.Lang;

[Serializable]
public class BridgeTeamInvite : MonoBehaviour
{
	public UIButton	 		btnAccept;
	public UIButton	 		btnDecline;
	public UILabel			txtWho;
	public UITexture 		iconWho;

	protected M3Friend		m_who;
	protected String		m_name;
	protected String		m_sRegionName;
	protected int 			m_requestId;

	public virtual void OnStart()
	{
		m_requestId = 0;
	}
	
	public virtual void OnDestroy()
	{
		if (m_requestId > 0)
			Mgr<SocialMgr>.inst.CancelAvatarTexture( m_requestId );
	}

	public virtual bool SetInvite( string info)
	{
		// An empty string hides the row and returns false without parsing.
		if (info==string.Empty)
		{
			gameObject.SetActive(false);
			return false;
		}
		gameObject.SetActive(true);
		String userId = null;
		
		m_name=string.Empty;
		
		// Split up the string into its respective parts
		String[] components = info.Split( ","[0] );
		if (components.Length>1)
			m_name=components[1];
		userId = components[0];

		m_who = M3Server.inst.GetFriendById(userId);
		if (m_who!=null)
		{
			// m_name holds the region id, which is also sent to the server on accept or decline.
			// An unknown region leaves the bridge name empty in the text.
			M3MapRegion region = M3Model.instance.GetMapRegionById(m_name);
			if (region!=null)
				m_sRegionName = Mgr<LocalizationMgr>.inst.StringLookup("MapRegionName"+region.iRegion);
			else
				m_sRegionName = string.Empty;
			txtWho.text = Mgr<LocalizationMgr>.inst.StringLookup("BridgeTeam_Invite",new Hash { {"who",m_who.name}, {"bridge",m_sRegionName} });
			// The avatar is requested here without checking for an image, unlike the friend
			// widgets.
			m_requestId = Mgr<SocialMgr>.inst.GetAvatarTexture(m_who, LoadImage);
			return true;
		}
		else
		{
			gameObject.SetActive(false);
			return false;
		}
	}

	protected virtual void LoadImage( Texture2D cachedTexture )
	{
		if (this != null)
		{
			iconWho.mainTexture = cachedTexture;
			m_requestId = 0;
		}
	}
	
	public virtual void OnAccept()
	{
		// The buttons are hidden before the request starts, so they cannot be pressed again while
		// the coroutine runs.
		btnAccept.gameObject.SetActive(false);
		btnDecline.gameObject.SetActive(false);
		txtWho.text=Mgr<LocalizationMgr>.inst.StringLookup("BridgeTeam_Invite_Updating",new Hash { {"who",m_who.name}, {"bridge",m_sRegionName} });
		// CallableDelegate wraps the success and failure handlers as Boo ICallable objects for the
		// server coroutine.
		StartCoroutine( M3Server.inst.BridgeTeamAccept( m_name, m_who.id, false, new CallableDelegate( new Action( OnBTAccept ) ), new CallableDelegate( new Action<string>( OnBTAcceptFail ) ) ) );
	}
	
	public virtual void OnDecline()
	{
		btnAccept.gameObject.SetActive(false);
		btnDecline.gameObject.SetActive(false);
		txtWho.text=Mgr<LocalizationMgr>.inst.StringLookup("BridgeTeam_Invite_Updating",new Hash { {"who",m_who.name}, {"bridge",m_sRegionName} });
		StartCoroutine( M3Server.inst.BridgeTeamDecline( m_name, m_who.id, false, new CallableDelegate( new Action( OnBTDecline ) ), new CallableDelegate( new Action<string>( OnBTDeclineFail ) ) ) );
	}
	
	public virtual void OnBTAccept()
	{
		txtWho.text =Mgr<LocalizationMgr>.inst.StringLookup("BridgeTeam_Invite_Accept",new Hash { {"who",m_who.name}, {"bridge",m_sRegionName} });
	}
	
	public virtual void OnBTAcceptFail( string error )
	{
		// The server's error string is used directly as the localization key.
		txtWho.text =Mgr<LocalizationMgr>.inst.StringLookup(error);
	}
	
	public virtual void OnBTDecline()
	{
		gameObject.SetActive(false);
	}
	
	public virtual void OnBTDeclineFail( string error )
	{
		// A failed decline hides the row exactly as a successful one does.
		gameObject.SetActive(false);
	}
};
