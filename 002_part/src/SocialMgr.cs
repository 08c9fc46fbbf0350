/*
 * Keeps one implementation per social platform and fans calls out to all of them. OnAwake
 * registers the manager with BootMgr for per-frame updates; OnUpdate, LogoutAll, friendsList and
 * authenticated each walk every registered platform. Platforms must be added through
 * RegisterPlatform before they appear in these queries. Avatar loading runs as a coroutine on
 * BootMgr that first asks the user's platform for the image URL and then hands it to WebImageMgr
 * under a request id that the caller can later cancel.
 */
using UnityEngine;
using System;
using DateTime=System.DateTime;
using System.Collections;
using System.Collections.Generic;

using Hashtable=System.Collections.Hashtable;
using ArrayList=System.Collections.ArrayList;
using DordaZo;

using EventAgent = DordaZo.EventAgent;

[Serializable]
public class SocialMgr : Mgr<SocialMgr>
{
  /// <summary>
  /// Holds one implementation per platform key; a later registration for the same key replaces the
  /// earlier one.
  /// </summary>
  protected Dictionary<SocialPlatform, ISocialPlatform> socialPlatformDict;
  /// <summary>
  /// Incremented before use, so the first issued request id is 1 and 0 can mean failure.
  /// </summary>
  protected int m_nextAvatarTextureRequestId;

  public SocialMgr() {
    socialPlatformDict = new Dictionary<SocialPlatform, ISocialPlatform>();
  }

  public override void OnAwake() {
    base.OnAwake();
    BootMgr.inst.RegisterUpdate(this);
  }

  /// <summary>
  /// OnRegister runs on every call, including when an existing entry is replaced.
  /// </summary>
  public virtual void RegisterPlatform(SocialPlatform platform, ISocialPlatform impl) {
    socialPlatformDict[platform] = impl;
    impl.OnRegister();
  }

  public virtual ISocialPlatform facebook { get { return GetImpl(SocialPlatform.Facebook); } }
  public virtual ISocialPlatform psn { get { return GetImpl(SocialPlatform.Psn); } }

  /// <summary>
  /// Builds a fresh list on each get by appending every platform's friends in dictionary order;
  /// duplicates across platforms are kept.
  /// </summary>
  public virtual List<ISocialUser> friendsList {
    get {
      var friends = new List<ISocialUser>();
      foreach (var psi in socialPlatformDict.Values) {
        var platform = psi as ISocialPlatform;
        friends.AddRange(platform.friendsList);
      }
      return friends;
    }
  }

  /// <summary>
  /// True as soon as any one platform reports authenticated; false when no platforms are
  /// registered.
  /// </summary>
  public virtual bool authenticated {
    get {
      bool toReturn = false;
      foreach (var psi in socialPlatformDict.Values) {
        var platform = psi as ISocialPlatform;
        if (platform.authenticated) {
          toReturn = true;
          break;
        }
      }
      return toReturn;
    }
  }

  /// <summary>
  /// Returns null for a platform that was never registered, so facebook and psn can be null.
  /// </summary>
  protected virtual ISocialPlatform GetImpl(SocialPlatform platform) {
    return socialPlatformDict.ContainsKey(platform) ? socialPlatformDict[platform] : null;
  }

  public virtual void LogoutAll() {
    foreach (var psi in socialPlatformDict.Values) {
      var platform = psi as ISocialPlatform;
      platform.Logout();
    }
  }

  public override void OnUpdate() {
    foreach (var psi in socialPlatformDict.Values) {
      var platform = psi as ISocialPlatform;
      platform.OnUpdate();
    }
  }

  /// <summary>
  /// Returns the new request id when the job starts, or 0 after logging which input was missing.
  /// </summary>
  public virtual int GetAvatarTexture(ISocialUser kUser, Action<Texture2D> callback) {
    if (kUser == null) {
      DebugInternal.LogError("kUser is null");
    } else if (kUser.platform == null) {
      DebugInternal.LogError("kUser platform is null");
    } else if (Mgr<WebImageMgr>.inst == null) {
      DebugInternal.LogError("web image mgr is null");
    } else {
      m_nextAvatarTextureRequestId++;
      BootMgr.inst.StartCoroutine(JobGetAvatarTexture(kUser, m_nextAvatarTextureRequestId, callback));
      return m_nextAvatarTextureRequestId;
    }
    return 0;
  }

  /// <summary>
  /// Relies on the id given to WebImageMgr in JobGetAvatarTexture matching the one GetAvatarTexture
  /// returned.
  /// </summary>
  public virtual void CancelAvatarTexture(int requestId) {
    Mgr<WebImageMgr>.inst.CancelTexture(requestId);
  }

  /// <summary>
  /// The URL request is awaited first because the texture fetch reads kUser.image, which the
  /// platform step is expected to fill in.
  /// </summary>
  protected virtual IEnumerator JobGetAvatarTexture(ISocialUser kUser, int requestId, Action<Texture2D> callback) {
    if (kUser.platform != null) {
      yield return BootMgr.inst.StartCoroutine( kUser.platform.JobRequestAvatarUrl(kUser));
      yield return BootMgr.inst.StartCoroutine( Mgr<WebImageMgr>.inst.JobGetTexture(kUser.image, requestId, callback));
    }
  }
}
