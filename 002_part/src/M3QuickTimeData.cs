/*
 * Holds the settings for one quick-time event: health, count, damage, duration, reward, penalty,
 * decay values and animation names for both sides. The constructor sets defaults, and Parse then
 * overwrites them from a Hashtable of string keys. Unknown keys are ignored.
 */
using System;
using System.Collections;
using CyvoRa;

[Serializable]
public class M3QuickTimeData
{
	public	string	sId;

	public	int		m_health;
	/// <summary>
	/// The constructor never assigns m_count, so it stays at the int default of 0 unless a "count"
	/// key is present.
	/// </summary>
	public	int		m_count;
	public	string	m_reward;

	public	int		m_damage;
	
	public	int		m_penaltyHealth;
	public	int		m_penaltyDamage;
	public	string	m_penaltySpecial;
	
	public	int		m_duration;

	public	string	m_anim;
	public	string	m_matchAnim;
	public	string	m_failAnim;
	public	string	m_timeoutAnim;

	public	string	m_npcAnim;
	public	string	m_npcMatchAnim;
	public	string	m_npcFailAnim;
	public	string	m_npcTimeoutAnim;

	public	int		m_decayHealth;
	public	int		m_decayCount;
	public	int		m_decayDuration;
	
	//-------------------------------------------------
	public M3QuickTimeData(string sKey)
	{
		sId						= sKey;

		// Health, duration and damage start nonzero (10, 1000 and 10), so data without these keys
		// still has usable values.
		m_health				= 10;		 
		m_duration				= 1000;
		m_damage				= 10;
		m_reward				= string.Empty;

		m_penaltyHealth			= 0;
		m_penaltyDamage			= 0;
		m_penaltySpecial		= string.Empty;

		m_anim					= string.Empty;
		m_matchAnim				= string.Empty;
		m_failAnim				= string.Empty;
		m_timeoutAnim			= string.Empty;

		m_npcAnim				= string.Empty;
		m_npcMatchAnim			= string.Empty;
		m_npcFailAnim			= string.Empty;
		m_npcTimeoutAnim		= string.Empty;

		m_decayHealth			= 0;
		m_decayCount			= 0;
		m_decayDuration			= 0;
	}
	
	//-------------------------------------------------
	public virtual void Parse(Hashtable data)
	{
		string 	key		= null;
		string	sValue	= null;
      
		// Key matching is case-sensitive, and the spellings differ: the animation keys are all
		// lowercase ("npcmatchanim"), while the penalty and decay keys use camelCase
		// ("penaltyHealth").
		foreach (object oKey in data.Keys)
		{
            key = oKey.ToString();
 			sValue = data[key].ToString();
			
			switch (key)
			{
				case "health":
				{
					m_health			= OlMathUtils.TryParse(sValue, m_health);
					break;
				}

				case "count":
				{
					m_count				= OlMathUtils.TryParse(sValue, m_count);
					break;
				}

				case "damage":
				{
					m_damage			= OlMathUtils.TryParse(sValue, m_damage);
					break;
				}

				case "duration":
				{
					// Duration and decayDuration go through the three-argument TryParse with
					// 1000f, while count, health and damage use the two-argument form.
					m_duration			= OlMathUtils.TryParse(sValue, m_duration, 1000f);
					break;
				}

				case "reward":
				{
					m_reward			= sValue;
					break;
				}

				case "anim":
				{
					m_anim				= sValue;
					break;
				}

				case "matchanim":
				{
					m_matchAnim			= sValue;
					break;
				}

				case "failanim":
				{
					m_failAnim			= sValue;
					break;
				}

				case "timeoutanim":
				{
					m_timeoutAnim		= sValue;
					break;
				}

				case "npcanim":
				{
					m_npcAnim			= sValue;
					break;
				}

				case "npcmatchanim":
				{
					m_npcMatchAnim		= sValue;
					break;
				}

				case "npcfailanim":
				{
					m_npcFailAnim		= sValue;
					break;
				}

				case "npctimeoutanim":
				{
					m_npcTimeoutAnim	= sValue;
					break;
				}


				case "penaltyHealth":
				{
					m_penaltyHealth	= OlMathUtils.TryParse(sValue, m_penaltyHealth);
					break;
				}

				case "penaltyDamage":
				{
					m_penaltyDamage	= OlMathUtils.TryParse(sValue, m_penaltyDamage);
					break;
				}

				case "decayCount":
				{
					m_decayCount	= OlMathUtils.TryParse(sValue, m_decayCount);
					break;
				}

				case "decayHealth":
				{
					m_decayHealth	= OlMathUtils.TryParse(sValue, m_decayHealth);
					break;
				}

				// This parse mirrors the "duration" case, with the same 1000f argument.
				case "decayDuration":
				{
					m_decayDuration	= OlMathUtils.TryParse(sValue, m_decayDuration, 1000f);
					break;
				}

				case "penaltySpecial":
				{
					m_penaltySpecial	= sValue;
					break;
				}
				
				default:
					break;
			}
		}
	}
}
