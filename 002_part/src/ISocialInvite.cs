/*
 * Plain data carriers for social invites. SocialInvite holds the request to send, EventFeed
 * reports a feed outcome, and EventSocialInvite reports an invite outcome with a recipient list
 * that AddTo grows.
 */
using UnityEngine;

[System.Serializable]
public class SocialInvite
{
	public string				message;
	public string[]				to;
	public string				filters;
	public string[]				excludeIds;
	public int					maxRecipients;
	public string				data;
	public string				title;

	public SocialInvite()
	{
		// Only filters, data and title start empty; message, to and excludeIds stay null and
		// maxRecipients stays 0 until the caller sets them.
		filters					= string.Empty;
		data					= string.Empty;
		title					= string.Empty;
	}
}

[System.Serializable]
public class EventFeed : EventData
{
	public bool		success;
	public string	result;

	public EventFeed( bool bSuccess, string strResult )
	{
		success					= bSuccess;
		@result					= strResult;
	}
}

[System.Serializable]
public class EventSocialInvite : EventData
{
	public bool					sent;
	public string				requestId;
	public System.Collections.Generic.List<string> to;

	public EventSocialInvite( bool bSent, string strRequestId )
	{
		sent					= bSent;
		requestId				= strRequestId;
		// The list starts empty so AddTo can append without a null check.
		to						= new System.Collections.Generic.List<string>();
	}

	// ----------------------------------------------------------------------
	public virtual	void		AddTo( string fbid )						{ to.Add( fbid ); }
}
