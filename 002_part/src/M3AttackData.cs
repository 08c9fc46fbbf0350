/*
 * Holds one attack's settings and its runtime rolls. The constructor sets defaults, and Parse then
 * overwrites them from a Hashtable whose values are read as strings. Range values in the data are
 * scaled by 1000 into internal units. GetDamage and GetFrequency return per-call values: damage is
 * drawn between min and max, and frequency carries the jitter set by RandomizeFrequency. The event
 * and response classes below are small payloads that carry an attack, a range pair or a mob's
 * defense reaction.
 */
using System.Collections;
using CyvoRa;

[System.Serializable]
public partial class M3AttackData 
{
	public string sId;
	public int dmgMinAmount;
	public int dmgMaxAmount;
	public int dmgMinRange;
	public int dmgMaxRange;
	public int dmgFrequency;
	public int dmgFrequencyRandomizer;
	public int dmgSecondary;
	public int dmgDuration;
	[System.NonSerialized]
	public static int AMMO_INFINITE = 99999;
	public int ammo;
	public string postAttack;
    public float speed;
	public int blockingRange;
	public int stun;
	[System.NonSerialized]
	public static float SPEED_NOTSET;
	public AttackTargetType targets;
	public bool melee;
	public int heal;
	public int vampire;
	public string special;
	public string[] specialArgs;
	public int bonusChance;
	public M3PowerupData kBonus;
        
    [System.NonSerialized]
    public static int MIN_RANGE;
		
	public M3AttackData(string key)
	{		
		sId = key;
		dmgMinAmount = 0;
		dmgMaxAmount = 0;
		dmgMinRange = 0;
		dmgMaxRange = 0;
		dmgFrequency = 0;
		dmgFrequencyRandomizer = 0;
		// The default duration is 100 internal units.
		dmgDuration = 1 * 100;
		ammo = AMMO_INFINITE;
		postAttack = string.Empty;
		special = string.Empty;		
		specialArgs = null;
		bonusChance = 0;
		kBonus = null;
		speed = SPEED_NOTSET;
		// The default of 1500 equals 1.5 in data units, since the blockingRange key passes a
		// factor of 1000.
		blockingRange = 1500;
		heal = 0;
		stun = 0;
		targets = AttackTargetType.ALL;
		melee = false;
	}

	public virtual void Parse(Hashtable data)
	{
		string key = null;
		string sValue = null;		
		foreach(object oKey in data.Keys)
		{
			key = oKey.ToString();
			sValue = data[key].ToString();
			
			switch(key)
			{    		
				case "post": postAttack = sValue; break;
				case "special": 
				{					
					special = sValue; 					

				    // specialArgs can also be passed followed by , like "bornagain,time:100"
				    int iPos = sValue.IndexOf(',');
				    // Requiring iPos > 0 means a value starting with a comma is kept whole as
				    // special, and specialArgs stays as it was.
				    if (iPos > 0)
				    {
					    special = sValue.Substring(0,iPos);
					    specialArgs = sValue.Substring(iPos+1).Split(',');
				    }
				}
				break;				
				case "bonus":
				{			
					string[] args = sValue.Split( ',' );
					// The format is "chance,powerupId". A value without a comma leaves the bonus
					// unset.
					if (args.Length > 1)
					{
						bonusChance = (int)OlMathUtils.TryParse(args[0],bonusChance);
						kBonus = M3Model.instance.GetPowerup(args[1]);
					}
				}
				break;					
				case "melee" 			: melee = (bool)OlMathUtils.TryParse(sValue, melee); break;
				case "ammo" 			: ammo = (int)OlMathUtils.TryParse(sValue, ammo); break;				
                case "speed"            : speed = (float)OlMathUtils.TryParse(sValue, speed); break;                                
                case "stun"				: stun = (int) OlMathUtils.TryParse(sValue, stun, 100f); break;
                case "blockingRange"    : blockingRange = (int)OlMathUtils.TryParse(sValue, blockingRange, 1000f); break;
                case "targets": targets = ParseTargetType(sValue); break;
				case "damage" : ParseDamage(sValue); break;
				case "secondary" : dmgSecondary = (int)OlMathUtils.TryParse(sValue, dmgSecondary); break;				
				case "heal": heal = (int)OlMathUtils.TryParse(sValue, heal); break;
				case "vampire": vampire = (int)OlMathUtils.TryParse(sValue, vampire); break;				
				case "dmgRange" : ParseRange(sValue); break;
				case "dmgFreq" :                                     
						dmgFrequency = (int)OlMathUtils.TryParse(sValue, dmgFrequency, 1000f); 
						// Rerolling right after parsing keeps the jitter in proportion to the new
						// frequency.
						RandomizeFrequency();
						break;                    
				case "dmgDuration" : dmgDuration = (int)OlMathUtils.TryParse(sValue, dmgDuration, 1000f); break;				

                // An unknown key is logged and skipped, and the remaining keys are still parsed.
                default: DebugInternal.LogError("M3AttackData: Unknown JSON property: " + key); break;
			}
		}
	}

