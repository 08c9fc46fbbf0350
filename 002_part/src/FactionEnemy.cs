using System;
using System.Collections;
using UnityEngine;
using UnityScript.Lang;

/// <summary>
/// Enemy side of a villager, driven by its mob. The mob's attack is applied at the strike and the
/// mob's turn ends at the end of the retreat.
/// </summary>
[Serializable]
public class FactionEnemy : VillagerFaction
{
    [NonSerialized]
    public M3Mob mob;
    /// <summary>
    /// attacking: an attack of the mob is being animated; struck: its strike has come.
    /// </summary>
    protected bool attacking;
    protected bool struck;

    public FactionEnemy()
    {
    }

    public override bool IsBoss()
    {
        return mob != null && mob.m_boss;
    }

    public override float GetHealth()
    {
        return (mob != null ? mob.GetHealth() : 0);
    }

    public override float GetHealthMax()
    {
        return (mob != null ? mob.GetMaxHealth() : 0);
    }

    public override VillagerActor GetVictim()
    {
        // The hero the mob aims at; GetActor gives null when there is none (target HERO_NONE).
        return (mob != null ? CombatHero.inst.GetActor(mob.GetAttackTarget()) : null);
    }

    /// <summary>
    /// Only a living mortal on an active model can animate an attack; gates, bridges and chests
    /// have no MortalActor, so their attacks end through EndAttack.
    /// </summary>
    public virtual bool PrepareVillagerAttack(M3MobAttackEvent kAttackEvent)
    {
        bool bSuccess = false;
        if (mortal != null && healthstate.alive && this.gameObject.activeInHierarchy)
        {
            attacking = true;
            struck = false;
            bSuccess = true;
        }
        return bSuccess;
    }

    /// <summary>
    /// Ends an attack that is not animated, with its strike.
    /// </summary>
    public virtual void EndAttack()
    {
        // The mob raises its attack event before it marks itself the attacking mob, so the end
        // waits a frame. Run on BootMgr when this object is inactive, as it cannot run jobs then.
        if (this.gameObject.activeInHierarchy)
            StartCoroutine(JobEndAttack(mob));
        else
            BootMgr.inst.StartCoroutine(JobEndAttack(mob));
    }

    protected virtual IEnumerator JobEndAttack(M3Mob kMob)
    {
        yield return null;
        kMob.UpdateStrike();
        kMob.EndAttack();
    }

    public override void VillagerStrike()
    {
        base.VillagerStrike();
        // One strike per attack: the attack's damage, vampire, stun and heal are applied once.
        if (attacking && !struck)
        {
            struck = true;
            mob.UpdateStrike();
        }
    }

    public override IEnumerator JobRetreatEnd()
    {
        if (attacking)
        {
            if (!struck)
                VillagerStrike();
            // Cleared before the mob ends its turn, since a bonus or response attack may start
            // another attack from there.
            attacking = false;
            mob.EndAttack();
        }
        return UnityRuntimeServices.EmptyEnumerator;
    }
}
