/*
 * Records which registered events are done in three bit arrays, chosen by each event's index:
 * below 1000, 1000 to 1999, and 2000 and up. CheckFirstTime dispatches eventFirstTime for an
 * unfinished event and sets a busy flag, which Completed or Cancel clears. Completed records the
 * event and may chain to the next one. Only the main array is persisted, as hex through ToHex,
 * FromHex and MergeFromHex, and a dirty flag lets ToHex reuse its cached string.
 */
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class GameFirstTimeHandler
{
	[NonSerialized]
	public static int MAX_EVENTS = 192;
	[NonSerialized]
	public static int TUTORIAL_EVENTS = 64;
	[NonSerialized]
	public static int REMINDERS = 32;
	
	/// <summary>
	/// Events not registered here are ignored by CheckFirstTime, Completed and Clear, and count as
	/// completed in IsCompleted.
	/// </summary>
	public Dictionary<string, IGameFirstTime> m_events;
	
	protected bool m_bDirty;
	protected string m_hex;
	protected bool m_busy;
	protected System.Collections.BitArray m_bits;
	protected System.Collections.BitArray m_tutorial;
	protected int m_iTutorialSection;
	protected System.Collections.BitArray m_reminders;
	
	public DordaZo.EventAgent eventFirstTime;
	public GameFirstTimeHandler()
	{
		eventFirstTime = new DordaZo.EventAgent( this );
		m_events = new Dictionary<string, IGameFirstTime>();
		m_bits = new BitArray( MAX_EVENTS );
		// Starts dirty so that the first ToHex builds the string.
		m_bDirty = true;
		m_busy = false;
		m_tutorial = new BitArray( TUTORIAL_EVENTS );
		m_reminders = new BitArray( REMINDERS );
	}
	
	public virtual void SetDirty()
	{
		m_bDirty = true;
	}
	
	public virtual bool IsDirty()
	{
		return m_bDirty;
	}
	
	public virtual string ToHex()
	{
		if( m_bDirty )
		{
			m_hex = string.Empty;
			// The 6 ints of 32 bits each become 8 uppercase hex digits, giving 48 characters with
			// bits 0 to 31 in the first block.
			int[] array = new int[(MAX_EVENTS/32)];
			m_bits.CopyTo( array, 0 );
						
			for( int i = 0; i < array.Length; ++i )
			{
				m_hex += array[i].ToString( "X8" );
			}
			m_bDirty = false;
		}
		return m_hex;
	}
	
	public virtual void MergeFromHex( string input )
	{
		int[] array = new int[(MAX_EVENTS/32)];
		
		for( int i = 0; i < array.Length; ++i )
		{
			int idx = (i * 8);
			// Blocks past the end of a short input stay zero, so a 16-character input sets only
			// bits 0 to 63.
			if( input.Length >= idx + 8 )
			{
				string block = input.Substring( idx, 8 );
				array[i] = (int)Convert.ToInt32( block, 16 );
			}
		}
		BitArray secondary = new BitArray( array );
		// OR keeps every event already done locally and adds the ones the input marks done.
		m_bits.Or( secondary );
		m_bDirty = true;
	}
	
	public virtual void FromHex( string input )
	{
		m_hex = input;
		int[] array = new int[(MAX_EVENTS/32)];
		
		for( int i = 0; i < array.Length; ++i )
		{
			int idx = (i * 8);
			if( input.Length >= idx + 8 )
			{
				string block = input.Substring( idx, 8 );
				array[i] = (int)Convert.ToInt32( block, 16 );
			}
		}
		// Replaces the bits outright and caches the input, which ToHex then returns until a bit
		// changes.
		m_bits = new BitArray( array );
		m_bDirty = false;
	}
	
	public virtual void Parse( Hashtable data )
	{
		DebugInternal.LogError( "GameFirstTimeHandler.Parse not implemented" );
	}
	
	public virtual IGameFirstTime Get( string key )
	{
		if( m_events.ContainsKey( key ) )
		{
			IGameFirstTime entry = (IGameFirstTime)m_events[key];
			return entry;
		}
		
		return null;
	}
	
	public virtual void Add( IGameFirstTime kTutorial )
	{
		m_events[kTutorial.GetKey()] = kTutorial;
	}
	
	public virtual bool CheckFirstTime( string key )
	{
		if( m_events.ContainsKey( key ) )
		{
			IGameFirstTime kEvent = (IGameFirstTime)m_events[key];
			int index = kEvent.GetIndex();
			
			// Index 5 reads m_bits[5], 1005 reads m_tutorial[5] and 2005 reads m_reminders[5].
			if( index < 1000 )
			{
				if( !m_bits[index] )
				{
					// In this branch and the reminder branch, an open prompt makes other
					// unfinished events return false without dispatching.
					if( m_busy ) return false;
					m_busy = true;
					eventFirstTime.Dispatch( new EventData( new Hashtable { { "key", key } } ) );
					return true;
				}
			}
			else if( index >= 2000 )
			{
				if( !m_reminders[index - 2000] )
				{
					if( m_busy ) return false;
					m_busy = true;
					eventFirstTime.Dispatch( new EventData( new Hashtable { { "key", key } } ) );
					return true;
				}
			}
			else if( kEvent.GetTutorialSection() == m_iTutorialSection && !m_tutorial[index - 1000] )
			{
				// A tutorial step fires only when its section matches the one last set by
				// ClearTutorial.
				m_busy = true;
				eventFirstTime.Dispatch( new EventData( new Hashtable { { "key", key } } ) );
				return true;
			}
		}
		return false;
	}
	
	public virtual void Cancel( string key )
	{
		m_busy = false;
	}

	public virtual bool IsCompleted( string key )
	{
		if( m_events.ContainsKey( key ) )
		{
			IGameFirstTime kEvent = (IGameFirstTime)m_events[key];
			int index = kEvent.GetIndex();
			if( index < 1000 )
			{
				return m_bits[index];
			}
			else if( index < 2000 )
			{
				return m_tutorial[index - 1000];
			}
			else
			{
				return m_reminders[index - 2000];
			}
		}
		// An unknown key reports true, so an unregistered event reads as done.
		return true;
	}
	
	public virtual bool IsBusy()
	{
		return m_busy;
	}
	
	public virtual bool Completed( string key )
	{
		m_busy = false;
		
		if( m_events.ContainsKey( key ) )
		{
			IGameFirstTime kEvent = (IGameFirstTime)m_events[key];
			int index = kEvent.GetIndex();
			
			// A non-primary event sets no completion bit, but it still clears the busy flag and
			// chains.
			if( kEvent.IsPrimaryKey() == true )
			{
				if( index < 1000 )
				{
					if( !m_bits[index] )
					{
					    m_bits[index] = true;
						SetDirty();
					}
				}
				else if( index >= 2000 )
				{
					m_reminders[index - 2000] = true;
				}
				else
				{
					index -= 1000;
					m_tutorial[index] = true;
				}
			}
			
			string nextKey = kEvent.GetNext();
			if( nextKey != string.Empty )
			{
				// The result is whether the next event's prompt was dispatched.
				return CheckFirstTime( nextKey );
			}
		}
		return false;
	}
	
	public virtual void Clear( string key )
	{
		if( m_events.ContainsKey( key ) )
		{
			IGameFirstTime kEvent = (IGameFirstTime)m_events[key];
			int index = kEvent.GetIndex();
			if( index >= 2000 )
				m_reminders[index - 2000] = false;
			else if( index >= 1000 )
				m_tutorial[index - 1000] = false;
			else if( m_bits[index] == true )
			{
				m_bits[index] = false;
				SetDirty();
			}
		}
	}
	
	public virtual void ClearAll()
	{
		m_bits = new BitArray( MAX_EVENTS );
		SetDirty();
	}

	/// <summary>
	/// Switches the active section and forgets every tutorial step done so far.
	/// </summary>
	public virtual void ClearTutorial( int section )
	{
		m_iTutorialSection = section;
		m_tutorial = new BitArray( TUTORIAL_EVENTS );
	}
}
