/*
 * Signs a user in to Facebook and loads their profile and friends through virtual hooks that
 * subclasses fill in. UpdateUser picks a Graph query and reuses a friends list cached in
 * ArchiveMgr while it is less than an hour old. The subclass sends the query through
 * FacebookUpdateUser and passes the reply to OnUpdateUser or OnUpdateUserError. OnUpdateUser
 * rebuilds the signed-in user, merges and caches any friends, then marks the platform logged in
 * and raises eventAuthenticated. Friends live in a list and in a dictionary keyed by id, which
 * ParseFBFriends keeps in step and ResetFriends clears together.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Hashtable=System.Collections.Hashtable;
using ArrayList=System.Collections.ArrayList;

using DordaZo;

[Serializable]
public partial class SocialPlatformFacebook : ISocialPlatform
{
  /// <summary>
  /// Age limit, in seconds, for the cached friends list.
  /// </summary>
  [NonSerialized]
  protected static int FRIEND_INTERVAL = 60 * 60; // 1 hour (3600s)

  protected SocialUserFacebook m_user;
  protected List<ISocialUser> m_friendsList;
  protected Dictionary<string, ISocialUser> m_friendsDict;
  /// <summary>
  /// Image used when a profile has no picture, has no url, or is flagged as a silhouette.
  /// </summary>
  protected string DEFAULT_PROFILE_URL;
  [Serializable]
  protected enum LoginState {
    LoggedOut = 0,
    LoggingIn,
    LoggedIn
  }
  /// <summary>
  /// Only LoggedIn counts as authenticated; LoggingIn is set while a login is in progress.
  /// </summary>
  protected LoginState loginState;

  /// <summary>
  /// The placeholder user already points back to this platform, so callers get a non-null user
  /// before login.
  /// </summary>
  public SocialPlatformFacebook() {
    loginState = LoginState.LoggedOut;
    DEFAULT_PROFILE_URL = "https://profile-cdn.example/FacebookIcon2_50x50.jpg";
    m_user = new SocialUserFacebook();
    m_user.m_platform = this;
    ResetFriends();
  }
  public override bool authenticated { get { return loginState == LoginState.LoggedIn; } }
  public override ISocialUser user { get { return m_user; } }
  public override List<ISocialUser> friendsList { get { return m_friendsList; } }
  /// <summary>
  /// Returns null for an id that ParseFBFriends has not seen since the last reset.
  /// </summary>
  public override ISocialUser FindFriend(string id) {
    return m_friendsDict.ContainsKey(id) ? m_friendsDict[id] : null;
  }
   
  protected virtual void ResetFriends() {
    m_friendsList = new List<ISocialUser>();
    m_friendsDict = new Dictionary<string, ISocialUser>();
  }

  /// <summary>
  /// Both return empty here; subclasses supply the real id and token.
  /// </summary>
  protected virtual string userId { get { return string.Empty; } }
  protected virtual string accessToken { get { return string.Empty; } }

  /// <summary>
  /// The cache is used only when both keys exist, the stored time is recent and the JSON decodes.
  /// For example, with a stored time of 1000 and now at 4000, 4000 - 3600 = 400 is below 1000, so
  /// the cache is used; at 5000, 1400 is not below 1000, so friends are requested again. The
  /// profile is fetched in both cases; only the friends part of the query is dropped.
  /// </summary>
  protected virtual void UpdateUser() {
    bool requestFriendsUpdate = true;
    if (Mgr<ArchiveMgr>.inst.platform.HasKey((int)ArchiveMgr.Slots.FacebookCache, "FBFriends") &&
        Mgr<ArchiveMgr>.inst.platform.HasKey((int)ArchiveMgr.Slots.FacebookCache, "FBFriendsUpdated")) {
      var lastUpdated = Mgr<ArchiveMgr>.inst.platform.GetInt((int)ArchiveMgr.Slots.FacebookCache, "FBFriendsUpdated");
      var currentTime = DateTime.UtcNow;
      var currentTimestamp = TimeUtils.UTCDateTimeToUnixTimestamp(currentTime);
      if (currentTimestamp - FRIEND_INTERVAL < lastUpdated) {
        var fbCachedFriends = Mgr<ArchiveMgr>.inst.platform.GetString((int)ArchiveMgr.Slots.FacebookCache, "FBFriends");
        var fbFriends = MiniJSON.JsonDecode(fbCachedFriends) as Hashtable; 
        if (fbFriends != null) {
          ParseFBFriends(fbFriends);
          requestFriendsUpdate = false;
        }
      }  
    }
    if (requestFriendsUpdate) {
      FacebookUpdateUser("/me?fields=id,first_name,picture.type(square),friends.limit(500).fields(first_name,picture.type(square),id,installed)");
    } else {
      FacebookUpdateUser("/me?fields=id,first_name,picture.type(square)");
    }
  }

  /// <summary>
  /// Sends nothing here; a subclass must override it and route the reply to OnUpdateUser or
  /// OnUpdateUserError.
  /// </summary>
  protected virtual void FacebookUpdateUser(string query) { }

  /// <summary>
  /// Replaces m_user with a new object rather than updating it, so earlier references to the
  /// previous user object are not updated.
  /// </summary>
  protected virtual void OnUpdateUser(string result) {
    var resultDict = MiniJSON.JsonDecode(result) as Hashtable;
    if (resultDict != null) {
      Hashtable profileSilhouette = null;
      Hashtable profileData = null;
      m_user = new SocialUserFacebook();
      m_user.m_id = resultDict["id"] as string;
      m_user.m_accessToken = accessToken;
      m_user.m_name = resultDict["first_name"] as string;
      m_user.m_platform = this;
      if (resultDict.ContainsKey("picture")) {
        profileSilhouette = resultDict["picture"] as Hashtable;
        profileData = profileSilhouette["data"] as Hashtable;
        if (profileData.ContainsKey("is_silhouette") && Convert.ToBoolean(profileData["is_silhouette"])) {
          m_user.m_image = DEFAULT_PROFILE_URL;
        } else if (profileData.ContainsKey("url")) {
          m_user.m_image = profileData["url"] as string;
        } else {
          m_user.m_image = DEFAULT_PROFILE_URL;
        }
      } else {
        m_user.m_image = DEFAULT_PROFILE_URL;
      }
      // Fresh friends are merged into the current list, then re-encoded and saved with the current
      // Unix time so that UpdateUser can reuse them within the interval.
      if (resultDict.ContainsKey("friends")) {
        var responseRoot = resultDict["friends"] as Hashtable;
        if (responseRoot != null) {
          ParseFBFriends(responseRoot);
          var fbEncodedFriends = MiniJSON.JsonEncode(responseRoot);
          Mgr<ArchiveMgr>.inst.platform.SetString((int)ArchiveMgr.Slots.FacebookCache, "FBFriends", fbEncodedFriends);
          var currentTime = DateTime.UtcNow;
          var currentTimestamp = TimeUtils.UTCDateTimeToUnixTimestamp(currentTime);
          Mgr<ArchiveMgr>.inst.platform.SetInt((int)ArchiveMgr.Slots.FacebookCache, "FBFriendsUpdated", currentTimestamp);
          Mgr<ArchiveMgr>.inst.platform.Save();
        }
      }
    }
    // The login state and the event are set even when the reply does not decode to a table.
    loginState = LoginState.LoggedIn;
    eventAuthenticated.Dispatch();
  }

  /// <summary>
  /// Failure resets the state to LoggedOut and raises eventFailed; eventAuthenticated is not
  /// raised.
  /// </summary>
  protected virtual void OnUpdateUserError(string error) {
    loginState = LoginState.LoggedOut;
    eventFailed.Dispatch();
  }

  /// <summary>
  /// This adds to the existing list without clearing it. The dictionary keeps the last user seen
  /// for each id, and the list holds that same user once per id.
  /// </summary>
  protected virtual void ParseFBFriends(Hashtable friends) {
    // Without a "data" array nothing is added; entries that are not tables are skipped.
    var callResult = friends["data"] as ArrayList;
    if (callResult != null) {
      for (var i = 0; i < callResult.Count; i++) {
        var friend = callResult[i] as Hashtable;
        if (friend != null) {
          var user = new SocialUserFacebook();
          user.m_id = friend["id"] as string;
          user.m_name = friend["first_name"] as string;
          user.m_platform = this;
          if (friend.ContainsKey("installed")) user.m_installed = Convert.ToBoolean(friend["installed"]);

          if (friend.ContainsKey("picture")) {
            var friendPic = friend["picture"] as Hashtable;
            var friendData = friendPic["data"] as Hashtable;
            if (friendData.ContainsKey("is_silhouette") && Convert.ToBoolean(friendData["is_silhouette"])) {
              user.m_image = DEFAULT_PROFILE_URL;
            } else if (friendData.ContainsKey("url")) {
              user.m_image = friendData["url"] as string;
            } else {
              user.m_image = DEFAULT_PROFILE_URL;
            }
          } else {
            user.m_image = DEFAULT_PROFILE_URL;
          }

          ISocialUser previous;
          // If the id is already known, the new user takes the old one's slot; for example, an id
          // held at index 2 is replaced at index 2 instead of being appended.
          var index = m_friendsDict.TryGetValue(user.m_id, out previous) ? m_friendsList.IndexOf(previous) : -1;
          if (index >= 0) m_friendsList[index] = user; else m_friendsList.Add(user);
          m_friendsDict[user.m_id] = user;
        }
      }
    }
  }
}
