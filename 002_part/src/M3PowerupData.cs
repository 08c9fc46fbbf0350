/*
 * Holds one powerup's tuning values. The constructor fills in defaults, and Parse then overwrites
 * fields from a Hashtable of string keys and values. Parse maps each known key to a field, reads
 * numbers through OlMathUtils.TryParse and ignores any key it does not know. Several keys also
 * switch bAttack on. ParseRange turns a "min-max" string into integer bounds scaled by 1000.
 * Fields that Parse never touches keep their defaults, so Parse has to run after construction.
 */
using System;
using System.Collections;
using UnityEngine;
using CyvoRa;

[Serializable]
public class M3PowerupData
{
	public	string	sId;
	public	string	sName;			// text based ID

	public	string	sIcon;
	public	string	sIconBig;
	public	string	sIconSmall;
	
	public	int		cost_magic;
	public	int		upgrade;		// hero ID
	public  int		level;
	
	// flags
	public	bool	bAttack;
	public	bool	bCombine;
	public	bool	bCritical;
	public  bool	bSkip;
	public  bool	bVsBoss;
	
	// aggregates
	public	int		damage;
	public	float	heroDamageMultiplier;
	public	int		damageAll;
	public	int		damageDuration;
	public	int		defense;
	public	int		health;
	public	float	heroHealthMultiplier;
	public	int		knockbackAmt;
	public	int		stun;
	public	int		extraTurn;
	public	int		targets;//all or one
	public	bool	onlyStrongest;
	/// <summary>
	/// ParseRange stores both bounds as the parsed number times 1000, so "2-5" becomes 2000 and
	/// 5000.
	/// </summary>
	public	int		minRange;
	public	int		maxRange;
	public	bool	reverseRange;

	public	string	special;
	public	string	specialArgs;
	public	float	duration;
	public	int		cooldown;

	public	int		comboPriority;
	public bool		immediateAttack;
	public bool		firstAttack;
	public bool		lastAttack;
	public bool		hidden;
	public	int		revive;
	public	HeroIndex	hero;

	public int		cake;
	public int		wood;
	public int		stone;
	
	/// <summary>
	/// This field has no initializer, so it is 0, and the constructor copies that 0 into targets.
	/// </summary>
	[NonSerialized]
	public	static
		    int		TARGET_ALL;
	/// <summary>
	/// At -1 this value stays distinct from TARGET_ALL's 0 when it is compared with targets.
	/// </summary>
	[NonSerialized]
	public	static
		    int		TARGET_COLUMN = -1;
	
	//-------------------------------------------------
	public M3PowerupData(string key)
	{
		sId				= key;
		
		bAttack			= false;
		cost_magic		= 0;
		cooldown		= 0;
		damage			= 0;
		heroDamageMultiplier	= 0;
		heroHealthMultiplier	= 0;
		damageAll		= 0;
		defense			= 0;
		health			= 0;
		special			= string.Empty;
		duration		= 0;
		// damageDuration starts at 500 rather than 0, so a powerup with no dmgDuration key still
		// carries this value.
		damageDuration	= 500;
		knockbackAmt	= 0;
		stun			= 0;
		minRange		= 0;
		maxRange		= 0;
		targets			= TARGET_ALL;
		onlyStrongest	= false;
		comboPriority	= 0;
		immediateAttack	= false;
		firstAttack		= false;
		lastAttack		= false;
		hidden			= false;

		cake			= 0;
		wood			= 0;
		stone			= 0;
		
		bCombine		= false;
		bVsBoss			= false;

		revive			= 0;

		hero			= HeroIndex.HERO_NONE;
		
		sIcon			= string.Empty;
		sIconBig		= string.Empty;
		sIconSmall		= string.Empty;
	}

