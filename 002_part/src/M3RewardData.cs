/*
 * Describes one reward: flat resource amounts, an item or consumable, an optional special effect
 * and optional weighted lists of further reward ids. Parse fills the fields from a Hashtable of
 * string keys and ignores unknown ones. Grant then applies every positive amount to an M3Model
 * and, for most kinds, also records it through AddToRewardList; a non-empty special is handed on
 * to GrantSpecial. The child, alternate and secondary ids are only returned to the caller, which
 * resolves them itself.
 */
using System;
using System.Collections;
using UnityEngine;
using CyvoRa;

//-------------------------------------------------
[Serializable]
public class M3RewardData
{
	public	string	sId;
	public	string	special;
	public	int		value;
	protected string m_item;
	protected string m_consumable;
	protected int	m_consumableCount;
	public int		duration;

	public	int		cake;
	public	int		wood;
	public	int		stamina;
	public	int		maxstamina;
	/// <summary>
	/// A positive value grants free stamina, and a negative one is recorded as infinite stamina.
	/// </summary>
	public	int		freestamina;			// Infinite Stamina
	public	int		startingCake;
	public	int		fpAttacks;
	public	int		gold;
	public	int		keys;
	public	int		stars;
	public int   		daily;
	public	int		xp;
	
	public	string	sonyRegion;

	protected	WeightedStringList	m_alternate;
	protected	WeightedStringList	m_list;
	protected	string				m_child;

	/// <summary>
	/// A count of -1 means no quantity was given; it stays -1 unless a "quantity" key or a count
	/// after ':' in "consumable" sets it.
	/// </summary>
	[NonSerialized]
	protected static
		int		DEFAULT_CONSUMABLE_COUNT = -1;

	
	public M3RewardData(string key)
	{
		sId				= key;
		
		special			= string.Empty;
		sonyRegion		= string.Empty;
		value 			= 0;
		duration		= 0;
		cake			= 0;
		wood			= 0;
		stamina			= 0;
		maxstamina		= 0;
		freestamina		= 0;
		startingCake	= 0;
		fpAttacks		= 0;
		gold			= 0;
		keys    		= 0;
		stars    		= 0;
		daily   		= 0;
		m_item			= string.Empty;
		m_consumable		= string.Empty;
		m_consumableCount	= DEFAULT_CONSUMABLE_COUNT;
		m_child			= string.Empty;
		xp				= 0;
		m_list			= null;
		m_alternate		= null;
	}

	//-------------------------------------------------
	public virtual string GetTreasureText()
	{
		return sId;
	}

	//-------------------------------------------------
	public virtual string GetChildReward()
	{
		return m_child;
	}

	//-------------------------------------------------
	public virtual string GetItem()
	{
		return m_item;
	}
	
	//-------------------------------------------------
	public virtual string GetConsumable()
	{
		return m_consumable;
	}
	
	//-------------------------------------------------
	public virtual int GetConsumableCount()
	{
		return m_consumableCount;
	}

	//-------------------------------------------------
	public virtual string GetAlternateReward()
	{
		// Returns an empty string when no "alternate" key was parsed; otherwise it returns the
		// result of Pick on the weighted list.
		string sId = string.Empty;
		if (m_alternate != null)
			sId = m_alternate.Pick();

		return sId;
	}


	//-------------------------------------------------
	public virtual string GetSecondaryReward()
	{
		// Same pattern as GetAlternateReward, but using the list parsed from the "list" key.
		string sId = string.Empty;
		if (m_list != null)
			sId = m_list.Pick();

		return sId;
	}

