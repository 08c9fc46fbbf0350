/*
 * The princess's skill uses the same jump arc for attacks and plain jumps; the attacking flag
 * picks the upper-body clip. PrepareAttack jumps eight units forward, and PrepareJump lands at a
 * given offset. Both use a height of 2, an attack time of 0.7 and a retreat time of 1.0. The jump
 * jobs add timed animations and sounds around the base jump, then wait for it to finish.
 */
using System;
using System.Collections;
using UnityEngine;
using Boo.Lang.Runtime;
using UnityScript.Lang;
using CyvoRa;

[Serializable]
public class SkillPrincess : VillagerSkill
{
    protected bool attacking;

    public SkillPrincess()
    {
    }

    protected override void Start()
    {
        base.Start();
        // Set after base.Start, so this value replaces whatever the base assigned to
        // attack_position.x.
        attack_position.x = -3.5f;
    }

    public override void PrepareAttack()
    {
        attacking = true;
        attack_jump_position = new Vector3(8, 0, 0);
        attack_jump_height = 2.0f;
        attack_time = 0.7f;
        retreat_time = 1.0f;
    }

    public override void PrepareJump(Vector3 vLanding)
    {
        attacking = false;
        attack_jump_position = vLanding;
        attack_jump_height = 2.0f;
        attack_time = 0.7f;
        retreat_time = 1.0f;
    }

    public override IEnumerator JobJumpForward()
    {
        animationhandler.PlayLayer(4, "attack2");
        // Layer 4 starts 0.2 seconds before the upper clip, the sound and the base jump.
        yield return new WaitForSeconds(0.2f);
        int layer = OlMathUtils.RandomInt(mortal.animlistAttackUpper.Length);
        animationhandler.PlayLayer(7, (!attacking ? "jump" : mortal.animlistAttackUpper[layer]));
        Mgr<SoundMgr>.inst.PlayFx("PrincessJumpForward");
        yield return StartCoroutine_Auto(base.JobJumpForward());
    }

    public override IEnumerator JobJumpBackward()
    {
        // Waits 0.2 seconds before the animation and sound, then another 0.2 seconds before the
        // base jump back starts.
        yield return new WaitForSeconds(0.2f);
        animationhandler.PlayLayer(4, "attack4");
        Mgr<SoundMgr>.inst.PlayFx("PrincessJumpBackward");
        yield return new WaitForSeconds(0.2f);
        yield return StartCoroutine_Auto(base.JobJumpBackward());
    }
}
