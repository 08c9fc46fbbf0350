/*
 * Tracks one boost that lasts either until a wall-clock time or for a number of turns, and yields
 * m_value while it is active. m_rental holds a Unix timestamp and m_time the same moment as a
 * DateTime. Clock checks use UTC now shifted by M3Server.deltaSeconds. HasRental clears an expired
 * timestamp, and ConsumeRental spends turns only when no timed rental is running. Serialize and
 * the string constructor share the format "turns,rental,value".
 */
using System;
using UnityEngine;
using Boo.Lang;
using CyvoRa;

// NOTE: When making changes to this, keep in mind M3Rental serializes using ",",
// so you should not change M3Rental's component variable types or their order!
[Serializable]
public class M3Rental
{
	/// <summary>
	/// m_time is not serialized; Set rebuilds it from m_rental.
	/// </summary>
	public	DateTime	m_time;
	public	int			m_rental;
	public	int			m_turns;
	public	int			m_value;

	// Save stuff!
	public	int			m_lastTime;
	public	int			m_secondsUsed;

	//--------------------------------------------------
	public M3Rental(int turns, int timestamp, int value)
	{
		m_turns						= 0;
		m_rental					= 0;
		m_value						= 0;
		m_lastTime					= 0;
		m_secondsUsed				= 0;

		Set(turns, timestamp, value);
	}

	//--------------------------------------------------
	public M3Rental(string sValue)
	{
		// Anything other than exactly three comma-separated parts resets all three values to 0.
		string[] aValues = sValue.Split(","[0]);
		if (aValues.Length == 3)
		{
			m_turns					= OlMathUtils.TryParse(aValues[0], 0);
			m_rental				= OlMathUtils.TryParse(aValues[1], 0);
			m_value					= OlMathUtils.TryParse(aValues[2], 0);
		}
		else
		{
			m_turns					= 0;
			m_rental				= 0;
			m_value					= 0;
		}

		// These two fields are not part of the saved string, so they always restart at 0.
		m_lastTime				= 0;
		m_secondsUsed			= 0;

		Set(m_turns, m_rental, m_value);
	}
		
	//--------------------------------------------------
	public virtual void Set(int turns, int timestamp, int value)
	{
		m_rental					= timestamp;
		m_turns						= turns;

		if (timestamp > 0)
			m_time					= TimeUtils.UnixTimestampToDateTime(timestamp);
		else
			m_time					= DateTime.UtcNow.AddSeconds(M3Server.deltaSeconds);

		m_value						= value;
	}

	//--------------------------------------------------
	public virtual void Add(int turns, int minutes, int value)
	{
		// When a rental is still active and the values differ, the smaller value is kept;
		// otherwise the new value replaces the old one.
		if (HasRental())
		{
			if (m_value != value)
			{
				DebugInternal.LogError("M3Rental.Add value is different. Picking smaller");
				m_value					= Mathf.Min(value, m_value);
			}
		}
		else
		m_value						= value;

		m_turns						+= turns;

		// Minutes extend the current end time, so a rental with 10 minutes left plus 30 ends 40
		// minutes from now. After expiry, HasRental has zeroed m_rental, so the count starts again
		// from now.
		if (minutes > 0)
		{
			if (m_rental == 0)
				m_time					= DateTime.UtcNow.AddSeconds(M3Server.deltaSeconds);

			m_time					= m_time.AddMinutes(minutes);
			m_rental				= TimeUtils.UTCDateTimeToUnixTimestamp(m_time);
		}
	}
	
	//--------------------------------------------------
	public virtual int GetValue()
	{
		return HasRental() ? m_value : 0;
	}
	
	//--------------------------------------------------
	public virtual bool HasRental()
	{
		// A running timed rental returns true without checking turns. An expired one zeroes
		// m_rental as a side effect, and the turns decide.
		if (m_rental > 0)
		{
			if (m_time > DateTime.UtcNow.AddSeconds(M3Server.deltaSeconds))
			{
				return true;
			}
			
			m_rental				= 0;
		}

		return m_turns > 0;
	}

	//--------------------------------------------------
	public virtual int ConsumeRental()
	{
		if (HasRental())
		{
			// m_rental is zero here only when there is no running timed rental, so turns are spent
			// only in that case.
			if (m_rental == 0)
				m_turns					--;
			
			return m_value;
		}
		
		return 0;
	}
	
	//--------------------------------------------------
	public virtual string LocalizedText(string key)
	{
		if (m_rental > 0)
		{
			DateTime time				= DateTime.UtcNow.AddSeconds(M3Server.deltaSeconds);
			
			if (m_time > time)
			{
				TimeSpan		delta	= (m_time - time);
				// The whole number of seconds remaining is what gets passed to DurationToString.
				int				minutes = (int)delta.TotalSeconds;
				
				Hash			args	= new Hash();
				args.Add("time", TimeUtils.DurationToString(minutes));
				args.Add("value", m_value);
				
				return Mgr<LocalizationMgr>.inst.StringLookup(key + "_time", args);
			}
		}

		if (m_turns > 0)
		{
			Hash args = new Hash();
			args.Add("turns", m_turns);
			args.Add("value", m_value);
			
			return Mgr<LocalizationMgr>.inst.StringLookup(key + "_turns", args);
		}

		return Mgr<LocalizationMgr>.inst.StringLookup(key + "_desc");
	}
	
	//-------------------------------------------------
	public virtual string Serialize()
	{
		// The field order matches the string constructor, so the output reads back into the same
		// turns, timestamp and value.
		return m_turns.ToString() + "," + m_rental + "," + m_value;
	}
}
