/*
 * Base network platform that owns three event agents for online, offline and system-resume
 * notices, plus virtual hooks for status queries and connection callbacks. Every hook here does
 * nothing and every status query returns false, so a subclass overrides only what its platform
 * supports.
 */
using UnityEngine;

[System.Serializable]
public class INetworkPlatform
{
	public DordaZo.EventAgent				eventOnline;
	public DordaZo.EventAgent				eventOffline;
	public DordaZo.EventAgent				eventSysResume;

	public INetworkPlatform()
	{
		// Each agent is given this platform instance when it is built, so subclasses get all three
		// without extra setup.
		eventOnline				= new DordaZo.EventAgent( this );
		eventOffline			= new DordaZo.EventAgent( this );
		eventSysResume			= new DordaZo.EventAgent( this );
	}

	public virtual void OnRegister()									{}
	public virtual void OnUpdate()										{}
	public virtual void SignIn( bool showDialog )						{}

	public virtual bool IsOnline()										{ return false; }
	public virtual bool IsSignedIn()									{ return false; }
	public virtual bool IsConnected()									{ return false; }

	public virtual void OnServerInitialized( NetworkPlayer player )		{}
	public virtual void OnPlayerConnected( NetworkPlayer player )		{}
	public virtual void OnPlayerDisconnected( NetworkPlayer player )	{}
	public virtual void OnConnectedToServer()							{}
	public virtual void OnDisconnectedFromServer( NetworkDisconnection info )	{}
	public virtual void OnFailedToConnect( NetworkConnectionError error )		{}
}
