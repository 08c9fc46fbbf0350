/*
 * A window that defers start and destroy to RBWindow, does nothing on error close, and only stops
 * its coroutines on back.
 */
using UnityEngine;
using System;

[Serializable]
public class GoldStoreScene : RBWindow
{
	public override void	Start()
	{
		base.Start();	
    }
	
	public override void	OnErrorClose()
	{
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
    }
	
	public override void OnBack ()
	{
		StopAllCoroutines();
	}
}
