/*
 * Holds one Facebook account's data in public fields filled by SocialPlatformFacebook and exposes
 * it through the ISocialUser properties; isAppUser reads the installed flag from the friends
 * query.
 */
using UnityEngine;
using System;
using DordaZo;

[Serializable]
public class SocialUserFacebook : ISocialUser
{
  public string m_id;
  public string m_accessToken;
  public string m_name;
  public string m_image;
  public ISocialPlatform m_platform;

  public bool m_installed;

  public override string id { get { return m_id; } }
  public override string name { get { return m_name; } }
  public override string image { get { return m_image; } }
  public override bool isAppUser { get { return m_installed; } }
  public override ISocialPlatform platform { get { return m_platform; } }
}
