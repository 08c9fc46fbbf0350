/*
 * Base social user whose properties return empty strings or null, except isAppUser, which reports
 * true until a subclass overrides it.
 */
using UnityEngine;

[System.Serializable]
public class ISocialUser
{
	public ISocialUser() {}

	public virtual string id						{ get { return string.Empty; } }
	public virtual string name						{ get { return string.Empty; } }
	public virtual string image						{ get { return string.Empty; } }

	public virtual bool	isAppUser					{ get { return true; } }
	public virtual ISocialPlatform platform			{ get { return null; } }
	public virtual byte[]npid						{ get { return null; } }
}
