using System;
using System.Collections;
using UnityEngine;
using UnityScript.Lang;

/// <summary>
/// How a villager attacks: the way forward to the attack, and back to its place afterwards. The
/// subclasses pick the attack clips and the jump; this base moves the rig and keeps the timing.
/// The attack clips carry the strike and the end of the attack as animation events. When no clip
/// event comes, the skill's own timing raises them: one strike per attack, before the end.
/// </summary>
[Serializable]
public class VillagerSkill : MonoBehaviour
{
    [NonSerialized]
    public VillagerFaction faction;
    [NonSerialized]
    public MortalActor mortal;
    [NonSerialized]
    public AnimationHandler animationhandler;

    /// <summary>
    /// The rig's local position at rest, where the retreat ends.
    /// </summary>
    [NonSerialized]
    public Vector3 attack_position;
    /// <summary>
    /// Offset of the jump forward, added to the rig's local position.
    /// </summary>
    [NonSerialized]
    public Vector3 attack_jump_position;
    [NonSerialized]
    public float attack_jump_height;
    /// <summary>
    /// Seconds of the way forward and of the way back.
    /// </summary>
    [NonSerialized]
    public float attack_time;
    [NonSerialized]
    public float retreat_time;

    /// <summary>
    /// Strikes of the current attack, projectile released, attack clip begun, way forward done.
    /// </summary>
    protected int attack_strikes;
    protected bool attack_released;
    protected bool attack_clip;
    protected bool attack_done;

    public VillagerSkill()
    {
        attack_done = true;
    }

    protected virtual void Awake()
    {
        faction = GetComponent<VillagerFaction>();
        mortal = GetComponent<MortalActor>();
        animationhandler = GetComponent<AnimationHandler>();
    }

    protected virtual void Start()
    {
        // Read again: the faction may be added after this skill.
        faction = GetComponent<VillagerFaction>();
        mortal = GetComponent<MortalActor>();
        animationhandler = GetComponent<AnimationHandler>();

        attack_position = this.transform.parent.localPosition;
        attack_time = 0.4f;
        retreat_time = 0.4f;

        if (mortal != null)
        {
            mortal.villageranimationhandler.eventStrike += OnStrike;
            mortal.villageranimationhandler.eventProjectileRelease += OnWeaponRelease;
            InitAttackAnimList(mortal.animlistAttackUpper);
            InitAttackAnimList(mortal.animlistAttackPowerup);
        }
    }

    protected virtual void OnDestroy()
    {
        if (mortal != null)
        {
            mortal.villageranimationhandler.eventStrike -= OnStrike;
            mortal.villageranimationhandler.eventProjectileRelease -= OnWeaponRelease;
            DeinitAttackAnimList(mortal.animlistAttackUpper);
            DeinitAttackAnimList(mortal.animlistAttackPowerup);
        }
    }

    /// <summary>
    /// Only clips the model holds can begin; a missing clip gets no events.
    /// </summary>
    protected virtual void InitAttackAnimList(string[] kAnimList)
    {
        Animation kAnimation = animationhandler.animation;
        foreach (string entry in kAnimList)
        {
            if (kAnimation != null && kAnimation[entry] != null)
                animationhandler.GetAnimEvents(entry).eventBegin += OnAttackBegin;
        }
    }

    protected virtual void DeinitAttackAnimList(string[] kAnimList)
    {
        Animation kAnimation = animationhandler.animation;
        foreach (string entry in kAnimList)
        {
            if (kAnimation != null && kAnimation[entry] != null)
                animationhandler.GetAnimEvents(entry).eventBegin -= OnAttackBegin;
        }
    }

    protected virtual void OnStrike(EventData kEvent)
    {
        ++attack_strikes;
    }

    protected virtual void OnWeaponRelease(EventData kEvent)
    {
        attack_released = true;
    }

    protected virtual void OnAttackBegin(EventData kEvent)
    {
        attack_clip = true;
    }

    public virtual void PrepareAttack()
    {
    }

    public virtual void PrepareJump(Vector3 vLanding)
    {
        attack_jump_position = vLanding;
    }

    public virtual IEnumerator JobAttackBegin()
    {
        attack_strikes = 0;
        attack_released = false;
        attack_clip = false;
        attack_done = false;
        yield return StartCoroutine(JobJumpForward());
        attack_done = true;
    }

    public virtual IEnumerator JobAttackEnd()
    {
        // A frame for the attack clip asked for in JobAttackBegin to begin.
        yield return null;
        // Without an attack clip neither the strike nor the clip's end comes: the attack strikes
        // now, at the end of the way forward, and the retreat starts.
        if (!attack_clip)
        {
            if (attack_strikes == 0 && !attack_released)
                mortal.villageranimationhandler.eventStrike.Dispatch();
            mortal.VillagerAttackEnd();
        }
    }

    public virtual IEnumerator JobRetreatBegin()
    {
        // The clip's end can come before the way forward is done; the way back waits for it.
        while (!attack_done)
            yield return null;
        yield return StartCoroutine(JobJumpBackward());
    }

    public virtual IEnumerator JobRetreatEnd()
    {
        // An attack clip without a strike event strikes here. A released projectile strikes when
        // it lands, and the end of the attack waits for it.
        if (attack_strikes == 0 && !attack_released)
            mortal.villageranimationhandler.eventStrike.Dispatch();
        while (attack_strikes == 0)
            yield return null;
    }

    public virtual IEnumerator JobJumpForward()
    {
        Vector3 vBegin = this.transform.parent.localPosition;
        yield return StartCoroutine(JobJump(vBegin, vBegin + attack_jump_position, attack_jump_height, attack_time));
    }

    public virtual IEnumerator JobJumpBackward()
    {
        yield return StartCoroutine(JobJump(this.transform.parent.localPosition, attack_position, attack_jump_height, retreat_time));
    }

    /// <summary>
    /// Moves the rig from vBegin to vEnd over nTime seconds along an arc nHeight high at its middle.
    /// Takes at least one frame.
    /// </summary>
    protected virtual IEnumerator JobJump(Vector3 vBegin, Vector3 vEnd, float nHeight, float nTime)
    {
        float nElapsed = 0;
        float t = 0;
        do
        {
            yield return null;
            nElapsed += Time.deltaTime;
            t = (nTime > 0 ? Mathf.Clamp01(nElapsed / nTime) : 1);
            Vector3 vPosition = Vector3.Lerp(vBegin, vEnd, t);
            vPosition.y += 4 * nHeight * t * (1 - t);
            this.transform.parent.localPosition = vPosition;
        }
        while (t < 1);
    }
}
