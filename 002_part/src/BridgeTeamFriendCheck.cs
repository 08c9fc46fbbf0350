/*
 * Shows one friend as a toggleable row with a name and an asynchronously loaded avatar, and hides
 * the row when Setup gets a null friend. The avatar request id is kept so OnDestroy can cancel a
 * pending request, and LoadImage clears it on arrival.
 */
using UnityEngine;
using System;

[Serializable]
public class BridgeTeamFriendCheck : MonoBehaviour
{
	public UIToggle 		check;
	public UILabel			txtWho;
	public UITexture 		iconWho;

	protected ISocialUser 	m_who;
	protected String		m_name;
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

	public virtual void Setup(ISocialUser friend)
	{
		m_who=friend;
		if (friend == null)
		{
			gameObject.SetActive(false);
		}
		else
		{
			gameObject.SetActive(true);
			txtWho.text = m_who.name;
			// Unlike BridgeTeamFriend, the name here is shown without HTML decoding.
			if (m_who.image!= string.Empty) 
				m_requestId = Mgr<SocialMgr>.inst.GetAvatarTexture(m_who, LoadImage);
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
};
