/*
 * Base behaviour for player heroes, identified by heroindex, with health always read from M3Model
 * instead of being stored. Powerups queued through PrepareVillagerAttack drive IsCriticalAttack,
 * GetVictim and the strike event. JobRetreatEnd clears them, together with the chain, once the
 * attack cycle ends. Reviving pauses combat and may run the hero in from revive_position before
 * combat continues. Start subscribes to input and model events, and OnDestroy removes the same
 * handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DordaZo;
using UnityEngine;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class FactionHero : VillagerFaction
{
    [NonSerialized]
    public EventAgent eventAttackEnd;
    [NonSerialized]
    public HeroIndex heroindex;
    [NonSerialized]
    public Vector3 home_position;
    [NonSerialized]
    public Vector3 revive_position;
    [NonSerialized]
    public float revive_time;
    /// <summary>
    /// Powerups queued for the current strike; the first entry starts a strike and picks the
    /// targets.
    /// </summary>
    protected List<M3PowerupData> powerup_list;
    /// <summary>
    /// Chain of the current strike, taken from the first powerup's call and reset to null in
    /// JobRetreatEnd.
    /// </summary>
    protected M3ChainData chain;
    /// <summary>
    /// Static, so the counter is shared by every hero. It goes up once each time any hero starts a
    /// new strike.
    /// </summary>
    [NonSerialized]
    protected static int strikeid = 0;

    public FactionHero()
    {
        eventAttackEnd = new EventAgent(this);
    }

    protected override void Awake()
    {
        base.Awake();
        powerup_list = new List<M3PowerupData>();
    }

    protected override void Start()
    {
        base.Start();
        home_position = this.transform.parent.localPosition;
        // Six units left of home in the parent's local space; for example, a home of (2,0,0) gives
        // (-4,0,0). JobRevive runs the hero back from this point.
        revive_position = this.transform.parent.localPosition + new Vector3(-6, 0, 0);
        revive_time = 3.0f;
        input.eventTouchClick += OnTouchClick;
        M3Model.instance.eventStart += OnStart;
        M3Model.instance.eventHeroRun += OnRun;
        M3Model.instance.eventHeroWalk += OnWalk;
        M3Model.instance.eventHeroStop += OnStop;
    }

    protected override void OnDestroy()
    {
        input.eventTouchClick -= OnTouchClick;
        M3Model.instance.eventStart -= OnStart;
        M3Model.instance.eventHeroRun -= OnRun;
        M3Model.instance.eventHeroWalk -= OnWalk;
        M3Model.instance.eventHeroStop -= OnStop;
        base.OnDestroy();
    }

    protected override void OnActivate(bool bActivate)
    {
        this.transform.gameObject.SetActive(bActivate);
        base.OnActivate(bActivate);
    }

    public override float GetHealth()
    {
        return M3Model.instance.GetHealth(heroindex);
    }

    public override float GetHealthMax()
    {
        return M3Model.instance.GetMaxHealth(heroindex);
    }

    public override bool IsHero()
    {
        return true;
    }

    public override bool IsCriticalAttack()
    {
        // Critical when two or more powerups are queued, or when one is queued with bCritical set.
        // For example, a single non-critical powerup gives false, and any two give true.
        return (powerup_list.Count > 0 && (powerup_list.Count > 1 || powerup_list[0].bCritical));
    }

    protected override void OnTouchClick(EventData kEvent)
    {
        M3Model.instance.HeroClicked(heroindex);
    }

    protected override void OnStart(EventData kEvent)
    {
        // Revive with zero amount marks the initial entry, which JobRevive treats as START
        // rather than REVIVE.
        VillagerRevive(0);
    }

    public override void Celebration()
    {
        if (GetHealth() > 0 && this.gameObject.activeInHierarchy)
        {
            iTween.RotateTo(gameObject, iTween.Hash("y", 40f, "time", 0.3f, "easeType", "linear") );
            animationhandler.Randomize(animationhandler.PlayLayer(5, mortal.animlistCelebration));
        }
    }

    public override void CelebrateUpgradeBegin()
    {
        animationhandler.Randomize(animationhandler.PlayLayer(5, mortal.animlistCelebration));
    }

    public override void CelebrateUpgradeEnd()
    {
        animationhandler.StopLayer(5);
    }

    protected override void OnRun(EventData kEvent)
    {
        mortal.VillagerRun();
    }

    protected override void OnWalk(EventData kEvent)
    {
        mortal.VillagerWalk();
    }

    protected override void OnStop(EventData kEvent)
    {
        mortal.VillagerStop();
    }

    public override void VillagerStrike()
    {
        base.VillagerStrike();
        // The weapon strike event is sent only while powerups are queued, with the current
        // strikeid so listeners can group hits.
        if (powerup_list.Count > 0)
            M3Model.instance.eventWeaponStrike.Dispatch(new HeroStrikeEvent(heroindex, powerup_list, chain, strikeid));
    }

    public override bool PrepareVillagerRevive(M3AttackEvent kAttackEvent)
    {
        bool bSuccess = false;
        // Only a negative health counts as dead. The revive amount is the sum of the powerups'
        // revive values times the chain multiplier, truncated. For example, 10 + 5 with a
        // multiplier of 1.5 gives 22.
        if (GetHealth() < 0)
        {
            int iRevival = 0;
            foreach (M3PowerupData powerup in kAttackEvent.attack.aPowerups)
                iRevival += powerup.revive;
            M3Model.instance.Revive((int)(iRevival * kAttackEvent.attack.kChain.reviveMultiplier), heroindex, true);
            bSuccess = true;
        }
        return bSuccess;
    }

    public override bool PrepareVillagerAttack(M3PowerupData kPowerup, M3ChainData kChain)
    {
        bool bSuccess = false;
        powerup_list.Add(kPowerup);
        // Only the first powerup since the last clear starts a strike and returns true. Later ones
        // just add to the list, which can make the attack critical.
        if (powerup_list.Count == 1)
        {
            ++strikeid;
            chain = kChain;
            bSuccess = true;
        }
        return bSuccess;
    }

    public override VillagerActor GetVictim()
    {
        VillagerActor victim = null;
        if (powerup_list.Count > 0)
        {
            // Targets are chosen from the first queued powerup only, and the first target returned
            // becomes the victim.
            List<M3Mob> team = M3Model.instance.m_kCombat.GetNPCTargets(heroindex, powerup_list[0]);
            if (team.Count > 0)
                victim = CombatActors.inst.GetActor(team[0]);
        }
        return victim;
    }

    public override IEnumerator JobAttackBegin()
    {
        shadow.Spring();
        // Not an iterator, so shadow.Spring runs at the moment of the call and the returned
        // enumerator does nothing.
        return UnityRuntimeServices.EmptyEnumerator;
    }

    public override IEnumerator JobRetreatEnd()
    {
        // The event fires while powerup_list and chain still hold this strike's data; they are
        // cleared afterwards.
        eventAttackEnd.Dispatch();
        powerup_list.Clear();
        chain = null;
        return UnityRuntimeServices.EmptyEnumerator;
    }

    public override void VillagerRevive(int amount)
    {
        if (GetHealth() >= 0)
        {
            // Same health rule as PrepareVillagerRevive. The coroutine runs on BootMgr, so it is
            // not tied to this component's GameObject.
            this.transform.parent.gameObject.SetActive(true);
            healthstate.state = VillagerHealthState.HealthState.reviving;
            BootMgr.inst.StartCoroutine(JobRevive(amount));
        }
    }

    protected override IEnumerator JobRevive(int amount)
    {
        // The same reason is passed to PauseCombat and ContinueCombat, so each pause is paired
        // with its resume.
        M3CombatPauseReason kReason = (amount == 0 ? M3CombatPauseReason.START : M3CombatPauseReason.REVIVE);
        RigUtils.ReassignLayer(this.gameObject, LayerMask.NameToLayer("Heroes"));
        RigUtils.EnableRagdoll(this.gameObject, true, false, false);
        animationhandler.StopAllLayersAbove(2);
        M3Model.instance.GetCombat().PauseCombat(kReason);
        // On REVIVE the hero is placed at revive_position and, after one frame, runs linearly home
        // over revive_time seconds, then stops. On START it only begins running after one frame.
        if (kReason == M3CombatPauseReason.REVIVE)
        {
            this.transform.parent.localPosition = revive_position;
            yield return null;
            mortal.VillagerRun();
            iTween.MoveTo(this.transform.parent.gameObject, iTween.Hash("position", home_position, "time", revive_time, "islocal", true, "easetype", iTween.EaseType.linear) );
            yield return new WaitForSeconds(revive_time);
            mortal.VillagerStop();
        }
        else
        {
            yield return null;
            mortal.VillagerRun();
        }
        M3Model.instance.GetCombat().ContinueCombat(kReason, heroindex);
    }

    /// <summary>
    /// Heroes have no health UI here; FactionEscort overrides this to show its bar.
    /// </summary>
    public override void ShowHealthUi(bool bShow)
    {
    }
}
