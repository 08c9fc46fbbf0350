/*
 * A melee attack that jumps toward the current victim, or steps half a unit toward the enemy side
 * when there is none. It plays a jump-forward clip on layer 4 and a jump-backward clip when
 * retreating.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class SkillMelee : VillagerSkill
{
    public SkillMelee()
    {
    }

    public override void PrepareAttack()
    {
        VillagerActor victim = faction.GetVictim();
        if (victim != null)
        {
            // A hero's victim is measured from its parent's parent, and a non-hero's victim from
            // its parent.
            Transform victim_parent = (!faction.IsHero() ? victim.transform.parent : victim.transform.parent.parent);
            attack_jump_position = victim_parent.position - this.transform.parent.position;
            // Lands two units short of the victim on the attacker's side. For example, a victim at
            // x = 10 and a hero at x = 0 gives a jump of (8,0,0). Critical attacks jump 0.8 high
            // instead of 0.5.
            attack_jump_position += (!faction.IsHero() ? new Vector3(2, 0, 0) : new Vector3(-2, 0, 0));
            attack_jump_height = (!faction.IsCriticalAttack() ? 0.5f : 0.8f);
        }
        else
        {
            attack_jump_position = (!faction.IsHero() ? new Vector3(-0.5f, 0, 0) : new Vector3(0.5f, 0, 0));
            attack_jump_height = 0;
        }
    }

    public override IEnumerator JobAttackBegin()
    {
        if (faction.IsCriticalAttack())
            animationhandler.PlayLayer(7, mortal.animlistAttackPowerup);
        else
        {
            animationhandler.PlayLayer(7, mortal.animlistAttackUpper);
            animationhandler.PlayLayer(4, "jumpforward");
        }
        return base.JobAttackBegin();
    }

    public override IEnumerator JobRetreatBegin()
    {
        animationhandler.PlayLayer(4, "jumpbackward");
        return base.JobRetreatBegin();
    }
}
