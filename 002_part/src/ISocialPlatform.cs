/*
 * A base class for a social platform. It creates five EventAgent events, each constructed with
 * this platform as its argument. Its virtual members report not authenticated, a null user, null
 * friends and a null friend lookup, and its actions do nothing. A subclass overrides the members
 * it supports.
 */
using System.Collections;
using System.Collections.Generic;
using DordaZo;

[System.Serializable]
public class ISocialPlatform
{
	#region Events

    public EventAgent eventAuthenticated;
    public EventAgent eventFailed;

	public EventAgent eventSocialInvite;

	public EventAgent eventFeedStarted;
	public EventAgent eventFeedCompleted;

	#endregion

	public ISocialPlatform()
	{
		eventAuthenticated = new EventAgent(this);
		eventFailed        = new EventAgent(this);
		eventSocialInvite  = new EventAgent(this);
		eventFeedStarted   = new EventAgent(this);
		eventFeedCompleted = new EventAgent(this);
	}

	public virtual bool authenticated { get { return false; } }
	public virtual ISocialUser user { get { return null; } }
	public virtual List<ISocialUser> friendsList { get { return null; } }

	public virtual ISocialUser FindFriend(string id) { return default(ISocialUser); }

	public virtual void Feed(ISocialFeed feed)
	{
	}

	public virtual void AppRequest(SocialInvite invite)
	{
	}

	/// <summary>
	/// The default coroutine yields null once and then ends, so a caller running it finishes after
	/// a single step.
	/// </summary>
	public virtual IEnumerator JobRequestAvatarUrl(ISocialUser kUser)
	{
		yield return null;
	}

	public virtual void Login(bool showDialog)
	{
	}

	public virtual void Logout()
	{
	}

	public virtual void OnUpdate()
	{
	}

	public virtual void OnRegister()
	{
	}
}
