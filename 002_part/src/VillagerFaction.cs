/*
 * Caches the villager's sibling components and gives the faction subclasses a set of virtual hooks
 * with neutral defaults. Activate goes through the overridable OnActivate, whose base passes the
 * call on to the actor. Only two hooks act by default, VillagerStrike and JobAttackBegin, which
 * play the mortal's sound effects when a name is set. The base answers false, null or zero to its
 * queries and preparation calls. Every event and celebration hook does nothing until a subclass
 * overrides it.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityScript.Lang;

/// <summary>
/// The side a villager fights on. It sits beside the actor on the model and ties the actor to the
/// puzzle model: FactionHero for the heroes, FactionEnemy for the mobs.
/// </summary>
[Serializable]
public class VillagerFaction : MonoBehaviour
{
    [NonSerialized]
    public VillagerActor actor;
    [NonSerialized]
    public MortalActor mortal;
    [NonSerialized]
    public AnimationHandler animationhandler;
    [NonSerialized]
    public VillagerHealthState healthstate;
    [NonSerialized]
    public VillagerShadow shadow;
    [NonSerialized]
    public InputHandler input;

    public VillagerFaction()
    {
    }

    protected virtual void Awake()
    {
        FindComponents();
    }

    protected virtual void Start()
    {
        // Read again: the actor may add components after this one has woken.
        FindComponents();
    }

    /// <summary>
    /// Each field is null when its component is absent from this GameObject; VillagerStrike and
    /// JobAttackBegin test mortal for that before reading its sounds.
    /// </summary>
    private void FindComponents()
    {
        actor = GetComponent<VillagerActor>();
        mortal = GetComponent<MortalActor>();
        animationhandler = GetComponent<AnimationHandler>();
        healthstate = GetComponent<VillagerHealthState>();
        shadow = GetComponent<VillagerShadow>();
        input = GetComponent<InputHandler>();
    }

    protected virtual void OnDestroy()
    {
    }

    /// <summary>
    /// Stays non-virtual so every activation passes through OnActivate; an override of OnActivate
    /// that skips the base call leaves the actor without the notice.
    /// </summary>
    public void Activate(bool bActivate)
    {
        OnActivate(bActivate);
    }

    protected virtual void OnActivate(bool bActivate)
    {
        actor.OnActivate(bActivate);
    }

    public virtual bool IsBoss()
    {
        return false;
    }

    public virtual bool IsHero()
    {
        return false;
    }

    public virtual bool IsCriticalAttack()
    {
        return false;
    }

    public virtual VillagerActor GetVictim()
    {
        return null;
    }

    public virtual float GetHealth()
    {
        return 0;
    }

    public virtual float GetHealthMax()
    {
        return 0;
    }

    protected virtual void OnTouchClick(EventData kEvent)
    {
    }

    protected virtual void OnStart(EventData kEvent)
    {
    }

    public virtual void Celebration()
    {
    }

    public virtual void CelebrateUpgradeBegin()
    {
    }

    public virtual void CelebrateUpgradeEnd()
    {
    }

    protected virtual void OnRun(EventData kEvent)
    {
    }

    protected virtual void OnWalk(EventData kEvent)
    {
    }

    protected virtual void OnStop(EventData kEvent)
    {
    }

    protected virtual void OnDamage(EventData kEvent)
    {
    }

    protected virtual void OnHeal(EventData kEvent)
    {
    }

    protected virtual void OnDeath(EventData kEvent)
    {
    }

    protected virtual void OnRevive(EventData kEvent)
    {
    }

    protected virtual void OnStun(EventData kEvent)
    {
    }

    /// <summary>
    /// The strike of the current attack, raised through the animation handler's eventStrike.
    /// </summary>
    public virtual void VillagerStrike()
    {
        // A null or empty sound name plays nothing, so a mortal without a strike sound stays
        // silent.
        if (mortal != null && !string.IsNullOrEmpty(mortal.sndStrike))
            Mgr<SoundMgr>.inst.PlayFx(mortal.sndStrike);
    }

    /// <summary>
    /// The base turns down both preparations by returning false; a faction that supports revive or
    /// attack overrides these.
    /// </summary>
    public virtual bool PrepareVillagerRevive(M3AttackEvent kAttackEvent)
    {
        return false;
    }

    public virtual bool PrepareVillagerAttack(M3PowerupData kPowerup, M3ChainData kChain)
    {
        return false;
    }

    public virtual IEnumerator JobAttackBegin()
    {
        // Not an iterator method, so the sound plays as soon as JobAttackBegin is called, before
        // anything advances the returned enumerator.
        if (mortal != null && !string.IsNullOrEmpty(mortal.sndAttack))
            Mgr<SoundMgr>.inst.PlayFx(mortal.sndAttack);
        return UnityRuntimeServices.EmptyEnumerator;
    }

    public virtual IEnumerator JobAttackEnd()
    {
        return UnityRuntimeServices.EmptyEnumerator;
    }

    public virtual IEnumerator JobRetreatBegin()
    {
        return UnityRuntimeServices.EmptyEnumerator;
    }

    public virtual IEnumerator JobRetreatEnd()
    {
        return UnityRuntimeServices.EmptyEnumerator;
    }

    /// <summary>
    /// Empty in the base: the kill type and position reach only subclasses that override it.
    /// </summary>
    public virtual void VillagerKilled(VillagerActor.AttackType kType, Vector3 vPosition)
    {
    }

    public virtual void VillagerRevive(int amount)
    {
    }

    protected virtual IEnumerator JobRevive(int amount)
    {
        return UnityRuntimeServices.EmptyEnumerator;
    }

    public virtual void ShowHealthUi(bool bShow)
    {
    }

    public virtual void Introduction(bool bBegin)
    {
    }
}