	protected virtual AttackTargetType ParseTargetType( string type )
	{
		AttackTargetType targetType = AttackTargetType.ALL;	
		
		switch(type)
		{
			case "all":	targetType = AttackTargetType.ALL; break;
			case "row":	targetType = AttackTargetType.ROWONE; break;
			case "front":	targetType = AttackTargetType.FRONT; break;
			case "priest": targetType = AttackTargetType.PRIEST; break;
			case "front+priest": targetType = AttackTargetType.FRONT_PRIEST; break;
			case "self": targetType = AttackTargetType.SELF; break;	
			case "NPC": targetType = AttackTargetType.NPC; break;
			case "attacker": targetType = AttackTargetType.ATTACKER; break;			
			// After logging, an unknown type falls back to ALL.
			default: DebugInternal.LogError("Unknown target type: " + type); break;
		}
		
		return targetType;
	}

	protected virtual void ParseDamage(string damage)
	{		
		string[] values = damage.Split('-');
		// "5" sets min and max to 5, and "3-7" gives 3 and 7. Parts after the second dash are
		// ignored. A max that fails to parse takes the min.
		if (values.Length == 1)
		{
			dmgMinAmount = (int)OlMathUtils.TryParse(values[0],1.0f);			
			dmgMaxAmount = dmgMinAmount;		
		}
		else
		{	
			dmgMinAmount = (int)OlMathUtils.TryParse(values[0],1.0f);			
			dmgMaxAmount = (int)OlMathUtils.TryParse(values[1],dmgMinAmount);
		}		
	}

	/// <summary>
	/// Same form as M3PowerupData.ParseRange: "4" gives 0 to 4000, "1-4" gives 1000 to 4000.
	/// </summary>
	protected virtual void ParseRange(string range)
	{
		string[] aRange = range.Split('-');
		dmgMinRange = (aRange.Length == 1) ? 0 : (int)(OlMathUtils.TryParse(aRange[0], 0f) * 1000);
		// When no number parses, the max defaults to 6, which is 6000.
		dmgMaxRange = (int)(OlMathUtils.TryParse(aRange[aRange.Length == 1 ? 0 : 1], 6f) * 1000);
	}

	public virtual int GetDamage()
	{
		// A fresh roll on each call lets successive hits differ.
		return Mgr<RndMgr>.inst.RandomRangeInt(dmgMinAmount,dmgMaxAmount);	
	}	

	public virtual int GetSecondaryDamage()
	{
		return dmgSecondary;
	}

	public virtual int GetStunChance()
	{
		return stun;
	}


	public virtual bool IsBlocking(int range)
	{		
		// Zero turns blocking off. With the default of 1500, range 1000 blocks and range 1500 does
		// not.
		return ((blockingRange != 0) && (range < blockingRange));				
	}

	public virtual void RandomizeFrequency()
	{
		// The jitter is about plus or minus 5 percent, using integer division. Frequency 2000
		// gives Range(-100,100), and Unity excludes the int max, so the result is -100 to 99.
		// Frequencies below 20 always get 0.
		dmgFrequencyRandomizer = UnityEngine.Random.Range(-dmgFrequency/20,dmgFrequency/20);		
	}

	public virtual int GetFrequency()
	{		
        return dmgFrequency + dmgFrequencyRandomizer;		
	}
}




[System.Serializable]
public class M3AttackEvent : EventData
{
	public M3HeroAttack attack;
	public M3AttackEvent(){}
	public M3AttackEvent(M3HeroAttack kAttack)
	{
		attack = kAttack;
	}	
}

[System.Serializable]
public class M3AttackRangeEvent : EventData
{    
	public int minRange;
	public int maxRange;    
    public M3AttackRangeEvent(){}
	public M3AttackRangeEvent(int min, int max)
	{
		minRange = min;
		maxRange = max;		
	}
}


[System.Serializable]
public class M3AttackResponse 
{
	public M3Mob mob;
	public M3DefenseData response;
	public HeroIndex hero;	
	/// <summary>
	/// Set from the onDeath argument so the response can apply even to a dead mob.
	/// </summary>
	public bool bEvenIfDead;

	public M3AttackResponse(M3Mob kMob, M3DefenseData kResponse, HeroIndex iHero, bool onDeath)
	{
		mob = kMob;
		response = kResponse;
		hero = iHero;				
		bEvenIfDead = onDeath;
	}
}
