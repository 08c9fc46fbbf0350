/*
 * Builds the game model. The constructor starts RankMgr and creates the leaderboard, first-time
 * and stats handlers. LoadConfig reads a text asset, runs a fixed chain of virtual hooks, then
 * marks the model ready and dispatches eventGameReady, or dispatches eventGameError on failure.
 * Stat updates fan out to the overall, level and daily handlers under prefixed keys. Static
 * helpers convert comma-separated strings to and from int, float and string arrays, and build
 * random session codes.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

using UnityEngine;
using CyvoRa;

[Serializable]
public class GameModel : Mgr<GameModel>
{
	public GameLeaderboardHandler m_kLeaderboards;
	public GameFirstTimeHandler m_kFirstTime;
	public GameStatsHandler m_kStats;
	public GameStatsHandler m_kLevelStats;
	public GameStatsHandler m_kWeeklyStats;
	public GameStatsHandler m_kDailyStats;
	
	public bool m_bReady;
	
	public DordaZo.EventAgent eventGameReady;
	public DordaZo.EventAgent eventGameError;
	public DordaZo.EventAgent eventGameFirstTime;
	
	public GameModel()
	{
		eventGameReady = new DordaZo.EventAgent( this );
		eventGameError = new DordaZo.EventAgent( this );
		eventGameFirstTime = new DordaZo.EventAgent( this );
		
		m_bReady = false;
		
		// RankMgr must be initialised before GameLeaderboardHandler, whose constructor takes
		// RankMgr.inst(). Weekly stats stay null here.
		RankMgr.init();
		m_kLeaderboards = new GameLeaderboardHandler();
		m_kFirstTime = new GameFirstTimeHandler();
		m_kStats = new GameStatsHandler();
		m_kLevelStats = new GameStatsHandler();
		m_kDailyStats = new GameStatsHandler();
	}
	[NonSerialized]
	protected static string SESSION_CHARS = "0123456789ABCDEFGHJKMNPQRTWXYZ";
	public virtual void Connect()
	{
	}
	
	public virtual void OnConnectCompleted( EventData kEvent )
	{
	}
	
	public virtual bool IsReady()
	{
		return m_bReady;
	}
	
	public virtual void LoadConfig( string strFilename )
	{
		// The asset name is fixed. The base GetJSON returns an empty table rather than null, so
		// here only a missing asset takes the error branch.
		TextAsset configFile = Resources.Load( "combat", typeof(TextAsset) ) as TextAsset;
		
		Hashtable config = ( configFile != null ) ? GetJSON( configFile.ToString() ) : null;
		
		if( config == null )
		{
			DebugInternal.LogError( "GameModel.LoadConfig failed" );
			eventGameError.Dispatch();
			return;
		}
		
		// The hooks run in this order and before m_bReady is set, so listeners on eventGameReady
		// see a fully processed config.
		PreProcessConfig( config );
		
		ProcessConfig( config );
		
		PostProcessConfig( config );
		
		m_bReady = true;
		
		eventGameReady.Dispatch();
	}
	
	public virtual void ProcessConfig( Hashtable data )
	{
		// Each section is cast with as, so a missing or non-table section reaches its hook as
		// null, and the hooks must handle null. ProcessGameSpecific receives the whole table.
		ProcessData( data["data"] as Hashtable );
		ProcessContent( data["content"] as Hashtable );
		ProcessTrophies( data["trophies"] as Hashtable );
		ProcessLeaderboards( data["leaderboards"] as Hashtable );
		ProcessFirstTime( data["tutorials"] as Hashtable );
		ProcessDaily( data["daily"] as Hashtable );
		ProcessGameSpecific( data as Hashtable );
	}
	
	protected virtual Hashtable GetJSON( string text )
	{
		// Subclasses override this to parse the text. The base ignores the text and yields an
		// empty table.
		return new Hashtable();
	}
	
	protected virtual void PreProcessConfig( Hashtable data )
	{
	}
	
	protected virtual void PostProcessConfig( Hashtable data )
	{
	}
	
	protected virtual void ProcessData( Hashtable data )
	{
	}
	
	protected virtual void ProcessGameSpecific( Hashtable data )
	{
	}
	
	protected virtual void ProcessContent( Hashtable data )
	{
	}
	
	protected virtual void ProcessTrophies( Hashtable data )
	{
	}
	
	protected virtual void ProcessFirstTime( Hashtable data )
	{
	}
	
	protected virtual void ProcessDaily( Hashtable data )
	{
	}
	
	protected virtual void ProcessLeaderboards( Hashtable data )
	{
	}
	
	public virtual void SubmitScore( string kLeaderboardKey, int nScore )
	{
		m_kLeaderboards.SubmitScore( kLeaderboardKey, nScore );
	}
	
	public virtual void IncrementStat( string stat )
	{
		IncrementStat( stat, string.Empty, 1 );
	}
	
	public virtual void IncrementStat( string stat, string modifier )
	{
		IncrementStat( stat, modifier, 1 );
	}
	
	/// <summary>
	/// Every stat is written three times, to the overall stats, with a "level_" prefix to the level
	/// stats and with a "daily_" prefix to the daily stats; a modifier adds a further
	/// "stat_modifier" entry. For example "kill" with modifier "boss" updates kill, level_kill,
	/// daily_kill, kill_boss, level_kill_boss and daily_kill_boss.
	/// </summary>
	public virtual void IncrementStat( string stat, string modifier, int delta )
	{
		m_kStats.IncrementStat( stat, delta );
		m_kLevelStats.IncrementStat( "level_" + stat, delta );
		m_kDailyStats.IncrementStat( "daily_" + stat, delta );
		
		if( modifier != string.Empty )
		{
			m_kStats.IncrementStat( stat + "_" + modifier, delta );
			m_kLevelStats.IncrementStat( "level_" + stat + "_" + modifier, delta );
			m_kDailyStats.IncrementStat( "daily_" + stat + "_" + modifier, delta );
		}
	}
	
	/// <summary>
	/// Unlike IncrementStat, this writes only the overall and level stats and leaves the daily
	/// stats alone.
	/// </summary>
	public virtual void SetStat( string stat, string modifier, int value, StatsCondition condition )
	{
		m_kStats.SetStat( stat, value, condition );
		m_kLevelStats.SetStat( "level_" + stat, value, condition );
		if( modifier != string.Empty )
		{
			m_kStats.SetStat( stat + "_" + modifier, value, condition );
			m_kLevelStats.SetStat( "level_" + stat + "_" + modifier, value, condition );
		}
	}
	
	public virtual int GetLevelStat( string stat, int defaultValue ) 
	{
		// Callers pass the bare name, and the level_ prefix is added here to match what
		// IncrementStat and SetStat store.
		return m_kLevelStats.GetStat( "level_" + stat, defaultValue );
	}
	
	public virtual GameFirstTimeHandler GetFirstTimeHandler() 
	{
		return m_kFirstTime;
	}
	
	public static int[] ParseIntArray( string data, int size, int defaultValue )
	{
		string[] temp = data.Split(','); //split by comma
		int i;
		int cur = temp.Length;
		// A negative size means one slot per comma-separated field. For "5,6,7", size 2 reads only
		// the first two fields, and size 5 fills the last two slots with defaultValue. An empty
		// string splits into one empty field.
		if( size < 0 ) size = cur;
		int[] array = new int[size];
		for( i = 0; i < size; i++)
		{
			if( i < cur ) array[i] = OlMathUtils.TryParse(temp[i], defaultValue);
			else array[i] = defaultValue;
		}
		return array;
	}
	
	public static string SerializeIntArray( int[] data )
	{
		int i;
		int c = data.Length;
		// Joins with commas and no spaces, the form ParseIntArray reads back. The capacity is only
		// a starting size.
		System.Text.StringBuilder ch = new System.Text.StringBuilder( c * 5 );
		for( i = 0; i < c; i++ )
		{
			if( i != 0 ) ch.Append(",");
			ch.Append( data[i] );
		}
		return ch.ToString();
	}

	public static string SerializeStringArray( string[] data )
	{
		int i;
		int c = data.Length;
		System.Text.StringBuilder ch = new System.Text.StringBuilder( c * 10 );
		for ( i = 0; i < c; i++ )
		{
			if ( i != 0 ) ch.Append( "," );
			ch.Append( data[i] );
		}
		return ch.ToString();
	}

	public static float[] ParseFloatArray( string data, float defaultValue )
	{
		// Always makes one element per field, with no size limit or padding.
		string[] temp = data.Split(','); //split by comma
		int i;
		int count = temp.Length;
		float[] array = new float[count];
		for( i = 0; i < count; i++)
		{
			array[i] = OlMathUtils.TryParse(temp[i], defaultValue);
		}
		return array;
	}
	
	public static string[] ParseStringArray( string data, int size, string defaultValue )
	{
		string[] temp = data.Split(','); //split by comma
		int i;
		int count = temp.Length;
		if( size < 0 ) size = count;
		string[] array = new string[size];
		for( i = 0; i < size; i++)
		{
			// Fields are trimmed, but padding slots take defaultValue exactly as given.
			if( i < count ) array[i] = temp[i].Trim();
			else array[i] = defaultValue;
		}
		return array;
	}

	public static string GenerateSession( int size )
	{
		string session = string.Empty;
		int index;
		int length = SESSION_CHARS.Length;
		// Each character draws four fresh random bytes and reduces the 32-bit value modulo the
		// 30-character alphabet. Size 8 gives 8 characters, and a size of 0 or less gives an empty
		// string.
		RandomNumberGenerator rng = RandomNumberGenerator.Create();
		byte[] buffer = new byte[4];
		for( index = 0; index < size; index++ )
		{
			rng.GetBytes( buffer );
			int i = (int)( BitConverter.ToUInt32( buffer, 0 ) % (uint)length );
			session += SESSION_CHARS[i];
		}
		return session;
	}
}
