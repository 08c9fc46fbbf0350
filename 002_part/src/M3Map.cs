/*
 * Keeps map regions by region number, links each region's last level to the next region's first
 * level, and finds regions by number, level or string id. FixLastLevels must run after regions are
 * added and before GetRegionForLevel uses the last-level bounds.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using DordaZo;
using Boo.Lang.Runtime;

[Serializable]
public class M3Map
{
	[NonSerialized]
	public static String		EVENT_MAP_UNLOCK	= "map_unlock";
	[NonSerialized]
	public static String		EVENT_MAP_LOCK		= "map_lock";
    
    public Dictionary<int, M3MapRegion>	m_regions;
	protected int				m_max;

	public EventAgent			m_kEventAgent;
    
    public M3Map()
    {
        m_regions = new Dictionary<int, M3MapRegion>();
        m_max = 0;
    }

    public virtual void AddRegion( M3MapRegion kRegion )
	{
		// A repeated number replaces the earlier region; m_max stays one past the highest number,
		// so regions 1 to 4 give 5.
		m_regions[kRegion.iRegion] = kRegion;
		if ( kRegion.iRegion >= m_max )
			m_max = kRegion.iRegion+1;
	}
	
	public virtual void FixLastLevels()
	{
		foreach ( M3MapRegion kRegion in m_regions.Values )
		{
			// Example: region 2 starting at level 11 sets region 1's lastLevel to 10. Region 1 has
			// no predecessor and is skipped without a warning.
			if ( m_regions.ContainsKey( kRegion.iRegion-1 ) )
				m_regions[kRegion.iRegion-1].lastLevel = kRegion.firstLevel - 1;
			else if ( kRegion.iRegion > 1 )
				DebugInternal.LogWarning( "Unable to find region: " + (kRegion.iRegion-1) );
			
		}
		
	}
	
	public virtual M3MapRegion GetRegion( int region )
	{
		return (m_regions.ContainsKey(region) ? m_regions[region] : null);
	}

	public virtual M3MapRegion GetRegionForLevel( int level )
	{
		M3MapRegion kRegion = null;
		
		// Scans upward from region 1 and returns the first region whose lastLevel is at least
		// level; every number from 1 to m_max-1 must be present, as the dictionary indexer throws
		// on a missing key.
		for (int iRegion = 1; iRegion < m_max; iRegion++)
		{
			kRegion = m_regions[iRegion];
			if (level <= kRegion.lastLevel)
				return kRegion;
		}
		return null;
	}

	public virtual M3MapRegion GetRegionById(string sKey)
	{
		M3MapRegion kRegion = null;
		foreach (M3MapRegion kVal in m_regions.Values)
		{
			kRegion = kVal;
			if (kRegion.sId == sKey)
				return kRegion;
		}
		return null;
		
	}
	
}
