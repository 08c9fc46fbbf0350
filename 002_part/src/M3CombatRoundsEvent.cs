/*
 * Event payload carrying a round count and its limit.
 */
using System;

[Serializable]
public class M3CombatRoundsEvent : EventData
{
	public int m_iRounds;
	public int m_iLimit;
	
	public M3CombatRoundsEvent(int iRounds, int iLimit)
	{
		m_iRounds = iRounds;
		m_iLimit = iLimit;
	}
}
