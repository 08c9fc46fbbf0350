/*
 * A Facebook platform variant that uses the shared base behaviour unchanged.
 */
using UnityEngine;
using System;

[Serializable]
public class SocialPlatformFacebookVita : SocialPlatformFacebook
{
  public SocialPlatformFacebookVita() {
  }
}
