/*
 * Defines five save slots with fixed quotas: each slot's listed value times 1024, and 0 for any
 * slot outside 0 to 4.
 */
using UnityEngine;

[System.Serializable]
public class GameArchiveMgr : ArchiveMgr
{
	public override int GetSlotCount()
	{
		return 5;
	}
	
	public override int GetSlotQuota( int slot )
	{
		int mb = 0;
		
		switch( slot )
		{
		case 0: mb = 16; break;
		case 1: mb = 32; break;
		case 2: mb = 500; break;
		case 3: mb = 64; break;
		case 4: mb = 200; break;
		}
		
		return mb * 1024;
	}
}