	//-------------------------------------------------
	public virtual void Grant(M3Model model)
	{
		if (cake > 0)
		{
			// The product is truncated by the int cast, so 10 cake with a 1.25 multiplier gives
			// 12. Cake is not added to the reward list here.
			int i = (int)(cake * model.GetCakeMultiplier());
			model.AddCake(i);
		}
		
		if (wood > 0)
		{
			// The multiplier falls back to 1 when the model has no current level.
			float nMultiplier = 1;
			M3LevelData level = model.GetCurrentLevel();
			if (level != null)
			{
				nMultiplier = level.GetDiamondMultiplier();
			}
			// The truncated amount is used for both the model and the reward list, so 7 wood at
			// 1.5 records 10 in both.
			int iWood = (int)(wood * nMultiplier);
			model.AddWoodFromReward(iWood);
			model.AddToRewardList(RewardType.WOOD, iWood);
		}
		
		// The test is != 0 rather than > 0, so a negative stamina amount is applied and listed as
		// well.
		if (stamina != 0)
		{
			model.AddStamina(stamina);
			model.AddToRewardList(RewardType.STAMINA, stamina);

		}

		if (maxstamina > 0)
		{
			model.AddMaxStamina(maxstamina);
			model.AddToRewardList(RewardType.MAXSTAMINA, maxstamina);
		}

		if (freestamina > 0)
		{
			model.AddFreeStamina(freestamina);
			model.AddToRewardList(RewardType.FREESTAMINA, freestamina);

		}

		// The same AddFreeStamina call handles the negative amount; only the RewardType recorded
		// differs.
		if (freestamina < 0)     // Infinite Stamina
		{
			model.AddFreeStamina(freestamina);
			model.AddToRewardList(RewardType.INFINITESTAMINA, freestamina);

		}

		if (startingCake > 0)
		{
			model.AddStartingCake(startingCake);
			model.AddToRewardList(RewardType.STARTINGCAKE, startingCake);
		}

		if (fpAttacks > 0)
		{
			model.AddFPAttack(fpAttacks);
			model.AddToRewardList(RewardType.FPATTACKS, fpAttacks);
		}
		
		// XP and daily are granted without an entry in the reward list.
		if (xp > 0)
		{
			model.AddXP(xp);
		}

		if (gold > 0)
		{
			model.AddGold(gold);
			model.AddToRewardList(RewardType.GOLD, gold);
		}

		if (keys > 0)
		{
			model.AddKeys(keys);
			model.AddToRewardList(RewardType.KEYS, keys);
		}

		if (stars > 0)
		{
			model.AddStars(stars);
			model.AddToRewardList(RewardType.STARS, stars);
		}
		
		if (daily > 0)
		{
			model.AddDaily(daily);
		}

		// special starts as string.Empty and Parse sets it from ToString, so an empty string is
		// the only way to skip special handling.
		if (special != string.Empty)
		{
			GrantSpecial(model);
		}
	}
	
	//-------------------------------------------------
	protected virtual void GrantSpecial(M3Model model)
	{
		// A special that matches no case grants nothing.
		switch (special)
		{
			case "voucher":
			{
				model.GrantVoucherCode();
				model.AddToRewardList(RewardType.VOUCHER, 1);
				break;
			}
			
			// Boosts: Perpetual
			case "BOOST_Health":
			{
				// BOOST_ cases add value directly to the player's permanent boost fields, so
				// granting the same boost twice doubles the bonus.
				model.m_kPlayer.m_boostHealth		+= value;
				break;
			}
			case "BOOST_Damage":
			{
				model.m_kPlayer.m_boostDamage		+= value;
				break;
			}
			case "BOOST_HealthPercent":
			{
				model.m_kPlayer.m_boostHealthPercent		+= value;
				break;
			}
			case "BOOST_DamagePercent":
			{
				model.m_kPlayer.m_boostDamagePercent		+= value;
				break;
			}
			case "BOOST_Diamond":
			{
				model.m_kPlayer.m_boostDiamond		+= value;
				break;
			}
			case "BOOST_Cake":
			{
				model.m_kPlayer.m_boostCake			+= value;
				break;
			}
			case "BOOST_PowerGem":
			{
				model.m_kPlayer.m_boostGems			+= value;
				break;
			}
			case "BOOST_Revive":
			{
				model.m_kPlayer.m_boostRevive			+= value;
				break;
			}
				
			// Boosts: Rental (temp cannot be under items because of "Item as Turn")
			case "RENTAL_Health":
			{
				// RENTAL_ cases pass duration as M3Rental.Add's minutes, so the boost runs on the
				// clock and extends any running rental of the same kind.
				model.m_kPlayer.m_rentalHealth.Add(0, duration, value);
				break;
			}
			case "RENTAL_Damage":
			{
				model.m_kPlayer.m_rentalDamage.Add(0, duration, value);
				break;
			}
			case "RENTAL_Diamond":
			{
				model.m_kPlayer.m_rentalDiamond.Add(0, duration, value);
				break;
			}
			case "RENTAL_Cake":
			{
				model.m_kPlayer.m_rentalCake.Add(0, duration, value);
				break;
			}
			case "RENTAL_PowerGem":
			{
				model.m_kPlayer.m_rentalGems.Add(0, duration, value);
				break;
			}
			case "RENTAL_Revive":
			{
				model.m_kPlayer.m_rentalRevive.Add(0, duration, value);
				break;
			}
				
			// Boosts: Temporary Turns
			case "TURN_Health":
			{
				// TURN_ cases pass the same duration as a turn count instead, on the same rental
				// objects as the RENTAL_ cases.
				model.m_kPlayer.m_rentalHealth.Add(duration, 0, value);
				break;
			}
			case "TURN_Damage":
			{
				model.m_kPlayer.m_rentalDamage.Add(duration, 0, value);
				break;
			}
			case "TURN_Diamond":
			{
				model.m_kPlayer.m_rentalDiamond.Add(duration, 0, value);
				break;
			}
			case "TURN_Cake":
			{
				model.m_kPlayer.m_rentalCake.Add(duration, 0, value);
				break;
			}
			case "TURN_PowerGem":
			{
				model.m_kPlayer.m_rentalGems.Add(duration, 0, value);
				break;
			}
			case "TURN_Revive":
			{
				model.m_kPlayer.m_rentalRevive.Add(duration, 0, value);
				break;
			}
			
			
		}
	}
	
