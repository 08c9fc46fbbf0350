/*
 * Holds one account's data in public fields exposed as ISocialUser properties; unlike the Facebook
 * user, it also carries an npid byte array.
 */
using UnityEngine;
using System;

[Serializable]
public class SocialUserVita : ISocialUser
{
  public string m_id;
  public string m_name;
  public string m_image;
  public byte[] m_npid;
  public ISocialPlatform m_platform;

  public override string id { get { return m_id; } }
  public override byte[] npid { get { return m_npid; } }
  public override string name { get { return m_name; } }
  public override string image { get { return m_image; } }
  public override ISocialPlatform platform { get { return m_platform; } }
}
