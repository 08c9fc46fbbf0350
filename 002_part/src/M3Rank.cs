using System;
using System.Collections;
using CyvoRa;

// define a single ranking for parsing and storage
// the player's current rank is just derived from what their current level is and where
// it intersects within this dataset
[Serializable]
public class M3Rank
{
	public	string	sId;
	public	int		iLevel;					// from 1 to MAX_INT
	public	string	content;
	public  int		iXP;

	public	int		iWood;
	public	int		iStone;
	public  string	sGold;

	public  int		iMaxHealth;				// absolute number, from 50 to 1,000,000
	public	float	nDamageMultiplier;

	public  int		m_damage;				// base damage for all attacks
	public	int		m_stun;					// how many seconds enemy is stunned
	public	int		m_heal;					// how much the player heals
	public	int		m_knockback;			// if set, knockback is automatic for combat!!
	public	int		m_points;				// current and max points (damage only) to level up

	public M3Rank(string key)
	{
		sId					= key;
		iLevel				= 1;

		iXP					= (0);
		iWood				= (0);
		iStone				= (0);
		sGold				= "UPGRADE_1";

		iMaxHealth 			= (50);
		nDamageMultiplier	= (1.0f);

		m_damage			= (0);
		m_stun				= 0;
		m_heal				= 0;
		m_knockback			= 0;
		content				= "CANADA";
		// m_points copies iLevel here, so it starts at 1; a parsed level does not update it.
		m_points			= iLevel;
	}
	
	public virtual void Parse(Hashtable data)
	{
		string 	key		= null;
		string	sValue	= null;
      
		foreach (object oKey in data.Keys)
		{
            key = oKey.ToString();
 			sValue = data[key].ToString();
			
			switch (key)
			{
				// The table key "update" fills content.
				case "update":
				{
					content 			= sValue;
					break;
				}
				case "xp":
				{
					iXP					= OlMathUtils.TryParse(sValue, iXP);
					break;
				}
				case "gold":
				{
					sGold				= sValue;
					break;
				}
				case "wood":
				{
					iWood				= OlMathUtils.TryParse(sValue, iWood);
					break;
				}
				case "stone":
				{
					iStone				= OlMathUtils.TryParse(sValue, iStone);
					break;
				}

				case "level":
				{
					// Later keys override constructor defaults; row order in the table does not
					// matter because each key sets its own field.
					iLevel				= OlMathUtils.TryParse(sValue, iLevel);
					break;
				}
				
				case "maxHealth":
				{
					iMaxHealth 			= OlMathUtils.TryParse(sValue, iMaxHealth);
					break;
				}

				case "damageMultiplier":
				{
					nDamageMultiplier	= OlMathUtils.TryParse(sValue, nDamageMultiplier);
					break;
				}
				
				// flat stuff
				case "damage":
				{
					m_damage			= OlMathUtils.TryParse(sValue, m_damage);
					break;
				}
				case "stun":
				{
					// Stun is stored times 100 and knockback times 1000, matching the powerup
					// scales.
					m_stun				= OlMathUtils.TryParse(sValue, m_stun, 100f);
					break;
				}
				case "heal":
				{
					m_heal				= OlMathUtils.TryParse(sValue, m_heal);
					break;
				}
				case "knockback":
				{
					m_knockback			= OlMathUtils.TryParse(sValue, m_knockback, 1000f);
					break;
				}
				case "points":
				{
					m_points			= OlMathUtils.TryParse(sValue, m_points);
					break;
				}
				
				default:
					break;
			}
		}
	}
}