	//-------------------------------------------------
	public virtual void Parse(Hashtable data)
	{
		string 		key		= null;
		string		sValue	= null;
      
		// Key matching is case-sensitive; "startingCake" and "fpAttacks" need exactly that casing.
		foreach (object oKey in data.Keys)
		{
            key = oKey.ToString();
 			sValue = data[key].ToString();
			
			switch (key)
			{
				case "child":
				{
					m_child = sValue;
					break;
				}
				case "special":
				{
					special = sValue;
					break;
				}
				case "value":
				{
					value 		= OlMathUtils.TryParse(sValue, value);
					break;
				}
				case "duration":
				{
					// Unlike the powerup and quick-time data, duration is stored as given, and
					// GrantSpecial treats it as minutes or turns depending on the special.
					duration	= OlMathUtils.TryParse(sValue, duration);
					break;
				}
				case "cake":
				{
					cake		= OlMathUtils.TryParse(sValue, cake);
					break;
				}

				case "wood":
				{
					wood		= OlMathUtils.TryParse(sValue, wood);
					break;
				}

				case "stamina":
				{
					stamina		= OlMathUtils.TryParse(sValue, stamina);
					break;
				}

				case "maxstamina":
				{
					maxstamina	= OlMathUtils.TryParse(sValue, maxstamina);
					break;
				}

				case "freestamina":
				{
					freestamina	= OlMathUtils.TryParse(sValue, freestamina);
					break;
				}
				case "startingCake":
				{
					startingCake	= OlMathUtils.TryParse(sValue, startingCake);
					break;
				}

				case "item":
				{
					m_item = sValue;
					break;
				}

				case "consumable":
				{
					ParseConsumable(sValue);
					break;
				}

				case "quantity":
				{
					// If both this key and a count inside "consumable" are present, the value kept
					// depends on Hashtable enumeration order.
					m_consumableCount	= OlMathUtils.TryParse(sValue, m_consumableCount);
					break;
				}

				case "list":
				{
					// Each key replaces the whole weighted list, built from the raw string.
					m_list		= new WeightedStringList(sValue);
					break;
				}

				case "alternate":
				{
					m_alternate	= new WeightedStringList(sValue);
					break;
				}

				case "xp":
				{
					xp			= OlMathUtils.TryParse(sValue, xp);
					break;
				}

				case "gold":
				{
					gold		= OlMathUtils.TryParse(sValue, gold);
					break;
				}

				case "keys":
				{
					keys		= OlMathUtils.TryParse(sValue, keys);
					break;
				}

				case "fpAttacks":
				{
					fpAttacks	= OlMathUtils.TryParse(sValue, fpAttacks);
					break;
				}

				case "stars":
				{
					stars	= OlMathUtils.TryParse(sValue, stars);
					break;
				}

				case "daily":
				{
					daily	= OlMathUtils.TryParse(sValue, daily);
					break;
				}
				
				case "sonyRegion":
				{
					sonyRegion	= sValue;
					break;
				}
				
				default:
					break;
			}
		}
	}
	
	//-------------------------------------------------
	protected virtual void ParseConsumable(string sValue)
	{
		// The value is split on ':', so "X:3" gives consumable "X" and count 3. A bare "X" sets
		// only the name and leaves the count as it was; 1 is passed as the fallback when there is
		// a count part.
		string[] aValue = sValue.Split(":"[0]);
		m_consumable		= aValue[0];
		
		if (aValue.Length > 1) 
		{
			// Item Quantity: From # to MaxShort
			m_consumableCount	= OlMathUtils.TryParse(aValue[1], 1);
		}
	}
}
