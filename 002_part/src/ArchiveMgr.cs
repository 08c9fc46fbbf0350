/*
 * Holds one archive platform implementation, passes each registered frame update on to it, and has
 * it save before a level loads. Slot count comes from the Slots enum.
 */
using UnityEngine;
using System;

[Serializable]
public class ArchiveMgr : Mgr<ArchiveMgr>
{
	[System.Serializable]
	public enum Slots
	{
		Preferences,
		Player,
		Offline,
		Stats,
		FacebookCache,
		/// <summary>
		/// Total only counts the slots; GetSlotCount casts it, giving 5.
		/// </summary>
		Total
	};

	protected IArchivePlatform archivePlatformImpl = null;

	[NonSerialized] public static int slotdefault;

	public ArchiveMgr() : base() {}

	public override void OnAwake()
	{
		base.OnAwake();		
		BootMgr.inst.RegisterUpdate(this);
	}
	 
	public virtual void RegisterPlatform(IArchivePlatform impl)
	{
		// Only the first registration is kept; later calls change nothing.
		if (platform==null)
		{
			archivePlatformImpl = impl;
			archivePlatformImpl.OnRegister();
		}
	}
	
	public virtual IArchivePlatform platform 
	{
		get{ return archivePlatformImpl; }
	}

	public override void OnUpdate()
	{
		if (platform != null) platform.OnUpdate();
	}

	public override void OnPreLoadLevel(bool bAdditive)
	{
		// Needs a platform already registered, since there is no null check here.
		platform.Save();
	}
	
	public virtual int GetSlotCount() { return (int)Slots.Total; }
	public virtual int GetSlotQuota(int slot)
	{
		// The base version returns quota 0 for every slot.
		DebugInternal.LogError("Needs game specific implementation");
		return 0;
	}

}
