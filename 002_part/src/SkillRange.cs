/*
 * A ranged attack that steps half a unit toward the enemy side without a jump arc: heroes step
 * right and others step left. It plays a powerup clip for critical attacks, otherwise upper-body
 * and step-forward clips, and a step-back clip on retreat.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class SkillRange : VillagerSkill
{
    public SkillRange()
    {
    }

    public override void PrepareAttack()
    {
        attack_jump_position = (!faction.IsHero() ? new Vector3(-0.5f, 0, 0) : new Vector3(0.5f, 0, 0));
        attack_jump_height = 0;
    }

    public override IEnumerator JobAttackBegin()
    {
        if (faction.IsCriticalAttack())
            animationhandler.PlayLayer(7, mortal.animlistAttackPowerup);
        else
        {
            animationhandler.PlayLayer(7, mortal.animlistAttackUpper);
            animationhandler.PlayLayer(4, "stepforward");
        }
        return base.JobAttackBegin();
    }

    public override IEnumerator JobRetreatBegin()
    {
        animationhandler.PlayLayer(4, "stepbackward");
        return base.JobRetreatBegin();
    }
}
