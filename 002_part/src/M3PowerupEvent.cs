/*
 * Event payload naming a powerup and the grid column and row it concerns.
 */
using System;

[Serializable]
public class M3PowerupEvent : EventData
{
    public M3PowerupData m_kPowerup;
    public int m_col;
    public int m_row;

    public M3PowerupEvent(M3PowerupData kPowerup, int col, int row)
	{
		m_kPowerup = kPowerup;
		m_col	= col;
		m_row	= row;
	}
}
