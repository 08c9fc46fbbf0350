/*
 * Lists friends to pick for a bridge team across eight check slots, with a text filter. ShowPopup
 * pops the dialog in and fills the slots, and OnFilterChange stores the typed text and refills
 * them. Filling treats server-reported active friends followed by the Facebook friends list as one
 * combined sequence, offset by the page. It does nothing when no Facebook platform is present.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class BridgeTeamPickPopup : MonoBehaviour
{
	public UILabel txtHeader;
	public UIInput txtFilter;
	
	public BridgeTeamFriendCheck invite1;
	public BridgeTeamFriendCheck invite2;
	public BridgeTeamFriendCheck invite3;
	public BridgeTeamFriendCheck invite4;
	public BridgeTeamFriendCheck invite5;
	public BridgeTeamFriendCheck invite6;
	public BridgeTeamFriendCheck invite7;
	public BridgeTeamFriendCheck invite8;
	
	protected BridgeTeamFriendCheck[] m_aInvites;
	
	protected int INVITE_COUNT = 8;
	
	protected int m_page;
	protected string m_filter;
	
public virtual void Start ()
{
	m_filter = string.Empty;
	m_aInvites = new BridgeTeamFriendCheck[] { invite1, invite2, invite3, invite4, invite5, invite6, invite7, invite8 };
	HidePopup();
	txtFilter.value = m_filter;
}

public virtual void OnDestroy()
{
}

public virtual void ShowPopup(M3BridgeTeam bt)
{
	gameObject.SetActive(true);
	gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
	Vector3 vPosition = gameObject.transform.localPosition;
	vPosition.x = 0f;
	gameObject.transform.localPosition = vPosition;
	iTween.ScaleTo (gameObject, iTween.Hash("scale", new Vector3(0.8222f, 0.8222f, 0.8222f), "time", 0.3f, "easeType", "easeOutQuad"));
	
		UpdateFriends();
		
}

protected virtual void UpdateFriends()
{
		if(Mgr<SocialMgr>.inst.facebook != null)
	{
		List<ISocialUser> aFriends = Mgr<SocialMgr>.inst.facebook.friendsList;
		int iNumFriends = aFriends.Count;
		int iFBActiveFriends = M3Server.inst.m_aFBActiveFriends.Count;
		ISocialUser iPlayer = null;
		int iOffset = 0;
		int j = 0;
		// iOffset walks the combined sequence while j counts filled slots, so an entry the filter
		// rejects uses up an offset but no slot; with 3 active friends, offset 3 reads
		// friendsList[0]. Once the sequence runs out, each remaining slot is hidden.
		while (j < INVITE_COUNT)	// j is the slot on the Team list popup
		{
			int iIndex = iOffset + m_page * INVITE_COUNT;
			if(iIndex < iFBActiveFriends)
			{
				iPlayer = M3Server.inst.m_aFBActiveFriends[iIndex];
				// Matching is a case-sensitive substring search, and an empty filter accepts
				// everyone.
				if(m_filter == string.Empty || (iPlayer.name as string).IndexOf(m_filter) >= 0)
				{
					StartCoroutine_Auto(PopulateFriendsListItem(j, iPlayer));
					++j;
				}
				
			}
			else if(iIndex - iFBActiveFriends < iNumFriends)
			{
				iPlayer = aFriends[iIndex - iFBActiveFriends];
				if(m_filter == string.Empty || (iPlayer.name as string).IndexOf(m_filter) >= 0)
				{
					StartCoroutine_Auto(PopulateFriendsListItem(j, iPlayer));
					++j;
				}
			}
			else
			{
				m_aInvites[j].gameObject.SetActive(false);
				++j;
			}
			++iOffset;
		}
		}
}

/// <summary>
/// A coroutine runs its body up to the first yield when started, so Setup happens immediately,
/// inside the slot loop.
/// </summary>
IEnumerator PopulateFriendsListItem(int i, ISocialUser friend)
{
	BridgeTeamFriendCheck invite = m_aInvites[i];
	invite.Setup(friend);
	
	yield break;
}

public virtual void OnFilterChange ()
{
	m_filter = txtFilter.value;
	UpdateFriends();
}

public virtual void OnCancel ()
{
	ClosePopup();
}

public virtual void ClosePopup ()
{
	iTween.ScaleTo (gameObject, iTween.Hash("scale", new Vector3(0.01f, 0.01f, 0.01f), "time", 0.2f, "oncomplete", "HidePopup"));
}

public virtual void HidePopup()
{
	gameObject.SetActive(false);
}
}
