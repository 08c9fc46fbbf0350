/*
 * Renders one bridge-team friend slot in one of five states: star count, empty with an invite
 * cost, invited, accepted, or paid. Each Set* call toggles the same labels, icons and buy button
 * into its own combination, so the last call decides what is shown. The invited and accepted
 * states ask SocialMgr for the user's avatar asynchronously. The pending request id is kept in
 * m_requestId, which LoadImage clears when the texture arrives and OnDestroy cancels if it is
 * still pending.
 */
using UnityEngine;
using System;
using Boo.Lang;

[Serializable]
public class BridgeTeamFriend : MonoBehaviour
{
	public Transform 	btnBuyAFriend;
	public UILabel		txtCost;
	public UILabel		txtWho;
	public UILabel		txtStatus;
	public UISprite 	iconCoin;
	public UISprite 	iconFB;
	public UISprite 	iconGold;
	public UITexture 	iconWho;
		
	/// <summary>
	/// Id of the outstanding avatar request, or 0 when none is pending.
	/// </summary>
	protected int 		m_requestId;
	
	public virtual void OnStart()
	{
		m_requestId = 0;
	}
	
	public virtual void OnDestroy()
	{
		// A positive id means the avatar callback has not run yet, so the request is cancelled
		// along with the widget.
		if (m_requestId > 0)
			Mgr<SocialMgr>.inst.CancelAvatarTexture( m_requestId );
	}

	public virtual void SetStars( int stars )
	{
		// Shows only the localized star count; iconFB and iconGold are left in whatever state an
		// earlier call set.
		iconCoin.enabled = false;
		btnBuyAFriend.gameObject.SetActive(false);
		txtCost.text = string.Empty;
		txtWho.text = Mgr<LocalizationMgr>.inst.StringLookup("BTStars",new Hash { {"stars",stars} });
		iconWho.gameObject.SetActive(false);
		txtStatus.text = string.Empty;
	}

	public virtual void SetEmpty( int gold )
	{
		iconCoin.enabled = true;
		btnBuyAFriend.gameObject.SetActive(true);
		txtCost.text = gold.ToString();
		txtWho.text = Mgr<LocalizationMgr>.inst.StringLookup("BTInvite");
		iconFB.gameObject.SetActive(true);
		iconGold.gameObject.SetActive(false);
		iconWho.gameObject.SetActive(false);
		txtStatus.text = string.Empty;
	}
	
	public virtual void SetInvited( int gold, ISocialUser who )
	{
		txtCost.text = gold.ToString();
		string fullName = StringUtils2.DecodeHtmlChars( who.name );
		txtWho.text = fullName;
		iconWho.gameObject.SetActive(false);
		iconCoin.enabled = true;
		iconFB.gameObject.SetActive(false);
		iconGold.gameObject.SetActive(false);
		btnBuyAFriend.gameObject.SetActive(true);
		// The avatar is requested only when the user has an image, and iconWho stays hidden until
		// LoadImage receives the texture.
		if (who.image!= string.Empty) 
			m_requestId = Mgr<SocialMgr>.inst.GetAvatarTexture(who, LoadImage);
		txtStatus.text = Mgr<LocalizationMgr>.inst.StringLookup("BTFriendInvited");
	}
	
	protected virtual void LoadImage( Texture2D cachedTexture )
	{
		// Unity's overloaded equality makes a destroyed component compare equal to null, so a
		// callback arriving after destruction does not touch the UI.
		if (this != null)
		{
			iconWho.mainTexture = cachedTexture;
			iconWho.gameObject.SetActive(true);
			m_requestId = 0;
		}
	}
	
	public virtual void SetAccepted( ISocialUser who )
	{
		iconCoin.enabled = false;
		btnBuyAFriend.gameObject.SetActive(false);
		txtCost.text = string.Empty;
		iconWho.gameObject.SetActive(false);
		iconFB.gameObject.SetActive(false);
		iconGold.gameObject.SetActive(false);
		// A null user shows the same BTBoughtAFriend text as SetPaid, but without the gold icon.
		if (who == null)
		{
			txtWho.text = Mgr<LocalizationMgr>.inst.StringLookup("BTBoughtAFriend");
			txtStatus.text = string.Empty;
		}
		else
		{
			string fullName = StringUtils2.DecodeHtmlChars( who.name );
			txtWho.text = fullName;
			if (who.image!= string.Empty) 
				m_requestId = Mgr<SocialMgr>.inst.GetAvatarTexture(who, LoadImage);
			txtStatus.text = Mgr<LocalizationMgr>.inst.StringLookup("BTFriendAccepted");
		}
	}

	public virtual void SetPaid()
	{
		txtWho.text = Mgr<LocalizationMgr>.inst.StringLookup("BTBoughtAFriend");
		iconCoin.enabled = false;
		btnBuyAFriend.gameObject.SetActive(false);
		txtCost.text = string.Empty;
		iconFB.gameObject.SetActive(false);
		// The gold icon is the only visible difference from SetAccepted(null).
		iconGold.gameObject.SetActive(true);
		iconWho.gameObject.SetActive(false);
		txtStatus.text = string.Empty;
	}
};
