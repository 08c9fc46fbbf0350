/*
 * Keeps registered leaderboards by key and forwards score submissions for them to the RankMgr
 * instance taken at construction.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class GameLeaderboardHandler
{
	protected RankMgr m_kRankMgr;
	
	protected Dictionary<string, IGameRank> m_leaderboards;
	
	public GameLeaderboardHandler()
	{
		m_kRankMgr = RankMgr.inst();
		m_leaderboards = new Dictionary<string, IGameRank>();
	}
	public virtual void Destroy()
	{
		m_kRankMgr = null;
		m_leaderboards = null;
	}
	
	public virtual void Add( IGameRank kLeaderboard )
	{
		// Registration with RankMgr uses the entry's cached rank and score. A second Add with the
		// same key replaces the stored entry.
		m_kRankMgr.RegisterLeaderboard( kLeaderboard, kLeaderboard.GetCachedRank(), kLeaderboard.GetCachedScore() );
		m_leaderboards[kLeaderboard.GetKey()] = kLeaderboard;
	}
	
	public virtual void SubmitScore( string sKey, int nScore )
	{
		IGameRank kLeaderboard;
		m_leaderboards.TryGetValue( sKey, out kLeaderboard );
		
		// Scores for keys that were never added are dropped without notice.
		if( kLeaderboard != null )
			m_kRankMgr.Score( kLeaderboard, nScore );
	}
}
