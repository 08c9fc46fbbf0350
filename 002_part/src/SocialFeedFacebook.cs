/*
 * Describes one shareable feed post as a set of string fields that can be filled from a key/value
 * table and then merged into a per-use copy. Parse loads a template's fields, and Clone builds a
 * new post from this template, optionally layered over a base feed, then resolves its display text
 * through the localization manager with the supplied data. A template marked once stops being
 * shareable after its first Clone, while each clone starts out shareable.
 */
using UnityEngine;
using System;
using System.Collections;
using CyvoRa;

[Serializable]
public class SocialFeedFacebook : ISocialFeed
{
  public string id;
  /// <summary>
  /// When true, the first Clone call turns off canShare on this template.
  /// </summary>
  public bool once;

  public string          toId;
  public string          link;
  public string          linkName;
  public string          linkCaption;
  public string          linkDescription;
  public string          picture;
  public string          mediaSource;
  public string          actionName;
  public string          actionLink;
  public string          reference;

  public bool            canShare;

  /// <summary>
  /// Every text field starts empty so that Clone can treat empty as "not set"; id and reference
  /// both take the key, so reference equals the key unless it is changed later.
  /// </summary>
  public SocialFeedFacebook(string sKey) {
    toId              =  String.Empty;
    link              =  String.Empty;
    linkName          =  String.Empty;
    linkCaption       =  String.Empty;
    linkDescription   =  String.Empty;
    picture           =  String.Empty;
    mediaSource       =  String.Empty;
    actionName        =  String.Empty;
    actionLink        =  String.Empty;
    reference         =  String.Empty;
    id                =  sKey;
    reference         =  sKey;

    canShare = true;
  }

  public override ISocialUser userTo { get { return null; } }
  public override bool shareable { get { return canShare; } }

  /// <summary>
  /// Fields are layered in three steps: the base feed's values first, then any non-empty value from
  /// this template, then localization of the four display strings. For example, base link "a" with
  /// template link "" gives clone link "a", while template link "b" gives "b". toId stays empty,
  /// and reference always comes from this template, never from the base.
  /// </summary>
  public override ISocialFeed Clone(ISocialFeed baseFeed, Hashtable data) {
    var clone = new SocialFeedFacebook(id);
    var baseFb = baseFeed as SocialFeedFacebook;
    if (baseFb != null) {
      clone.link              =  baseFb.link;
      clone.linkName          =  baseFb.linkName;
      clone.linkCaption       =  baseFb.linkCaption;
      clone.linkDescription   =  baseFb.linkDescription;
      clone.picture           =  baseFb.picture;
      clone.mediaSource       =  baseFb.mediaSource;
      clone.actionName        =  baseFb.actionName;
      clone.actionLink        =  baseFb.actionLink;
    }

    if (link            != String.Empty) clone.link            =  link;
    if (linkName        != String.Empty) clone.linkName        =  linkName;
    if (linkCaption     != String.Empty) clone.linkCaption     =  linkCaption;
    if (linkDescription != String.Empty) clone.linkDescription =  linkDescription;
    if (picture         != String.Empty) clone.picture         =  picture;
    if (mediaSource     != String.Empty) clone.mediaSource     =  mediaSource;
    if (actionName      != String.Empty) clone.actionName      =  actionName;
    if (actionLink      != String.Empty) clone.actionLink      =  actionLink;
    clone.reference                    =  reference;

    var LocalMgr            = Mgr<LocalizationMgr>.inst;
    clone.linkName          = LocalMgr.StringLookup(clone.linkName, data);
    clone.linkCaption       = LocalMgr.StringLookup(clone.linkCaption, data);
    clone.linkDescription   = LocalMgr.StringLookup(clone.linkDescription, data);
    clone.actionName        = LocalMgr.StringLookup(clone.actionName, data);
    // This changes the template, not the clone; the clone's own canShare stays true from its
    // constructor.
    if (once) canShare = false;

    return clone;
  }

  /// <summary>
  /// Unrecognized keys are skipped, and a key missing from the table leaves its field unchanged.
  /// </summary>
  public virtual void Parse(Hashtable data) {
    foreach(var oKey in data.Keys) {
      var key = oKey.ToString();
      var dataStr = data[key].ToString();

      switch(key) {
      case "link":             link =               dataStr; break;
      case "linkName":         linkName =           dataStr; break;
      case "linkCaption":      linkCaption =        dataStr; break;
      case "linkDescription":  linkDescription =    dataStr; break;
      case "picture":          picture =            dataStr; break;
      case "mediaSource":      mediaSource =        dataStr; break;
      case "actionName":       actionName =         dataStr; break;
      case "actionLink":       actionLink =         dataStr; break;
      // The current value of once is passed as the fallback, so an unparseable string leaves it as
      // it was.
      case "once":             once = OlMathUtils.TryParse(dataStr, once); break;
      }
    }
  }
}
