/*
 * Event payload for a combat state change. Note that the constructor takes the state, the previous
 * state and then the moves.
 */
using System;

[Serializable]
public class M3CombatStateEvent : EventData
{
	public int m_iMoves;
	public M3CombatState m_state;
	public M3CombatState m_previous;
	
	public M3CombatStateEvent(M3CombatState state, M3CombatState previous, int iMoves)
	{
		m_iMoves = iMoves;
		m_state = state;
		m_previous = previous;
	}
}
