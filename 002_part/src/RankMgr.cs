/// <summary>
/// Leaderboard manager held in a static instance. The constructor stores itself in s_kMgr, init
/// creates an instance only when none exists, and inst returns it or null. Event names are kept as
/// static strings. Each leaderboard method reads a board ID, either from the IRank or from the
/// event's data table under the key boardId, and does nothing else with it.
/// </summary>
[System.Serializable]
public class RankMgr
{
	[System.NonSerialized]
	public static int					INITIAL_SCORE			= 0;

	[System.NonSerialized]
	protected static RankMgr			s_kMgr					= null;
	/// <summary>
	/// Every construction overwrites s_kMgr, so a direct new RankMgr replaces the instance init
	/// made.
	/// </summary>
	public RankMgr() { s_kMgr = this; }
	[System.NonSerialized]
	public static string				EVENT_REQUEST_LEADERBOARD_COMPLETED = "RankMgr_request_leaderboard_completed";
	[System.NonSerialized]
	public static string				EVENT_SCORE_COMPLETED	= "RankMgr_score_completed";
	[System.NonSerialized]
	protected static string				EVENT_REGISTER_LEADERBOARD = "RankMgr_register_leaderboard";
	[System.NonSerialized]
	protected static string				EVENT_REQUEST_LEADERBOARD = "RankMgr_request_leaderboard";
	[System.NonSerialized]
	protected static string				EVENT_SCORE				= "RankMgr_score";
	[System.NonSerialized]
	public static int					INITIAL_RANK			= -1;

	// ----------------------------------------------------------------------
	static public void init() { if( null == s_kMgr ) new RankMgr(); }
	/// <summary>
	/// Returns null until init or a constructor has run.
	/// </summary>
	static public RankMgr inst() { return s_kMgr != null ? s_kMgr : null; }

	//
	//------------------------------------------------------------------------------
	public virtual void		RegisterLeaderboard( IRank kLeaderboard, int nCachedRank, int nCachedScore )
	{
		string			strLeaderboardID		= kLeaderboard.GetId();
	}

	//
	//------------------------------------------------------------------------------
	public virtual void		RequestLeaderboard( IRank kLeaderboard, int nCount, bool bFriendsOnly )
	{
		string			strLeaderboardID		= kLeaderboard.GetId();
	}

	//
	//------------------------------------------------------------------------------
	protected virtual void	OnRequestLeaderboardCompleted( EventData kEvent )
	{
		// The value is read as object, with no cast, from the event's data table.
		object			strLeaderboardID		= kEvent.data["boardId"];
	}

	//
	//------------------------------------------------------------------------------
	public virtual void		Score( IRank kLeaderboard, int nScore )
	{
		string			strLeaderboardID		= kLeaderboard.GetId();
	}

	//
	//------------------------------------------------------------------------------
	protected virtual void	OnScoreCompleted( EventData kEvent )
	{
		object			strLeaderboardID		= kEvent.data["boardId"];
	}
}
