/*
 * A social platform implementation that adds nothing to its base type.
 */
using UnityEngine;
using System;

using DordaZo;

[Serializable]
public class SocialPlatformVita : ISocialPlatform
{
  public SocialPlatformVita() {
  }
}
