/*
 * Holds one leaderboard's key along with a locally cached score and rank, both starting at
 * RankMgr's initial values. GetId and GetKey both return the key given to the constructor.
 */
using System;

/**
 * This is example of an implementation of IGameRank, which is used by the GameLeaderboardHandler
 */
[Serializable]
public class GameLeaderboardData : IGameRank
{
	protected string m_sKey;
	protected int m_iIndex;
	protected int m_iCachedScore;
	protected int m_iCachedRank;

	public GameLeaderboardData( string key )
	{
		m_sKey = key;
		m_iCachedRank = RankMgr.INITIAL_RANK;
		m_iCachedScore = RankMgr.INITIAL_SCORE;
	}
	
	public virtual string GetId()
	{
		return m_sKey;
	}
	
	public virtual string GetKey()
	{
		return m_sKey;
	}
	
	public virtual int GetIndex()
	{
		return m_iIndex;
	}
	
	public virtual int GetCachedScore()
	{
		return m_iCachedScore;
	}
	
	public virtual int GetCachedRank()
	{
		return m_iCachedRank;
	}
	
	public virtual void SetCachedScore( int nScore )
	{
		m_iCachedScore = nScore;
	}
	
	public virtual void SetCachedRank( int nRank )
	{
		m_iCachedRank = nRank;
	}
	
	/// <summary>
	/// Ignores its argument, so the cached values change only through the setters.
	/// </summary>
	public virtual void Parse( object data )
	{
	}
}
