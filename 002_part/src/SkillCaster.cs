/*
 * A caster attack with no jump: PrepareAttack zeroes the jump. JobAttackBegin plays a powerup clip
 * on layer 7 for critical attacks, or a random matching pair of upper and lower clips otherwise.
 */
using System;
using System.Collections;
using UnityEngine;
using CyvoRa;

[Serializable]
public class SkillCaster : VillagerSkill
{
    public SkillCaster()
    {
    }

    public override void PrepareAttack()
    {
        attack_jump_position = Vector3.zero;
        attack_jump_height = 0;
    }

    public override IEnumerator JobAttackBegin()
    {
        if (faction.IsCriticalAttack())
            animationhandler.PlayLayer(7, mortal.animlistAttackPowerup);
        else
        {
            // A single random index selects both clips, so animlistAttackLower must have at least
            // as many entries as animlistAttackUpper.
            int layer = OlMathUtils.RandomInt(mortal.animlistAttackUpper.Length);
            animationhandler.PlayLayer(7, mortal.animlistAttackUpper[layer]);
            animationhandler.PlayLayer(4, mortal.animlistAttackLower[layer]);
        }
        return base.JobAttackBegin();
    }

    public override IEnumerator JobRetreatBegin()
    {
        return base.JobRetreatBegin();
    }
}
