/*
 * Forwards per-frame updates and Unity network callbacks to one registered INetworkPlatform.
 * OnAwake registers this manager with BootMgr for both updates and network events. Each forwarding
 * method checks for a platform first, so updates and callbacks arriving before RegisterPlatform
 * are dropped.
 */
using Boo.Lang.Runtime;
using UnityEngine;

[System.Serializable]
public class NetworkMgr : Mgr< NetworkMgr >
{
	protected INetworkPlatform				networkPlatformImpl;

	// ----------------------------------------------------------------------
	public NetworkMgr()
	{
	}

	// ----------------------------------------------------------------------
	public override void		OnAwake()
	{
		base.OnAwake();

		BootMgr.inst.RegisterUpdate( this );
		BootMgr.inst.RegisterNetwork( this );
	}

	// ----------------------------------------------------------------------
	public virtual void		RegisterPlatform( INetworkPlatform impl )
	{
		// Only the first platform is accepted; later calls are ignored. Passing null as the first
		// platform throws when OnRegister is called on it.
		if ( RuntimeServices.EqualityOperator( platform, null ) )
		{
			networkPlatformImpl		= impl;
			networkPlatformImpl.OnRegister();
		}
	}

	// ----------------------------------------------------------------------
	public virtual INetworkPlatform	platform
	{
		get { return networkPlatformImpl; }
	}

	// ----------------------------------------------------------------------
	public override void		OnUpdate()
	{
		// Each forwarder repeats this check because a platform may not have been registered yet.
		if ( false == RuntimeServices.EqualityOperator(platform, null) )
			platform.OnUpdate();
	}

	// ----------------------------------------------------------------------
	public override void		OnServerInitialized( NetworkPlayer player )
	{
		if ( false == RuntimeServices.EqualityOperator(platform, null) )
			platform.OnServerInitialized( player );
	}

	// ----------------------------------------------------------------------
	public override void		OnPlayerConnected( NetworkPlayer player )
	{
		if ( false == RuntimeServices.EqualityOperator(platform, null) )
			platform.OnPlayerConnected( player );
	}

	// ----------------------------------------------------------------------
	public override void		OnPlayerDisconnected( NetworkPlayer player )
	{
		if ( false == RuntimeServices.EqualityOperator(platform, null) )
			platform.OnPlayerDisconnected( player );
	}

	// ----------------------------------------------------------------------
	public override void		OnConnectedToServer()
	{
		if ( false == RuntimeServices.EqualityOperator(platform, null) )
			platform.OnConnectedToServer();
	}

	// ----------------------------------------------------------------------
	public override void		OnDisconnectedFromServer( NetworkDisconnection info )
	{
		if ( false == RuntimeServices.EqualityOperator(platform, null) )
			platform.OnDisconnectedFromServer( info );
	}

	// ----------------------------------------------------------------------
	public override void		OnFailedToConnect( NetworkConnectionError error )
	{
		if ( false == RuntimeServices.EqualityOperator(platform, null) )
			platform.OnFailedToConnect( error );
	}
}
