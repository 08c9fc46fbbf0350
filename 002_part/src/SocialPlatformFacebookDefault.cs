/*
 * Connects the Facebook platform base to the Facebook SDK. OnRegister initializes the SDK; once it
 * is ready, or after Login succeeds, UpdateUser runs and its Graph query goes out through
 * FacebookUtils.API, with the reply routed back to the base class handlers. Feed and AppRequest
 * pass feed and invite fields to the SDK dialogs and report results through eventFeedCompleted and
 * eventSocialInvite. While the SDK hides the game, the time scale is pushed to zero, and it is
 * popped when the game returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Hashtable=System.Collections.Hashtable;
using ArrayList=System.Collections.ArrayList;

using DordaZo;
using Facebook.MiniJSON;

[Serializable]
public class SocialPlatformFacebookDefault : SocialPlatformFacebook
{
  public SocialPlatformFacebookDefault() {
  }

  public override void OnRegister() {
    FacebookUtils.Init(OnFacebookInitialization, OnFacebookHideUnity);
  }
  /// <summary>
  /// Requires the base state to be LoggedIn, the SDK to report a session and the user id to be
  /// non-empty.
  /// </summary>
  public override bool authenticated {
    get {
      bool authenticated = base.authenticated;
      if (authenticated) authenticated = FB.IsLoggedIn;
      if (authenticated) authenticated = FB.UserId != String.Empty;
      return authenticated;
    }
  }

  protected override string userId { get { return FB.UserId; } }
  protected override string accessToken { get { return FB.AccessToken; } }

  /// <summary>
  /// Feeds of any other type are ignored, and no event is raised.
  /// </summary>
  public override void Feed(ISocialFeed feed) {
    var fbFeed = feed as SocialFeedFacebook;
    if (fbFeed != null) {
      // Finally, call feed
      FB.Feed(
        fbFeed.toId,
        fbFeed.link,
        fbFeed.linkName,
        fbFeed.linkCaption,
        fbFeed.linkDescription,
        fbFeed.picture,
        fbFeed.mediaSource,
        fbFeed.actionName,
        fbFeed.actionLink,
        fbFeed.reference,
        null,
        OnFeedRequest
        );

      // Raised as soon as the dialog is requested; the outcome arrives later in OnFeedRequest.
      eventFeedStarted.Dispatch();
    }
  }

  protected virtual void OnFeedRequest(FBResult result) {
    if(string.IsNullOrEmpty(result.Error)) {
      eventFeedCompleted.Dispatch(new EventFeed(true, result.Text));
    } else {
      eventFeedCompleted.Dispatch(new EventFeed(false, result.Error));
    }
  }

  /// <summary>
  /// A filters string that fails to parse is rethrown as a new exception with the parser error in
  /// its message.
  /// </summary>
  public override void AppRequest(SocialInvite invite) {
    List<object> filters = null;
    if (!String.IsNullOrEmpty(invite.filters)) {
      try {
        filters = Json.Deserialize(invite.filters) as List<object>;
      } catch (Exception e) {
        throw new Exception("JSON Parse error: " + e);
      }
    }
    FB.AppRequest(
      invite.message,
      invite.to,
      filters,
      invite.excludeIds,
      invite.maxRecipients,
      invite.data,
      invite.title,
      OnAppRequest
      );
  }

  /// <summary>
  /// Success needs a reply that decodes to a table with a "request" key; recipient ids from "to"
  /// are added when present. Any other reply dispatches a failed invite.
  /// </summary>
  protected virtual void OnAppRequest(FBResult result) {
    if (result.Text != null) {
      var response = MiniJSON.JsonDecode(result.Text) as Hashtable;
      if (response != null && response.ContainsKey("request")) {
        var innerRequest = response["request"] as string;
        var eventInvite = new EventSocialInvite(true, innerRequest);
        var toList = response["to"] as ArrayList;
        if (toList != null) {
          for (var i = 0; i < toList.Count; i++) {
            var toItem = toList[i] as string;
            eventInvite.AddTo(toItem);
          }
        }
        eventSocialInvite.Dispatch(eventInvite);
        return;
      }
    }
    eventSocialInvite.Dispatch(new EventSocialInvite(false, null));
  }

  /// <summary>
  /// Without an existing session eventFailed is raised and no login is attempted here.
  /// </summary>
  protected virtual void OnFacebookInitialization() {
    if (FB.IsLoggedIn) UpdateUser();
    else eventFailed.Dispatch();
  }

  /// <summary>
  /// Each hide pushes one time scale entry and each show pops one, so the two calls must stay
  /// paired.
  /// </summary>
  protected virtual void OnFacebookHideUnity(bool isGameShown) {
    if(!isGameShown) Mgr<PerformanceMgr>.inst.PushTimeScale(0);
    else Mgr<PerformanceMgr>.inst.PopTimeScale();
  }

  /// <summary>
  /// An existing session skips the SDK login and goes straight to fetching the profile.
  /// </summary>
  public override void Login(bool showDialog) {
    string kPerms = "user_friends";
    loginState = LoginState.LoggingIn;
    if (FB.IsLoggedIn) UpdateUser();
    else FB.Login(kPerms, OnLogin);
  }

  /// <summary>
  /// Clears the friends but keeps the last m_user, then raises eventAuthenticated so that listeners
  /// re-check authenticated.
  /// </summary>
  public override void Logout() {
    loginState = LoginState.LoggedOut;
    FB.Logout();
    ResetFriends();
    eventAuthenticated.Dispatch();
  }

  /// <summary>
  /// On error the state returns to LoggedOut and only a log entry is written; no event is raised.
  /// </summary>
  protected virtual void OnLogin(FBResult result) {
    if(string.IsNullOrEmpty(result.Error)) UpdateUser();
    else {
      loginState = LoginState.LoggedOut;
      DebugInternal.LogError("Facebook login failed: "+result.Error);
    }
  }

  protected override void FacebookUpdateUser(string query) {
    FacebookUtils.API(query, Facebook.HttpMethod.GET, OnFacebookUpdateUser);
  }

  protected virtual void OnFacebookUpdateUser(FBResult result) {
    if (string.IsNullOrEmpty(result.Error)) OnUpdateUser(result.Text);
    else                                    OnUpdateUserError(result.Error);
  }
}