	//-------------------------------------------------
	public virtual void Parse(Hashtable data)
	{
		string 	key		= null;
		string	sValue	= null;
      
		// Each key writes only its own fields, and bAttack is only ever set to true, so the
		// unspecified Hashtable enumeration order does not change the result.
		foreach (object oKey in data.Keys)
		{
            key = oKey.ToString();
 			// For numeric cases, the field's current value is passed as TryParse's second
 			// argument.
 			sValue = data[key].ToString();

			switch (key)
			{
				case "critical":
				{
					bCritical			= OlMathUtils.TryParse(sValue, bCritical);
					break;
				}

				case "vsboss":
				{
					bVsBoss				= OlMathUtils.TryParse(sValue, bVsBoss);
					break;
				}

				case "nothing":
				{
					bSkip				= OlMathUtils.TryParse(sValue, bSkip);
					break;
				}

				case "icon":
				{
					sIcon				= sValue;
					break;
				}

				case "iconBig":
				{
					sIconBig				= sValue;
					break;
				}

				case "iconSmall":
				{
					sIconSmall				= sValue;
					break;
				}

				case "cooldown":
				{
					cooldown			= OlMathUtils.TryParse(sValue, cooldown);
					break;
				}

				// The presence of this key alone sets bAttack, whatever the value parses to, so
				// "damage" of 0 still marks the powerup as an attack.
				case "damage":
				{
					damage				= OlMathUtils.TryParse(sValue, damage);
					bAttack				= true;
					break;
				}
				case "damagePercent":
				{
					heroDamageMultiplier = OlMathUtils.TryParse(sValue, heroDamageMultiplier);
					bAttack = 			true;
					break;
				}

				case "damageAll":
				{
					damageAll			= OlMathUtils.TryParse(sValue, damageAll);
					bAttack				= true;
					break;
				}

				case "dmgDuration":
				{
					// This call uses the three-argument TryParse with 1000f, as do duration,
					// defense and knockback; stun and extraTurn pass 100f instead.
					damageDuration		= OlMathUtils.TryParse(sValue, damageDuration, 1000f);
					bAttack				= true;
					break;
				}

				case "targets":
				{
					targets				= OlMathUtils.TryParse(sValue, targets);
					break;
				}

				case "reverseRange":
				{
					reverseRange		= OlMathUtils.TryParse(sValue, reverseRange);
					break;
				}

				case "range":
				{
					ParseRange(sValue);
					break;
				}

				case "strongest":
				{
					onlyStrongest		= OlMathUtils.TryParse(sValue, onlyStrongest);
					break;
				}

				case "special":
				{
					special				= sValue;
					break;
				}

				case "args":
				{
					specialArgs			= sValue;
					break;
				}

				case "duration":
				{
					duration			= OlMathUtils.TryParse(sValue, duration, 1000f);
					break;
				}

				case "defense":
				{
					defense				= OlMathUtils.TryParse(sValue, defense, 1000f);
					break;
				}

				// The healing keys also set bAttack, so the flag is not limited to damage.
				case "health":
				{
					health				= OlMathUtils.TryParse(sValue, health);
					bAttack				= true;
					break;
				}
				case "healthPercent":
				{
					heroHealthMultiplier = OlMathUtils.TryParse(sValue, heroHealthMultiplier);
					bAttack = 			true;
					break;
				}

				case "magic":
				{
					cost_magic			= OlMathUtils.TryParse(sValue, cost_magic);
					break;
				}

				case "upgrade":
				{
					upgrade				= OlMathUtils.TryParse(sValue, upgrade);
					break;
				}

				case "level":
				{
					level				= OlMathUtils.TryParse(sValue, level);
					break;
				}

				case "combine":
				{
					bCombine 			= OlMathUtils.TryParse(sValue, bCombine);
					break;
				}

				case "name":
				{
					sName				= sValue;
					break;
				}
				case "knockback":
				{
					knockbackAmt		= OlMathUtils.TryParse(sValue, knockbackAmt, 1000f);
					bAttack				= true;
					break;
				}
				case "stun":
				{
					stun				= OlMathUtils.TryParse(sValue, stun, 100f);
					bAttack				= true;
					break;
				}
				case "extraTurn":
				{
					extraTurn			= OlMathUtils.TryParse(sValue, extraTurn, 100f);
					break;
				}
				case "destruct":	// "destruct" no longer used
				{
					break;
				}
				case "priority":
				{
					comboPriority		= OlMathUtils.TryParse(sValue, comboPriority);
					break;
				}
				case "immediate":
				{
					immediateAttack		= OlMathUtils.TryParse(sValue, immediateAttack);
					break;
				}
				case "first":
				{
					firstAttack			= OlMathUtils.TryParse(sValue, firstAttack);
					break;
				}
				case "last":
				{
					lastAttack			= OlMathUtils.TryParse(sValue, lastAttack);
					break;
				}
				case "hidden":
				{
					hidden				= OlMathUtils.TryParse(sValue, hidden);
					break;
				}
				case "revive":
				{
					revive				= OlMathUtils.TryParse(sValue, revive);
					break;
				}
				case "hero":
				{
					// Hero text is converted by M3Hero.ParseHero instead of TryParse.
					hero				= M3Hero.ParseHero(sValue);
					break;
				}
				case "cake":
				{
					cake				= OlMathUtils.TryParse(sValue, cake);
					break;
				}
				case "wood":
				{
					wood				= OlMathUtils.TryParse(sValue, wood);
					break;
				}
				case "stone":
				{
					stone				= OlMathUtils.TryParse(sValue, stone);
					break;
				}
				
				default:
					break;
			}
		}
	}
	
	//-------------------------------------------------
	protected virtual void ParseRange(string range)
	{
		// The string is split on '-', so "1.5-3" gives the parts "1.5" and "3", and any third part
		// is ignored.
		string[] aRange = range.Split("-"[0]);
		
		// A single number sets only the maximum: "4" gives minRange 0 and maxRange 4000, and 6 is
		// passed as the fallback for the maximum.
		if (aRange.Length == 1)
		{
			minRange = 0;
			maxRange = (int)(OlMathUtils.TryParse(aRange[0], 6f) * 1000);
		}
		else
		{
			// Two parts set both bounds, scaled by 1000 and truncated, so "1.5-3" yields 1500 and
			// 3000; the fallbacks passed are 0 and 6.
			minRange = (int)(OlMathUtils.TryParse(aRange[0], 0f) * 1000);
			maxRange = (int)(OlMathUtils.TryParse(aRange[1], 6f) * 1000);
		}
	}
}
