/*
 * A hero faction that adds a floating health bar and a critical-attack effect to FactionHero. It
 * also forwards model events about its own hero to its mortal actor. Start attaches both props and
 * subscribes five model events, and OnDestroy removes them before the base cleanup. On death the
 * rig is moved under the battlefield's villagers node, and reviving puts it back under the parent
 * captured in Start. A flag set in JobAttackBegin tells JobRetreatEnd whether the critical effect
 * needs stopping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class FactionEscort : FactionHero
{
    protected HeroHealth healthBar;
    public Vector3 healthBarOffset;
    protected CriticalAttack criticalAttack;
    /// <summary>
    /// Set only when the critical effect has been played, so JobRetreatEnd calls Stop only after a
    /// matching Play.
    /// </summary>
    protected bool playCriticalAttack;
    /// <summary>
    /// The original parent of transform.parent, captured in Start before any death moves the rig,
    /// so VillagerRevive can put it back.
    /// </summary>
    protected Transform grandparent;

    protected override void Awake()
    {
        base.Awake();
        playCriticalAttack = false;
        healthBarOffset = Vector3.zero;
    }

    protected override void Start()
    {
        base.Start();
        grandparent = this.transform.parent.parent;
        // Heroes shown in the UI get no health bar, so healthBar stays null for them and
        // ShowHealthUi does nothing.
        if (healthstate.state != VillagerHealthState.HealthState.ui)
        {
            // The bar is attached two levels up, on the same transform that death and revive
            // reparent, so it moves with the rig.
            Component prop = (Component)RigUtils.AttachProp(BootMgr.inst.FindPrefab("HeroHealthBar"), this.transform.parent.parent, false);
            healthBar = prop.GetComponentInChildren<HeroHealth>();
            healthBar.heroindex = heroindex;
            // The offset is added to the prefab's own pivot position rather than replacing it.
            healthBar.pivot.transform.localPosition = ((Vector3)healthBar.pivot.transform.localPosition) + healthBarOffset;
            // Kept hidden until VillagerRevive calls ShowHealthUi(true).
            healthBar.gameObject.SetActive(false);
        }
        criticalAttack = RigUtils.AttachProp<CriticalAttack>(BootMgr.inst.FindPrefab("CriticalAttackEffect"), this.transform.parent, false);
        M3Model.instance.eventHeroDamage += OnDamage;
        M3Model.instance.eventHeroHealth += OnHeal;
        M3Model.instance.eventHeroDeath += OnDeath;
        M3Model.instance.eventHeroRevive += OnRevive;
        M3Model.instance.eventHeroStun += OnStun;
    }

    protected override void OnDestroy()
    {
        M3Model.instance.eventHeroDamage -= OnDamage;
        M3Model.instance.eventHeroHealth -= OnHeal;
        M3Model.instance.eventHeroDeath -= OnDeath;
        M3Model.instance.eventHeroRevive -= OnRevive;
        M3Model.instance.eventHeroStun -= OnStun;
        base.OnDestroy();
    }

    protected override void OnDamage(EventData kEvent)
    {
        M3DamageEvent kDamageEvent = kEvent as M3DamageEvent;
        // Damage is matched by actor rather than hero index, and a null victim is applied by every
        // escort that receives the event.
        if (kDamageEvent.victim == actor || kDamageEvent.victim == null)
            mortal.VillagerDamage(kDamageEvent.attacker, kDamageEvent.damage);
    }

    protected override void OnHeal(EventData kEvent)
    {
        M3HeroEvent kHealthEvent = kEvent as M3HeroEvent;
        // Heal, death, revive and stun events are matched by hero index instead of by actor.
        if (kHealthEvent.hero == heroindex)
            mortal.VillagerHeal(kHealthEvent.iAmount);
    }

    protected override void OnDeath(EventData kEvent)
    {
        M3DeathEvent kDeathEvent = kEvent as M3DeathEvent;
        if (kDeathEvent.hero == heroindex)
            mortal.VillagerKilled(kDeathEvent.type, kDeathEvent.position);
    }

    protected override void OnRevive(EventData kEvent)
    {
        M3HeroEvent kReviveEvent = kEvent as M3HeroEvent;
        if (kReviveEvent.hero == heroindex)
            mortal.VillagerRevive(kReviveEvent.iAmount);
    }

    protected override void OnStun(EventData kEvent)
    {
        M3HeroEvent kStunEvent = kEvent as M3HeroEvent;
        if (kStunEvent.hero == heroindex)
            if (kStunEvent.iAmount > 0) mortal.VillagerStun(true);
            else mortal.VillagerStun(false);
    }

    public override void VillagerKilled(VillagerActor.AttackType kType, Vector3 vPosition)
    {
        Mgr<SoundMgr>.inst.PlayFx("HeroDies");
        // Moves transform.parent out from under its original parent to the villagers node, and
        // does not call the base VillagerKilled.
        this.transform.parent.parent = Battlefield.inst.villagers;
    }

    public override void VillagerRevive(int amount)
    {
        // Negative health means the hero is still dead. The rig is restored before
        // base.VillagerRevive starts JobRevive, which moves this parent.
        if (GetHealth() >= 0)
        {
            ShowHealthUi(true);
            this.transform.parent.parent = grandparent;
        }
        base.VillagerRevive(amount);
    }

    public override IEnumerator JobAttackBegin()
    {
        // The base job runs as its own coroutine, so the shadow spring starts without waiting for
        // the critical delay below.
        StartCoroutine_Auto(base.JobAttackBegin());
        if (IsCriticalAttack())
        {
            playCriticalAttack = true;
            Mgr<SoundMgr>.inst.PlayFx("CriticalAttack");
            criticalAttack.Play();
            // Only critical attacks wait, for 0.25 seconds after the effect starts; a normal
            // attack finishes at once.
            yield return new WaitForSeconds(0.25f);
        }
    }

    public override IEnumerator JobRetreatEnd()
    {
        if (playCriticalAttack)
        {
            playCriticalAttack = false;
            criticalAttack.Stop();
        }
        // The effect is stopped before the base job dispatches eventAttackEnd and clears the
        // powerup list.
        StartCoroutine_Auto(base.JobRetreatEnd());
        return UnityRuntimeServices.EmptyEnumerator;
    }

    public override void ShowHealthUi(bool bShow)
    {
        if (healthBar != null)
            healthBar.gameObject.SetActive(bShow);
    }
}
