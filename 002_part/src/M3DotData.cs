using System;
using UnityEngine;
using DordaZo;
using CyvoRa;

/**
 * This is the data for one damage over time effect... there can
 * be more than one being applied, for instance, if ground is being
 * burned AND a monster is in it's center.
 * 
 */
[System.Serializable]
public class M3DotData
{
    public int m_next;			// countdown to next
    public int m_remaining;		// number of damage occasions remaining
    public M3PowerupData m_kPowerup;
    public M3Mob m_kMob;			// if this is for a single mob


    public float m_frequency;	// how often to intervals
	public int m_damage;		// damamge to apply at each interval
	
    /**
     * Construct with the powerup up, applies the first damage immediately
     */
    public M3DotData(M3PowerupData powerup, M3Mob kMob)
    {
        m_kPowerup = powerup;
        m_kMob = kMob;

        // specialArgs is a comma list of name:value pairs; unknown names are skipped and a pair
        // with no colon fails on aPair[1].
        string[] aArgs = powerup.specialArgs.Split(",".ToCharArray());
        for (int k = 0; k < aArgs.Length; k++)
        {
            string[] aPair = aArgs[k].Split(":".ToCharArray());
            switch (aPair[0])
            {
                case "damage":
                    m_damage = OlMathUtils.TryParse(aPair[1], m_damage);
                    break;
                case "frequency":
                    m_frequency = OlMathUtils.TryParse(aPair[1], m_frequency);
                    // Frequency is given in seconds and stored in milliseconds, so 0.5 becomes
                    // 500.
                    m_frequency *= 1000;
                    break;
                default:
                    break;
            }
        }

        m_next = (int)m_frequency;	// wait at least the frequency time
        // A duration of 3000 with a frequency of 500 gives 6 further hits after the one applied
        // below. A zero frequency leaves nothing to divide by.
        m_remaining = (int)(m_kPowerup.duration / m_frequency);

        // now damage it and stop
        if (m_kMob != null)
            m_kMob.Damage(null, HeroIndex.HERO_NONE, m_damage, M3AttackType.ATTACK_DOT);
        else
            M3Model.instance.DamageAll(null, m_damage, M3AttackType.ATTACK_DOT, m_kPowerup.minRange, m_kPowerup.maxRange);
    }

    /**
     * Update the time, returns true if this object has completed its
     * duration.  When FALSE, and m_next == 0, then it's time to apply
     * the damage again. POST: damages the mob if negative.
     */
    public virtual bool UpdateDot(int delta)
    {
        // delta is in the same units as m_frequency, milliseconds after the scaling above.
        m_next -= delta;

        // find any mobs in the range, if so, damage them and decrement remaining
        if (m_next <= 0)
        {
            if (m_kMob != null)
                m_kMob.Damage(null, HeroIndex.HERO_NONE, m_damage, M3AttackType.ATTACK_DOT);
            else
                M3Model.instance.DamageAll(null, m_damage, M3AttackType.ATTACK_DOT, m_kPowerup.minRange, m_kPowerup.maxRange);
            // The next wait restarts from the full frequency, so time overshooting zero is not
            // carried over.
            m_next = (int)m_frequency;
            m_remaining--;
            // If remaining started at zero it goes negative here, which also counts as complete.
            if (m_remaining <= 0)
                return true;
        }
        return false;
    }
}
