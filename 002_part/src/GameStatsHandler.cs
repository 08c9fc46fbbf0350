/*
 * Keeps named integer stats in a dictionary, reports each change to TrophyMgr and marks itself
 * dirty. Serialize rebuilds a cached Hashtable copy only when dirty. RestoreStats merges a saved
 * table back in, keeping the larger of the stored and saved values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CyvoRa;

[Serializable]
public class GameStatsHandler
{
	public Dictionary<string, int> m_stats;
	public Hashtable m_hash;
	/// <summary>
	/// Starts false, so Serialize on a new handler returns the empty table made in the constructor.
	/// </summary>
	protected bool m_bDirty;
	
	public GameStatsHandler()
	{
		m_stats = new Dictionary<string, int>();
		m_hash = new Hashtable();
	}
	
	public virtual void SetDirty()
	{
		m_bDirty = true;
	}
	
	public virtual bool IsDirty()
	{
		return m_bDirty;
	}
	
	public virtual void ClearStats()
	{
		m_stats = new Dictionary<string, int>();
		SetDirty();
	}
	
	public virtual void Parse( System.Object data )
	{
		DebugInternal.LogError( "GameStatsHandler.Parse not implemented" );
	}
	
	public virtual int GetStat( string stat, int defaultValue = 0 )
	{
		if( !m_stats.ContainsKey( stat ) )
			return defaultValue;
		
		return m_stats[stat];
	}
	
	public virtual void SetStat( string stat, int newValue, StatsCondition condition ) 
	{
		int value = newValue;
		bool changed = false;
		// A stat seen for the first time is stored whatever the condition.
		if( m_stats.ContainsKey( stat ) )
		{
			value = m_stats[stat];
			switch( condition )
			{
			case StatsCondition.GREATER:
				if( newValue > value ) 
				{ 
					m_stats[stat] = newValue;
					changed = true;
				}
				break;
				
			case StatsCondition.LESSER:
				if( newValue < value ) 
				{ 
					m_stats[stat] = newValue;
					changed = true;
				}
				break;

			case StatsCondition.ADDITIVE:
				// newValue is replaced by the sum so the trophy check gets the total: a stored 10
				// plus 5 reports 15.
				newValue = newValue + value;
				m_stats[stat] = newValue;
				changed = true;
				break;
				
			case StatsCondition.OVERWRITE:
				m_stats[stat] = newValue;
				changed = true;
				break;
			}
		}
		else
		{
			m_stats[stat] = newValue;
			changed = true;
		}
		
		if( changed )
		{
			Mgr<TrophyMgr>.inst.CheckTrophies( stat, newValue );
			SetDirty();
		}
	}
	
	public virtual void IncrementStat( string stat )
	{
		IncrementStat( stat, 1 );
	}
	
	public virtual void IncrementStat( string stat, int delta )
	{
		int value = delta;
		if( m_stats.ContainsKey( stat ) )
		{
			value = m_stats[stat] + delta;
			m_stats[stat] = value;
		}
		else
		{
			m_stats[stat] = delta;
		}
		// Trophies are checked and the dirty flag set on every call, even with a delta of 0.
		Mgr<TrophyMgr>.inst.CheckTrophies( stat, value );
		SetDirty();
	}
	
	public virtual void DumpStats()
	{
		foreach( string key in m_stats.Keys )
		{
		}
	}
	
	public virtual Hashtable Serialize()
	{
		if( m_bDirty )
		{
			m_hash = new Hashtable();
			string key;
			foreach( string entry in m_stats.Keys )
			{
				key = entry as string;
				if( key != null )
				{
					m_hash[key] = m_stats[key];
				}
			}
			m_bDirty = false;
		}
		// When not dirty, the same Hashtable instance is returned again, so callers that modify it
		// change the cache.
		return m_hash;
	}

	public virtual void RestoreStats( Hashtable hash )
	{
		if( hash == null )
		{
			m_hash = new Hashtable();
		}
		else
		{
			// The saved table becomes the cache, and the SetDirty below makes the next Serialize
			// rebuild it from m_stats.
			m_hash = hash;
			string key;
			int newValue;
			foreach( object entry in hash.Keys )
			{
				key = entry.ToString();
				if( key != null )
				{
					try
					{
						newValue = OlMathUtils.TryParse( m_hash[key].ToString(), 0 );
						if( m_stats.ContainsKey( key ) )
						{
							// The merge keeps the larger value: a stored 7 with a saved 5 stays 7,
							// and a saved 9 replaces it.
							if( newValue > m_stats[key] )
								m_stats[key] = newValue;
						}
						else 
						{
							m_stats[key] = newValue;
						}
					}
                    catch (Exception) 
                    {
						DebugInternal.LogError( "INVALID STAT: key= " + key + " value=" + m_hash[key] );
					}
				}
			}
			SetDirty();
		}
	}
}
