/*
 * A feed with no recipient user that is never shareable.
 */
using UnityEngine;
using System;

[Serializable]
public class SocialFeedVita : ISocialFeed
{
  public SocialFeedVita() {
  }
  public override ISocialUser userTo { get { return null; } }
  public override bool shareable { get { return false; } }
}
