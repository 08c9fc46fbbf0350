/*
 * Fallback network platform that always reports online, signed in and connected, keeping the base
 * class's empty hooks and event agents.
 */
using UnityEngine;

[System.Serializable]
public class NetworkPlatformDefault : INetworkPlatform
{
	// ----------------------------------------------------------------------
	public NetworkPlatformDefault()
	{
	}

	// ----------------------------------------------------------------------
	public override bool	IsOnline()															{ return true; }
	public override bool	IsSignedIn()														{ return true; }
	public override bool	IsConnected()														{ return true; }
}
