/*
 * Tracks one hero's combat state: rank-based health and damage scaled by bonuses and percentage
 * multipliers, invulnerability and stun counters, and a list of timed buffs. Health also serves as
 * a state: above zero is alive, from zero down to minus the revive amount is dead and is counted
 * back up by Revive, and values at or below HERO_OFF mark a hero that neither takes damage nor
 * revives. UpdateCombat is meant to be called each tick to count down timers and expire buffs, and
 * changes are reported through events on M3Model.instance.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Boo.Lang.Runtime;
using System.Linq; 

[Serializable]
public class M3Hero
{
    public 	HeroIndex 	iHero;
    public  int         m_health;
    public  int         m_maxHealth;
    public  int         m_healthBonus;
    public  float       m_healthMultiplier;
    public  int         m_reviveRequired;
    public  int         m_stun;
    public  int         m_knockback;
    public  int         m_damage;
    public  int         m_damageBonus;
    public  float       m_damageMultiplier;
    public  int         m_heal;
    public  int         m_stunned;
    public  int         m_invulnerable;
    public  List<M3Buff> m_buffs;
    [NonSerialized]
    public  static int          HERO_INACTIVE      = -999;
    [NonSerialized]
    public  static int          HERO_OFF           = -888;
    [NonSerialized]
    public  static int          MAX_HEALTH         = 500;

    public M3Hero( HeroIndex hero,  M3Rank kRank, int healthBonus, int healthMultiplier, 
                   int damageBonus, int damageMultiplier )
    {
        iHero  = hero;
        // Multipliers arrive as whole percentages added to 100, so 25 becomes 1.25 and -20 becomes
        // 0.8; they must be set before SetRank, which reads them.
        m_healthMultiplier  = (100 + healthMultiplier)/100f;
        m_healthBonus       = healthBonus;
        m_damageMultiplier  = (100 + damageMultiplier)/100f;
        m_damageBonus       = damageBonus;
        
        SetRank( kRank );
        m_invulnerable = 0;
        // m_reviveRequired is still zero here, so zero is what is passed as the second argument to
        // GetData.
        m_reviveRequired = M3Model.instance.GetData("HeroReviveAmount", m_reviveRequired);
        m_buffs = new List<M3Buff>();
        m_stunned = 0;
    }

    public virtual void SetRank( M3Rank kRank )
    {
        // Example: rank max health 100, bonus 20 and multiplier 1.25 give 120 * 1.25 = 150; the
        // cast truncates, and the hero is reset to full health.
        m_health       = (int) ((kRank.iMaxHealth + m_healthBonus) * m_healthMultiplier );
        m_maxHealth    = m_health;
        m_stun         = kRank.m_stun;
        m_knockback    = kRank.m_knockback;
        m_damage       = (int) ((kRank.m_damage + m_damageBonus) * m_damageMultiplier);
        m_heal         = kRank.m_heal;
    }

    public virtual bool UpdateCombat( int delta )
    {
        if ( m_invulnerable > 0 )
        {   
            M3Model.instance.IncrementStat(M3Stats.INVULNERABLE, M3Model.instance.m_kCombat.m_kLevel.sId, delta);
            // Invulnerability counts down by the elapsed delta, clamped at 0, and the vulnerable
            // event fires only on the call that reaches 0.
            m_invulnerable = Mathf.Max( 0, m_invulnerable - delta );
            if ( m_invulnerable == 0 )
                M3Model.instance.eventVulnerable.Dispatch();
        }

        if ( m_stunned > 0 )
        {
            // Stun drops by one per call whatever the delta, so it counts updates rather than
            // time.
            m_stunned--;
            M3Model.instance.eventHeroStun.Dispatch( new M3HeroEvent( iHero, m_stunned ) );
        }

        int iCount = m_buffs.Count;
        // Walks backwards so RemoveAt does not shift buffs that have not been visited yet.
        for ( int i = iCount - 1; i >= 0; i-- )
        {
            M3Buff kBuff = m_buffs[i];
            if ( kBuff.UpdateBuff( delta ) )
            {
                M3Model.instance.eventConsumable.Dispatch( new M3ConsumableEvent( M3ConsumableEvent.EVENT_DONE, kBuff.m_kItem ) );
                m_buffs.RemoveAt( i );
            }
        }
        return true;
    }

    public virtual void AddBuff( M3PowerupData powerup, M3ConsumableData kItem )
    {
        m_buffs.Add( new M3Buff( powerup, kItem ) );
    }

    public virtual List<M3Buff> GetBuffs()
    {
        return m_buffs;
    }

    public virtual int Damage( int amount )
    {
        if ( m_health <= 0 )
        {
            return 0;
        }

        // Damage is capped at remaining health, so the return value is what was actually taken.
        int iAmount = Mathf.Min( amount, m_health );
        m_health -= iAmount;

        if ( m_health <= 0 )
        {
            M3Model.instance.IncrementStat( M3Stats.DEATH, iHero.ToString(), 1 );
            // Death records a stat and sets health to minus the revive amount; with 10 required,
            // health becomes -10 and Revive must supply 10 points in total.
            m_health = -m_reviveRequired;
        }
        
        return iAmount;
    }

    public virtual int Heal( int amount )
    {
        if ( m_health <= 0 )
            return 0;
        
        // Dead heroes can't be healed; with max 150, health 140 and a heal of 30, only 10 is
        // applied and returned.
        int iAmount = Mathf.Min( amount, m_maxHealth-m_health );
        m_health += iAmount;
        return iAmount;
    }

    public virtual void Stun()
    {
        m_stunned++;
        M3Model.instance.eventHeroStun.Dispatch( new M3HeroEvent( iHero, m_stunned ) );
    }

    public virtual bool IsDead()
    {
        // True only for health from -887 up to 0, so heroes at HERO_OFF or HERO_INACTIVE never
        // count as dead.
        return (m_health <= 0 && m_health > HERO_OFF);
    }

    public virtual int Revive( int amount,  bool freeAttack )
    {
        if ( m_health > 0 )
            return 0;

        // Inactive and off heroes (HERO_INACTIVE is -999, HERO_OFF is -888, both at or below this bound)
        // cannot be revived.
        if ( m_health <= HERO_OFF )
            return 0;
        
        // Example: health -10, Revive(4) leaves -6 and returns 4; a later Revive(10) adds only 6,
        // reaches 0 and restores full health.
        int iAmount = Mathf.Min( -m_health, amount );
        m_health += iAmount;

        if ( m_health >= 0 )
        {
            m_health = m_maxHealth;
            if ( freeAttack )
            {
                M3HeroAttack    kAttack = new M3HeroAttack();
                // The free attack uses a three-tile match of the hero's own tile type, and is
                // flagged as a first attack before being queued.
                switch( iHero )
                {
                    case HeroIndex.HERO_WARRIOR:    kAttack.AddAttack( M3Model.instance.GetMatch( "sword3" ), TileType.TILE_SWORD, 3, null );   break;
                    case HeroIndex.HERO_RANGER :    kAttack.AddAttack( M3Model.instance.GetMatch( "bow3"   ), TileType.TILE_BOW, 3, null );     break;
                    case HeroIndex.HERO_WORKER :    kAttack.AddAttack( M3Model.instance.GetMatch( "bomb3"  ), TileType.TILE_BOMB, 3, null );    break;
                    case HeroIndex.HERO_PRIEST :    kAttack.AddAttack( M3Model.instance.GetMatch( "heal3"  ), TileType.TILE_HEAL, 3, null );    break;
                }
                kAttack.firstAttack = true;
                M3Model.instance.QueueAttack( kAttack );
            }
        }
        
        return iAmount;
    }

    public virtual void Defense( int duration )
    {
        // Durations stack, since they add to whatever time remains.
        m_invulnerable += duration;
        M3Model.instance.eventInvulnerable.Dispatch();
    }

    public virtual bool IsInvulnerable()
    {
        return m_invulnerable > 0;
    }    

    public virtual void StrikeMob( M3Mob kMob )
    {
        int iCount = m_buffs.Count;
        for ( int i = 0; i < iCount; i++ )
        {
            M3Buff kBuff = m_buffs[i];
            kBuff.WeaponStrike( kMob );
        }   
    }

    public static HeroIndex ParseHero( string sValue )
    {
        HeroIndex iResult = HeroIndex.HERO_NONE;
        
        switch( sValue )
        {
            // Unrecognised names return HERO_NONE.
            case "Warrior"  :   iResult = HeroIndex.HERO_WARRIOR;   break;
            case "Ranger"   :   iResult = HeroIndex.HERO_RANGER;    break;
            case "Worker"   :   iResult = HeroIndex.HERO_WORKER;    break;
            case "Priest"   :   iResult = HeroIndex.HERO_PRIEST;    break;
            case "Princess" :   iResult = HeroIndex.HERO_PRINCESS;  break;
            case "All"      :   iResult = HeroIndex.HERO_ALL;       break;
            default         :                           break;
        }
        return iResult;
    }
}
