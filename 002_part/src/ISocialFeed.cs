/*
 * Base social feed whose members return null or false, so a feed is not shareable until a subclass
 * overrides them.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class ISocialFeed
{
	public ISocialFeed() {}

	public virtual ISocialUser userTo				{ get { return null; } }
	public virtual bool			shareable			{ get { return false; } }

	public virtual ISocialFeed	Clone( ISocialFeed @base, Hashtable data )		{ return null; }
}
