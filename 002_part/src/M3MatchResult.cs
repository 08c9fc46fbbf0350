/*
 * Describes the outcome of one match and turns it into a short colour-tagged label. One
 * constructor carries a powerup, a chain and a revive flag for combat matches. The other carries
 * resource counts and a multiplier, with no powerup or chain. GetResultString picks one line of
 * text by priority, calling GetDamage and GetRevive, which scale the powerup's numbers by the
 * chain's damage multiplier.
 */
using UnityEngine;

[System.Serializable]
public class M3MatchResult
{
	public M3PowerupData	m_kPowerup;
	public M3ChainData		m_kChain;
	public bool				m_bRevive;
	public int				m_cake;
	public int				m_stone;
	public int				m_wood;
	public float			m_multiplier;
	public int				m_length;
	public int				m_cascades;

	/// <summary>
	/// Resource counts start at zero and the multiplier at 1, so GetResultString goes on to the
	/// damage, revive or heal text.
	/// </summary>
	public M3MatchResult(M3PowerupData kPowerup, int iLength, int iCascades, M3ChainData kChain, bool bRevive)
	{
		m_kPowerup		= kPowerup;
		m_kChain		= kChain;
		m_bRevive		= bRevive;
		m_cake			= 0;
		m_stone			= 0;
		m_wood			= 0;
		m_multiplier	= 1.0f;
		m_length		= iLength;
		m_cascades		= iCascades;
	}

	/// <summary>
	/// Resource-match form: powerup and chain are left null and revive is off.
	/// </summary>
	public M3MatchResult(int iLength, int iCascades, float multiplier, int cake, int stone, int wood)
	{
		m_kPowerup		= null;
		m_kChain		= null;
		m_bRevive		= false;
		m_multiplier	= multiplier;
		m_cake			= cake;
		m_stone			= stone;
		m_wood			= wood;
		m_length		= iLength;
		m_cascades		= iCascades;
	}

	/// <summary>
	/// Priority is cake, then wood, then stone, then damage, revive, heal, and finally the
	/// powerup's own name; only the first that applies is shown. Example: length 4 with m_cake 3
	/// gives "[800080]3" followed by a space and the M4Modifier text.
	/// </summary>
	virtual public string GetResultString()
	{
		string	txt	= string.Empty;

		// Lengths other than 4, 5 or 6 add no suffix.
		switch (m_length)
		{
		case 4:	txt	= " " + Mgr<LocalizationMgr>.inst.StringLookup("M4Modifier");				break;
		case 5:
		case 6:	txt	= " " + Mgr<LocalizationMgr>.inst.StringLookup("M5Modifier");				break;
		}

		if (m_cake > 0)
		{
			txt	= "[800080]" + m_cake + txt;
		}
		else if (m_wood > 0)
		{
			txt	= "[6EE1FF]" + m_wood + txt;
		}
		else if (m_stone > 0)
		{
			txt	= "[0000FF]" + m_stone + txt;
		}
		else
		{
			string	strColor	= string.Empty;
			int		iDamage		= GetDamage();

			// Damage text replaces the suffix chosen above with wording picked again for the same
			// length.
			if (iDamage > 0)
			{
				strColor	= "[FF0000]";

				switch (m_length)
				{
				case 4:	txt	= " " + Mgr<LocalizationMgr>.inst.StringLookup("M4DamageModifier");	break;
				case 5:
				case 6:
				{
					txt	= " " + Mgr<LocalizationMgr>.inst.StringLookup("M5DamageModifier");			
					txt	= " " + Mgr<LocalizationMgr>.inst.StringLookup("M5Modifier");				break;
				}
				}

				txt	= strColor + iDamage + txt;
			}
			else
			{
				int	iRevive	= GetRevive();

				if (iRevive > 0)
				{
					strColor	= "[00EC00]";
					txt			= strColor + iRevive + " " + Mgr<LocalizationMgr>.inst.StringLookup("ReviveModifier") + txt;
				}
				else
				{
					// Heal is read straight from the powerup without the chain multiplier. When it
					// is zero, the label becomes the localised powerup name alone, dropping any
					// length suffix.
					int	iHeal	= m_kPowerup.health;

					if (iHeal > 0)
					{
						strColor	= "[00EC00]";
						txt			= strColor + iHeal + " " + Mgr<LocalizationMgr>.inst.StringLookup("HealModifier") + txt;
					}
					else
						txt	= Mgr<LocalizationMgr>.inst.StringLookup(m_kPowerup.sId);
				}
			}
		}

		return txt;
	}

	virtual protected HeroIndex GetHero()
	{
		return m_kPowerup.hero;
	}

	virtual protected int GetDamage()
	{
		// Zero on revive matches. Otherwise damage is multiplied by the chain multiplier and
		// truncated toward zero by the int cast, e.g. 7 × 1.5 = 10.5 gives 10.
		return m_bRevive ? 0 : (int)(m_kPowerup.damage * m_kChain.damageMultiplier);
	}

	virtual protected int GetRevive()
	{
		// Mirror of GetDamage: nonzero only on revive matches, and likewise scaled by the chain's
		// damage multiplier and truncated.
		return m_bRevive ? (int)(m_kPowerup.revive * m_kChain.damageMultiplier) : 0;
	}
}
