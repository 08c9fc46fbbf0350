/*
 * Models one enemy or obstacle in a lane that moves toward the hero party. SetNPCType loads it
 * from type and block data, and UpdateMob is then called for every update with the current combat
 * phase. UpdateMob recomputes range, activates the mob, applies resource blocking, counts down the
 * attack timer, moves or retreats it, and starts an attack when its turn comes. UpdateStrike,
 * EndAttack and EndBonusAttack finish that attack and hand the turn back through m_kCombat.
 * Damage, Stun, Knockback and Respond handle incoming hits and queued reactions, and OnDeath
 * settles stats, rewards and grid cleanup. The static range limits and s_bSortDirty are shared by
 * every mob.
 */
using System;
using Boo.Lang.Runtime;
using Boo.Lang;
using UnityEngine;
using DordaZo;
using System.Collections.Generic;
using System.Globalization;

[Serializable()]
public class M3Mob
{
    /// <summary>
    /// Distance at which an out-of-range mob activates. Positions are scaled by 1000, and the
    /// constructor overwrites this from "NPCStartRange", so "8" gives 8000.
    /// </summary>
    public static int TRIGGER_RANGE = 8000;
    /// <summary>
    /// Not overwritten by the constructor. UpdateMob uses it for the introduction check on
    /// unspawned mobs, CheckResponse uses it to ignore distant mobs, and UpdateStrike uses it as
    /// the reach of non-self heals.
    /// </summary>
    public static int RESPONSE_RANGE = 5000;
    /// <summary>
    /// Overwritten in the constructor from "NPCCloseLimit". The parsed float is truncated to an
    /// int.
    /// </summary>
    public static int CLOSE_NPC_LIMIT = 2;
    /// <summary>
    /// Overwritten in the constructor from "NPCBlockingRange" times 1000, in the same scale as
    /// TRIGGER_RANGE.
    /// </summary>
    public static int BLOCKING_RANGE = 1000;
    public static int MAX_SECTION = 20;
    /// <summary>
    /// Retreat steps are this many times the normal approach step for the same positionDelta.
    /// </summary>
    public static float RETREAT_MULTIPLIER = 2;
    /// <summary>
    /// State names are dispatched through eventState by SetState. They are compared by string
    /// value.
    /// </summary>
    public static string STATE_IDLE = "idle";
    public static string STATE_DEAD = "dead";
    public static string STATE_DONE = "done";
    public static string STATE_MOVE = "move";
    public static string STATE_PREPARE_ATTACK = "prepareAttack";
    public static string STATE_ATTACK = "attack";
    /// <summary>
    /// SetNPCType sets this as the initial state. UpdateMob leaves it once the mob is first in
    /// order or within TRIGGER_RANGE.
    /// </summary>
    public static string STATE_OUT_OF_RANGE = "outrange";
    public static string STATE_STUN = "stun";
    public static string STATE_CROWDED = "crowded";
    public static string STATE_KNOCKED_BACK = "knockedBack";

    public int    m_id;
    public string m_who;

    /// <summary>
    /// Lane that TargetHeroSlot maps to a front hero: 0 ranger, 1 warrior, 2 worker, anything else
    /// priest.
    /// </summary>
    public int m_slot;

    public string m_state;
    /// <summary>
    /// Index passed in the previous UpdateMob call. SetNPCType sets it to -1, so the first call
    /// with index 0 always counts as a first step.
    /// </summary>
    public int m_index;

    /// <summary>
    /// Turns left until the mob attacks. At 1 WillAttack is true, at 0 or below it attacks on its
    /// NPCPick turn, and -1 marks a mob that is moving rather than counting down.
    /// </summary>
    public int m_nextAction;

    /// <summary>
    /// Above 0 means alive. 0 means a death response is queued (or, for a blocking obstacle, its
    /// resources are used up). -1 means finally dead. For wood, stone or construction obstacles it
    /// is kept equal to the sum of those three.
    /// </summary>
    public int m_health;
    public int m_maxhealth;
    public bool m_inanimate;
    /// <summary>
    /// Accumulated delta while the mob stands in attack range. Movement and attacks reset it to 0.
    /// </summary>
    public int m_lastAttack;

    /// <summary>
    /// Attack chosen for the current range. m_kCurrentAttack is the attack actually being played
    /// out, which Respond can set to a different one.
    /// </summary>
    public M3AttackData m_kAttack;
    /// <summary>
    /// Set by UpdateDefend before any reaction is queued. The ATTACKER target type aims back at
    /// this hero.
    /// </summary>
    public HeroIndex m_lastAttacker;
    public M3AttackData m_kCurrentAttack;
    public bool m_spawned;
    public bool m_boss;

    public M3TypeData m_type;

    public string m_sDesc;

    /// <summary>
    /// Position scaled by 1000 from the value passed to SetNPCType. m_range is this minus the hero
    /// position, recomputed at the start of each UpdateMob, so positive values lie ahead of the
    /// hero.
    /// </summary>
    public float m_position;
    public float m_duration;
    public int m_range;
    /// <summary>
    /// Pending retreat distance in the same scale, added by SpecialRetreat. It is cleared once the
    /// mob's range exceeds it.
    /// </summary>
    public int m_retreat;
    public float m_speedMultiplier;
    public bool m_active;
    /// <summary>
    /// Recomputed on every UpdateMob and read by IsBlockingProgress.
    /// </summary>
    public bool m_bBlockingProgress;
    public bool m_bStopProcessing;
    /// <summary>
    /// Number of NPCStart phases the stun still lasts. Stun raises it to at least 2, and while it
    /// is above 0 the mob does not move, count down, respond or shield.
    /// </summary>
    public int m_stun;

    /// <summary>
    /// Remaining taps. Tap grants the reward when it reaches zero.
    /// </summary>
    public int m_taps;
    /// <summary>
    /// Wood, stone and construction left on a blocking obstacle. While any of the three is above 0,
    /// UpdateMob takes the blocking branch instead of the normal state logic.
    /// </summary>
    public int m_wood;
    public int m_stone;
    public int m_construction;
    public int m_constructionRequired;
    /// <summary>
    /// Knockback distance queued by Knockback. It is applied in one ShiftPosition on the next
    /// UpdateMob that handles attacks, and it zeroes the speed multiplier until then.
    /// </summary>
    public int m_knockedBack;
    public bool m_dead;

    /// <summary>
    /// Index into the type's alternating vulnerable/invulnerable durations, or one of the
    /// M3TypeData sentinels (BOSS_VULNERABLE, ALWAYS_VULNERABLE, NEVER_VULNERABLE).
    /// </summary>
    public int m_nextVulnerableStep;
    /// <summary>
    /// Positive means vulnerable for that many more steps, negative means invulnerable for that
    /// many, and 0 means the current step has run out. Damage, Stun and Knockback reject the mob
    /// only while this is negative.
    /// </summary>
    public int m_vulnerable;

    /// <summary>
    /// When non-null at the first step, ExecuteSpecial runs and the mob is destroyed at once.
    /// </summary>
    public string[] m_special;
    /// <summary>
    /// Countdown in the same units as the delta passed to UpdateMob. The mob destroys itself when
    /// it runs out.
    /// </summary>
    public int m_delay;

    /// <summary>
    /// Action keywords consumed by First and Ready. An empty string means nothing to do.
    /// </summary>
    public string onFirst = string.Empty;
    public string onReady = string.Empty;

    public List<M3DotData> m_dots;

    public M3ActiveQuickTime m_activeQuickTime;

    /// <summary>
    /// Grid given by SetTileBackings. While non-null the mob owns grid cells, which
    /// RemoveTileBackings clears.
    /// </summary>
    public string[] tileBackings = null;
    /// <summary>
    /// GridDone only kills the mob after GridStarted has set this.
    /// </summary>
    public bool m_gridStarted;

    /// <summary>
    /// Pending hit values read by UpdateDefend and cleared by ResetAttack.
    /// </summary>
    public int m_iAttackDamage;
    public int m_iAttackKnockback;
    public int m_iAttackStun;
    public M3AttackType m_iAttackType;

    public int m_strikeid = -1;

    public M3Combat m_kCombat;

    /// <summary>
    /// Each agent is created in the constructor with this mob as its owner.
    /// </summary>
    public EventAgent eventState;
    public EventAgent eventMove;
    public EventAgent eventPrepAttack;
    public EventAgent eventBeginAttack;
    public EventAgent eventAttack;
    public EventAgent eventAttackDone;
    public EventAgent eventDamage;
    public EventAgent eventKilled;
    public EventAgent eventReward;
    public EventAgent eventRemove;
    public EventAgent eventKnockBack;
    public EventAgent eventStun;
    public EventAgent eventHeal;
    public EventAgent eventVulnerable;
    public EventAgent eventInvulnerable;
    public EventAgent eventShield;
    public EventAgent eventWood;
    public EventAgent eventStone;
    public EventAgent eventConstruction;
    public EventAgent eventNextAction;
    public EventAgent eventDamageMultiplier;

    [NonSerialized]
    protected static bool s_bSortDirty = false;


    /// <summary>
    /// Besides wiring the events, every construction re-reads three static limits from M3Model
    /// data, so the latest values apply to all mobs. Parsing with the invariant culture keeps "8.5"
    /// valid whatever the device locale.
    /// </summary>
    public M3Mob(M3Combat combat)
    {
        eventState = new EventAgent(this);
        eventMove = new EventAgent(this);
        eventPrepAttack = new EventAgent(this);
        eventBeginAttack = new EventAgent(this);
        eventAttack = new EventAgent(this);
        eventAttackDone = new EventAgent(this);
        eventDamage = new EventAgent(this);
        eventKilled = new EventAgent(this);
        eventReward = new EventAgent(this);
        eventRemove = new EventAgent(this);
        eventKnockBack = new EventAgent(this);
        eventStun = new EventAgent(this);
        eventHeal = new EventAgent(this);
        eventVulnerable = new EventAgent(this);
        eventInvulnerable = new EventAgent(this);
        eventShield = new EventAgent(this);
        eventWood = new EventAgent(this);
        eventStone = new EventAgent(this);
        eventConstruction = new EventAgent(this);
        eventNextAction = new EventAgent(this);
        eventDamageMultiplier = new EventAgent(this);
        this.m_kCombat = combat;
        m_dots = new List<M3DotData>();
        tileBackings = null;
        m_spawned = false;
        m_boss = false;
        onFirst = string.Empty;
        onReady = string.Empty;
        TRIGGER_RANGE = (int)(float.Parse(M3Model.instance.m_data["NPCStartRange"], CultureInfo.InvariantCulture) * 1000);
        CLOSE_NPC_LIMIT = (int)float.Parse(M3Model.instance.m_data["NPCCloseLimit"], CultureInfo.InvariantCulture);
        BLOCKING_RANGE = (int)(float.Parse(M3Model.instance.m_data["NPCBlockingRange"], CultureInfo.InvariantCulture) * 1000);
        m_speedMultiplier = 1;
    }

    /// <summary>
    /// Resets all per-spawn state so an object can be reused for a new mob. Health is scaled and
    /// rounded up with a floor of 1: health 10 with multiplier 1.25 gives ceil(12.5) = 13, and
    /// multiplier 0 still gives 1. Position 3.5 is stored as 3500.
    /// </summary>
    public virtual void SetNPCType(int id, M3TypeData type, M3BlockData block, float position, float duration, int slot, float multiplier)
    {
        m_index = -1;
        m_id = id;
        m_who = "" + type.sId + "(" + m_id + ")";
        m_taps = type.taps;
        m_health = type.health;
        m_health = (int)Mathf.Max(1, Mathf.Ceil(m_health * multiplier));
        m_maxhealth = m_health;
        m_inanimate = type.inanimate;
        m_wood = type.m_wood;
        m_stone = type.m_stone;
        m_construction = type.m_construction;
        m_constructionRequired = type.m_construction;
        m_type = type;

        m_lastAttack = 0;

        m_position = position * 1000;
        m_duration = duration * 1000;
        m_range = (int)m_position;
        m_delay = 0;

        m_boss = block.boss;
        onFirst = type.onFirst;
        onReady = type.onReady;
        m_dead = false;
        m_gridStarted = false;
        s_bSortDirty = true;

        // A block interval overrides the type's actionInterval unless it equals the
        // STARTING_TURN_DEFAULT sentinel.
        if (block != null && block.startingActionInterval != M3BlockData.STARTING_TURN_DEFAULT)
            m_nextAction = block.startingActionInterval;
        else
            m_nextAction = type.actionInterval;

        // Raising any interval of 1 or less to 2 guarantees at least one countdown turn before the
        // first attack.
        if (m_nextAction <= 1) m_nextAction = 2;

        // A type slot of -1 means the slot passed by the caller is used.
        m_slot = type.slot == -1 ? slot : type.slot;
        m_stun = 0;
        m_knockedBack = 0;
        m_state = STATE_OUT_OF_RANGE;
        m_nextVulnerableStep = 0;
        m_vulnerable = -1;
        // Starts the vulnerability cycle: -1 plus 1 reaches 0, so UpdateVulnerable loads the first
        // step's duration right away.
        UpdateVulnerable(1);
        m_special = null;

        m_activeQuickTime = null;

        m_bStopProcessing = m_type.BlocksProcessing();

        m_type.Create();
        if (m_type.m_qte != null)
            m_activeQuickTime = new M3ActiveQuickTime(this, m_type.m_qte);

        // Bosses always act on "grid" when ready. The BOSS_VULNERABLE sentinel makes every
        // UpdateVulnerable that finds 0 set the boss back to -1, so it can only be hit between a
        // BossAreaHit and the next PlayerStart.
        if (m_boss)
        {
            onReady = "grid";
            m_nextVulnerableStep = M3TypeData.BOSS_VULNERABLE;
            m_vulnerable = -1;
        }
        m_active = true;
    }

    public virtual void SetTileBackings(string[] grid)
    {
        tileBackings = grid;
    }

    /// <summary>
    /// Clears the grid area that matches the mob kind, checking boss first, then a "Gate" base,
    /// then everything else. It only acts while backings are set and nulls them afterwards, so
    /// repeated calls are harmless.
    /// </summary>
    public virtual void RemoveTileBackings()
    {
        if (tileBackings != null)
        {
            if (m_boss)
            {
                m_kCombat.AreaClear("boss");
            }
            else if (m_type.sBase == "Gate")
            {
                m_kCombat.AreaClear("gate");
            }
            else
            {
                m_kCombat.AreaClear(M3CellData.TYPE_ALL);
            }
            tileBackings = null;
        }
    }

    public virtual void GridStarted()
    {
        m_gridStarted = true;
    }

    /// <summary>
    /// Kills the mob when its grid has been started and completed. Clearing m_inanimate before
    /// OnDeath makes the death count as a KILL stat rather than DESTROY. OnDeath also nulls
    /// tileBackings, so a second call does nothing.
    /// </summary>
    public virtual void GridDone()
    {
        if (tileBackings != null && m_gridStarted)
        {
            m_vulnerable = 0;
            m_health = -1;
            m_inanimate = false;
            OnDeath(HeroIndex.HERO_NONE);
            M3Model.instance.SetDestruction(null);
            if (m_type.sPrefab == "Destruct01")
                M3Model.instance.eventGateDestroyed.Dispatch();
            if (m_boss)
                M3Model.instance.eventBossDestroyed.Dispatch();
        }
    }

    public virtual string GetNPCType()
    {
        return m_type.sId;
    }

    public virtual string GetPrefabType()
    {
        return m_type.sPrefab;
    }

    public virtual float GetPosition()
    {
        return m_position;
    }

    public virtual float GetDamagePerTurn()
    {
        // Multiplying by 1.0f forces float division. With dmgMaxAmount 30 and actionInterval 3 the
        // result is 10.
        return m_kAttack == null ? 0 : 1.0f * m_kAttack.dmgMaxAmount / m_type.actionInterval;
    }

    public virtual void Destroy()
    {
        // The m_active guard makes eventRemove fire only once per spawn.
        if (m_active)
        {
            m_dead = true;
            m_active = false;
            s_bSortDirty = true;
            eventRemove.Dispatch();
        }
    }

    public virtual bool HasTimer()
    {
        return m_active && m_health > 0 && !m_inanimate && m_kAttack != null;
    }

    public virtual bool WillTimerChange()
    {
        // Mirrors the in-range test in UpdateMob: the timer only counts down while the range lies
        // inside the current attack's min and max.
        return HasTimer() && m_kAttack != null && m_range >= m_kAttack.dmgMinRange && m_range <= m_kAttack.dmgMaxRange;
    }

    public virtual bool WillAttack()
    {
        // At 1, the next NPCUpdateNextAction decrement reaches 0 and the attack starts on this
        // mob's NPCPick turn.
        return m_active && m_health > 0 && !m_inanimate && m_kAttack != null && m_nextAction == 1;
    }

    protected virtual void IntroductionCompleted()
    {
        // Marks the base introduction and each tier mark as seen. With base X and tier 3 it
        // completes FIRST_X, then FIRST_X3, FIRST_X2 and FIRST_X1.
        GameFirstTimeHandler handler = M3Model.instance.GetFirstTimeHandler();
        string basemark = "FIRST_" + m_type.sBase;
        handler.Completed(basemark);
        for (int i = m_type.iTier; i > 0; --i)
        {
            handler.Completed(basemark + i);
        }
    }

    /// <summary>
    /// Runs one update for this mob in the given combat phase and returns true only when the mob is
    /// inactive or has just been destroyed. index is the mob's place in the caller's order, and
    /// npcTurn selects which index acts during NPCPick.
    /// </summary>
    public virtual bool UpdateMob(int index, float delta, float heroPosition,  float positionDelta, M3CombatState combatState, int npcTurn)
    {
        if (!m_active)
            return true;

        m_range = (int)(m_position - heroPosition);
        m_bBlockingProgress = false;

        // Detect First Step
        if (m_index != index && index == 0)
        {
            // A special mob exists only to run its special. It is removed at the same step.
            if (m_special != null)
            {
                ExecuteSpecial(m_special);
                Destroy();
                return true;
            }

            // First returns true whenever onFirst held any keyword. Inanimate mobs with one then
            // remove themselves after m_duration via m_delay.
            if (First() && m_inanimate)
                m_delay = (int)m_duration;
        }

        m_index = index;

        if (m_delay > 0)
        {
            // The delta is truncated to int. A duration of 2 (2000) with a delta of 16 per update
            // lasts 125 updates.
            m_delay = (int)(m_delay - delta);
            if (m_delay <= 0)
            {
                Destroy();
                return true;
            }
        }

        //Execute Quick Time if active
        if (m_activeQuickTime != null)
        {
            m_activeQuickTime.Process((int)delta);
        }


        // Run any dots on player mob
        if (combatState == M3CombatState.PlayerStart)
        {
            // Walks backwards so RemoveAt does not skip the next dot. Each PlayerStart advances
            // every dot by 1000, and a dot is dropped when UpdateDot reports it finished.
            for (int i = m_dots.Count - 1; i >= 0; --i)
            {
                M3DotData dot = m_dots[i];
                if (dot.UpdateDot(1000))
                    m_dots.RemoveAt(i);
            }
        }

        // update stun time
        if (combatState == M3CombatState.NPCStart && m_stun > 0)
        {
            // Stun counts down once per NPCStart. Reaching 0 announces the end of the stun and
            // returns the mob to idle.
            --m_stun;
            if (m_stun <= 0)
            {
                m_stun = 0;
                eventStun.Dispatch(new EventData(new Hash { { "stun", 0 } }));
                SetState(STATE_IDLE);
            }
        }

        if (m_state == STATE_OUT_OF_RANGE)
        {
            // The state is assigned directly here, so no eventState is dispatched for activation.
            // Because of the else-if chain, nothing else in the state logic runs on this update.
            if (index == 0 || m_range <= TRIGGER_RANGE)
            {
                m_type.Begin(this);
                m_state = STATE_IDLE;
            }
        }
        // Override Everything if stuff is blocking
        else if (m_wood > 0 || m_stone > 0 || m_construction > 0)
        {
            // Within the type's blocking range, the level's wood and stone are spent against the
            // obstacle. With m_wood 5 and 3 level wood, dmg is 3, leaving m_wood 2 and health 2 +
            // stone + construction. Construction is only reduced by ConstructionTileAtBottom.
            if (m_range < m_type.blockingRange)
            {
                m_bBlockingProgress = true;

                int dmg = 0;
                if (m_wood > 0 && M3Model.instance.GetLevelWood(false) > 0)
                {
                    dmg = Mathf.Min(m_wood, M3Model.instance.GetLevelWood(false));
                    m_wood -= dmg;
                    this.m_health = m_wood + m_stone + m_construction;
                    M3Model.instance.UseWood(dmg);
                    eventWood.Dispatch(new EventData(new Hash {{"wood", dmg}}));
                }

                if (m_stone > 0 && M3Model.instance.GetLevelStone() > 0)
                {
                    dmg = Mathf.Min(m_stone, M3Model.instance.GetLevelStone());
                    m_stone -= dmg;
                    this.m_health = m_wood + m_stone + m_construction;                    
                    M3Model.instance.UseStone(dmg);
                    eventStone.Dispatch();
                }
                if (onReady != string.Empty)
                    Ready();
                if (dmg > 0)
                    eventDamage.Dispatch(new M3DamageEvent(CombatActors.inst.GetActor(this), null, dmg));
                if (m_health <= 0)
                    OnDeath(HeroIndex.HERO_NONE);
            }
            // Returning here also skips the range < 0 check at the end, so a resource obstacle is
            // never auto-rewarded by being passed.
            return false;   // we are blocking until the user destroys this object!
        }
        // Update Mob State
        else if (m_dead)
        {
            Destroy();
            return true;
        }
        else if (m_health < 0)
        {
            // Finally dead mobs do nothing and do not block.
            return false;
        }
        else if (m_health == 0 && !m_type.inanimate)
        {
            // A creature at exactly 0 is waiting for its queued death response. It holds the party
            // back until that response resolves.
            m_bBlockingProgress = true;
            return false;
        }
        else if (m_health > 0)
        {
            // Blocking Check for move range
            if (m_type.blockingRange >= 0)
            {
                // A negative blocking range turns blocking off. Otherwise the mob blocks when it
                // is too close or when its attack reports blocking at this range.
                if (m_kAttack != null)
                    m_bBlockingProgress = m_range < m_type.blockingRange || m_kAttack.IsBlocking(m_range);
                else
                    m_bBlockingProgress = m_range < m_type.blockingRange;
            }

            // This object is in range to have an impact. Do something.
            bool updateRange = false;

            if (!m_kCombat.IsPaused())
            {
                // Spawned mobs check for an introduction at PlayerStart, and others once inside
                // RESPONSE_RANGE. Nothing is checked while combat is paused.
                if (m_spawned && combatState == M3CombatState.PlayerStart)
                    updateRange = true;
                else if (!m_spawned && m_range < RESPONSE_RANGE)
                    updateRange = true;
            }

            if (updateRange && !M3Model.instance.GetFirstTimeHandler().IsBusy())
            {
                // The base introduction is shown before the per-id one. m_sDesc holds the text key
                // that Introduction reads, and the marks are completed only when Introduction
                // reports it was shown.
                if (!M3Model.instance.GetFirstTimeHandler().IsCompleted("FIRST_" + m_type.sBase))
                {
                    m_sDesc = "NPCDesc_" + m_type.sBase;
                    if (CombatActors.inst.Introduction(this))
                        IntroductionCompleted();
                }
                else if (!M3Model.instance.GetFirstTimeHandler().IsCompleted("FIRST_" + m_type.sId))
                {
                    m_sDesc = m_type.sDesc;
                    if (CombatActors.inst.Introduction(this))
                        IntroductionCompleted();
                }
            }


            // Update the vulnerable state
            if (combatState == M3CombatState.PlayerStart)
                UpdateVulnerable(1);


            // Update Action Timer if this object has one
            if (m_type.HasAttacks())
            {
                // Priority order for mobs with attacks: pending knockback, then retreat, then
                // acting in range, then re-choosing an attack or moving.
                if (m_knockedBack > 0)
                {
                    // A positive shift moves the mob away from the hero, because range is position
                    // minus hero position.
                    ShiftPosition(m_knockedBack);
                    m_knockedBack = 0;
                    SetState(STATE_KNOCKED_BACK);
                }
                else if (m_retreat > 0)
                {
                    float distance = RETREAT_MULTIPLIER * GetSpeedMultiplier() * positionDelta;
                    ShiftPosition(distance);

                    // Uses the range computed before this update's shift. With m_retreat 3000, the
                    // mob keeps retreating until its range at the start of an update exceeds 3000.
                    if (m_retreat < m_range)
                        m_retreat = 0;

                    m_lastAttack = 0;
                    SetState(STATE_MOVE);
                }
                else if (m_kAttack != null && m_range >= m_kAttack.dmgMinRange && m_range <= m_kAttack.dmgMaxRange)
                {
                    m_lastAttack = (int)(m_lastAttack + delta);

                    if (onReady != string.Empty)
                        Ready();

                    // We're in range, do an attack
                    if (combatState == M3CombatState.NPCUpdateNextAction && m_stun <= 0)
                    {
                        --m_nextAction;
                        eventNextAction.Dispatch();
                    }

                    // Also catches a mob that walked into range of an unchanged attack while its
                    // timer was still -1 from moving.
                    if (m_nextAction == -1)       // back it up if someone was stunned for some reason
                    {
                        m_nextAction = m_type.actionInterval;
                        eventNextAction.Dispatch();
                        SetState(STATE_IDLE);
                    }
                    else if (combatState == M3CombatState.NPCPick && npcTurn == index)
                    {
                        // Only the mob whose index matches npcTurn decides. If the timer is not
                        // yet due, it shows its prepare state and immediately hands the turn back.
                        if (m_nextAction <= 0)
                        {
                            m_lastAttack = 0;

                            // m_kCurrentAttack is the attack that UpdateStrike applies later.
                            m_kAttack.RandomizeFrequency();
                            m_kCurrentAttack = m_kAttack;

                            SetState(STATE_ATTACK);

                            // Dispatch an event, that will dispatch another event when the attack animation is complete
                            eventAttack.Dispatch(new M3MobAttackEvent(this, m_kAttack));

                            m_kCombat.StartNPCAttack(this);
                        }
                        else
                        {
                            SetState(STATE_PREPARE_ATTACK);
                            m_kCombat.EndNPCAttack();
                        }
                    }
                    else
                    {
                        SetState(STATE_IDLE);
                    }

                }
                else
                {
                    // Change attack type if we moved out of _this_ kAttack's range
                    m_kAttack = GetAttack();

                    // see if the attack type changed.
                    if (m_kAttack != null && m_range >= m_kAttack.dmgMinRange && m_range <= m_kAttack.dmgMaxRange)
                    {
                        SetState(STATE_IDLE);
                        m_lastAttack = 0;
                        // A freshly selected attack starts with a full timer and no preparation
                        // progress.
                        m_nextAction = m_type.actionInterval;  // Should not get an attack immediately after changing type
                        eventNextAction.Dispatch();
                        eventPrepAttack.Dispatch(new M3Events("0"));
                    }
                    else 
                    {
                        // A distant, carnivorous monster is moving closer
                        float distance = GetSpeedMultiplier() * positionDelta;

                        if (distance == 0)
                        {
                            SetState(STATE_IDLE);
                        }
                        else if (m_kAttack != null && m_range <= m_kAttack.dmgMinRange)
                        {
                            ShiftPosition(distance);
                            eventMove.Dispatch(new M3Events(distance.ToString()));
                            m_lastAttack = 0;
                            SetState(STATE_MOVE);
                        }
                        else 
                        {  // Continue moving, but resize the shift if m_range - distance is < 1000
                            // Otherwise it approaches, with the step shortened so that it stops
                            // exactly at the attack's maximum range.
                            distance = ClampAttackRange(distance);
                            ShiftPosition(-distance);
                            m_lastAttack = 0;
                            SetState(STATE_MOVE);
                        }

                        // Update next action timer
                        if (m_nextAction >= 0)
                        {
                            m_nextAction = -1;
                            eventNextAction.Dispatch();
                        }

                    }

                }
            }
            else
            {
                SetState(STATE_IDLE);
                // Mobs without attacks trigger their onReady action once inside their blocking
                // range.
                if (m_range <= m_type.blockingRange && onReady != string.Empty)
                    Ready();
            }
        }


        // Check to see if we've moved out of range
        if (m_range < 0)
        {
            // This should not happen if source was hero...but...let's be safe.
            // moved out of range
            if (m_type.inanimate && m_type.taps == 0)
            {
                Reward();
                m_type.Complete(this);
                SetState(STATE_DONE);
                Destroy();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// One-shot: onReady is cleared even for an unknown keyword, so the repeated calls from
    /// UpdateMob do nothing afterwards. A boss enters boss mode when its action runs.
    /// </summary>
    protected virtual void Ready()
    {
        if (onReady != string.Empty)
        {
            switch (onReady)
            {
                case "construct":
                    M3Model.instance.SetConstruction(this);
                    M3Model.instance.GetFirstTimeHandler().CheckFirstTime("FIRST_" + m_type.sBase);                            
                    break;
                case "grid":
                    M3Model.instance.SetDestruction(this);
                    if (!m_boss)
                        M3Model.instance.GetFirstTimeHandler().CheckFirstTime("FIRST_" + m_type.sBase + "");
                    break;
                default:
                    DebugInternal.LogError("Unknown M3Mob.Ready = " + onReady);
                    break;
            }
            onReady = string.Empty;

            if (m_boss)
            {
                M3Model.instance.GetCombat().StartBossMode();
            }
        }
    }

    /// <summary>
    /// Returns true whenever any keyword was present, including unknown ones. Only "grid" and
    /// "construct" clear onFirst; the others stay and run again whenever the mob newly becomes
    /// index 0.
    /// </summary>
    protected virtual bool First()
    {
        if (onFirst != string.Empty)
        {
            switch(onFirst)
            {
                case "transit":
                    M3Model.instance.GetCombat().StartTransit(this);
                    break;
                case "combat":
                    M3Model.instance.GetCombat().CanMove(false);
                    M3Model.instance.GetCombat().NextBattleIndex();
                    break;
                case "next":
                    M3Model.instance.StartNextBattle();
                    break;
                case "loop":
                    M3Model.instance.RepeatBattle();
                    break;
                case "end":
                    M3Model.instance.TriggerEnd();
                    break;
                case "grid":
                    M3Model.instance.SetDestruction(this);
                    if (!m_boss)
                        M3Model.instance.GetFirstTimeHandler().CheckFirstTime("FIRST_" + m_type.sBase);
                    onFirst = string.Empty;
                    break;
                case "construct":
                    M3Model.instance.SetConstruction(this);
                    M3Model.instance.GetFirstTimeHandler().CheckFirstTime("FIRST_" + m_type.sBase);                            
                    onFirst = string.Empty;
                    break;
                default:
                    break;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Each call removes one construction unit and reports 1 damage. When the last unit goes, the
    /// mob dies and the model's construction target is cleared.
    /// </summary>
    public virtual void ConstructionTileAtBottom()
    {  // This is here so we can burn construction tiles, that are at the bottom
        m_construction--;
        m_health = m_wood + m_stone + m_construction;
        eventDamage.Dispatch(new M3DamageEvent(CombatActors.inst.GetActor(this), null,1));

        if (m_construction <= 0)
        {
            OnDeath(HeroIndex.HERO_NONE);
            M3Model.instance.SetConstruction(null);
        }
    }

    /// <summary>
    /// Applies the attack recorded in m_kCurrentAttack. Attacks aimed at NPCs damage every mob in
    /// the attack's range band. Attacks aimed at heroes hit the computed targets with a stun
    /// chance, and their secondary damage hits the secondary targets with no stun.
    /// </summary>
    public virtual void UpdateStrike()
    {
        M3AttackData kAttack = m_kCurrentAttack;

        // Do Damage
        int damage = kAttack.GetDamage();
        if (damage > 0)  // don't crash if an npc has no initial attack
        {
            if (kAttack.targets == AttackTargetType.NPC)
            {
                m_kCombat.DamageAll(this, kAttack.GetDamage(), M3AttackType.ATTACK_NPC, kAttack.dmgMinRange, kAttack.dmgMaxRange);
            }
            else
            {
                bool[] targets = GetHeroTargets(kAttack);
                M3Model.instance.DamageHeroes(targets, damage, kAttack.GetStunChance(), this);

                // Make sure that secondary damage is included in the initial attack
                int secDamage = kAttack.GetSecondaryDamage();
                if (secDamage > 0)
                {
                    bool[] secondaryTargets = GetHeroSecondaryTargets(kAttack, targets);
                    M3Model.instance.DamageHeroes(secondaryTargets, secDamage, 0, this);
                }
            }
        }

        // Vampire
        if (kAttack.vampire > 0)
        {
            bool[] targets = GetHeroTargets(kAttack);
            int vampRet = M3Model.instance.DamageHeroes(targets, kAttack.vampire, kAttack.GetStunChance(), this);
            if (vampRet > 0)
                Heal(vampRet);
        }

        // Do Stun
        int stunChance = kAttack.GetStunChance();
        // Stuns only take effect for NPC-targeted attacks. Hero-targeted stun chances are logged
        // as errors.
        if (stunChance > 0)
        {
            if (kAttack.targets == AttackTargetType.NPC)
                m_kCombat.StunAll(stunChance, kAttack.dmgMinRange, kAttack.dmgMaxRange);
            else
                DebugInternal.LogError("NPCs cannot stun Heros YET" + kAttack.sId);
        }

        // Do Heal
        if (kAttack.heal > 0)
        {
            // Self heals go to this mob. Any other heal target heals mobs through HealAll with
            // RESPONSE_RANGE.
            if (kAttack.targets == AttackTargetType.SELF)
                Heal(kAttack.heal);
            else
                m_kCombat.HealAll(kAttack.heal, RESPONSE_RANGE);
        }
    }

    /// <summary>
    /// Only FRONT_PRIEST produces a secondary target: the priest, if alive and not already a
    /// primary target. The array uses the same four indices as GetHeroTargets.
    /// </summary>
    public virtual bool[] GetHeroSecondaryTargets(M3AttackData kAttack, bool[] aPrimaryTargets)
    {
        bool[] aTargets = new bool[4];

        if (m_kCombat.GetAlive())
        {
            AttackTargetType targets = kAttack.targets;
            if (targets == AttackTargetType.FRONT_PRIEST)
            {
                if (!aPrimaryTargets[3])
                    aTargets[3] = M3Model.instance.GetHealth(HeroIndex.HERO_PRIEST) > 0;
            }
        }


        return aTargets;
    }

    /// <summary>
    /// Returns four flags indexed 0 warrior, 1 ranger, 2 worker, 3 priest; all stay false when
    /// combat reports no survivors. ROWONE hits the living front three and reaches the priest only
    /// when all three are down. FRONT, PRIEST and FRONT_PRIEST pick one hero through
    /// TargetHeroSlot's fallback chain.
    /// </summary>
    public virtual bool[] GetHeroTargets(M3AttackData kAttack)
    {
        bool[] aTargets = new bool[4];
        bool bFPMode = M3Model.instance.GetCombat().IsFPMode();
        if (m_kCombat.GetAlive())
        {
            AttackTargetType targets = kAttack.targets;
            if (targets == AttackTargetType.ALL)
            {
                
                aTargets[1] = M3Model.instance.GetHealth(HeroIndex.HERO_RANGER) > 0;
                aTargets[0] = M3Model.instance.GetHealth(HeroIndex.HERO_WARRIOR) > 0;
                aTargets[2] = M3Model.instance.GetHealth(HeroIndex.HERO_WORKER) > 0;
                aTargets[3] = M3Model.instance.GetHealth(HeroIndex.HERO_PRIEST) > 0;
            }
            else if(targets == AttackTargetType.ROWONE)
            {
                aTargets[1] = M3Model.instance.GetHealth(HeroIndex.HERO_RANGER) > 0;
                aTargets[0] = M3Model.instance.GetHealth(HeroIndex.HERO_WARRIOR) > 0;
                aTargets[2] = M3Model.instance.GetHealth(HeroIndex.HERO_WORKER) > 0;
                if (!aTargets[0] && !aTargets[1] && !aTargets[2])
                    aTargets[3] = M3Model.instance.GetHealth(HeroIndex.HERO_PRIEST) > 0;
            }
            else if (targets == AttackTargetType.FRONT)
            {
                aTargets[(int)TargetHeroSlot(m_slot, -1,-1)] = true;
            }
            else if (targets == AttackTargetType.PRIEST)
            {
                aTargets[(int)TargetHeroSlot(-1, -1, -1)] = true;
            }
            else if (targets == AttackTargetType.FRONT_PRIEST)
            {
                aTargets[(int)TargetHeroSlot(m_slot, -1, -1)] = true;
            }
            else if (targets == AttackTargetType.SELF || targets == AttackTargetType.NPC)
            {
                // N/A
            }
            else if(targets == AttackTargetType.ATTACKER)
            {
                // Guards against an attacker value beyond the four hero slots.
                if( (int) m_lastAttacker < aTargets.Length )
                    aTargets[(int) m_lastAttacker] = true;
            }
        }
        return aTargets;
    }

    public virtual HeroIndex GetAttackTarget()
    {
        // Recomputes targets from current hero health rather than reusing the ones chosen during
        // UpdateStrike.
        bool[] aTargets = GetHeroTargets(m_kCurrentAttack);
        // Index 0 maps to HERO_WARRIOR here, matching the order GetHeroTargets writes. HERO_NONE
        // means there is no target.
        return aTargets[0] ? HeroIndex.HERO_WARRIOR
                : (aTargets[1] ? HeroIndex.HERO_RANGER
                : (aTargets[2] ? HeroIndex.HERO_WORKER
                : (aTargets[3] ? HeroIndex.HERO_PRIEST
                : HeroIndex.HERO_NONE)));
    }

    /// <summary>
    /// Maps a lane to a hero and falls back when that hero is dead, with the priest counting as
    /// dead in FP mode. Lane 2 with a dead worker tries TargetHeroSlot(1, 0, 3): warrior, then
    /// ranger, then priest. A dead warrior in lane 1 goes to worker first or ranger first depending
    /// on the parity of GetRoundsRandom.
    /// </summary>
    protected virtual HeroIndex TargetHeroSlot(int slot, int next, int next2)
    {
        HeroIndex nTarget = HeroIndex.HERO_PRIEST;
        switch (slot)
        {
            case 0:
                nTarget = HeroIndex.HERO_RANGER;
                break;
            case 1:
                nTarget = HeroIndex.HERO_WARRIOR;
                break;
            case 2:
                nTarget = HeroIndex.HERO_WORKER;
                break;
        }

        int nHealth = M3Model.instance.GetHealth(nTarget);
        if (nTarget == HeroIndex.HERO_PRIEST && M3Model.instance.GetCombat().IsFPMode())
            nHealth = 0;
        
        if (nHealth <= 0)
        {
            if (next != -1)
                nTarget = TargetHeroSlot(next, next2, -1);
            else if (slot < 0)
                nTarget = TargetHeroSlot(1, -1, -1);
            else if (slot == 1)  // Warrior
                nTarget = m_kCombat.GetRoundsRandom() % 2 == 0 ? TargetHeroSlot(2, 0, 3) : TargetHeroSlot(0, 2, 3);
            else
                nTarget = TargetHeroSlot(1, 2 - slot, 3);
        }

        return nTarget;
    }

    /// <summary>
    /// When this mob is not the one that holds the attack turn, the finished animation was a
    /// response: a mob left at 0 health by a death response dies now, and the turn ends. The
    /// attacking mob returns to idle and dies if its health dropped to 0 or below. Otherwise a
    /// successful bonus roll keeps the turn open instead of finishing it.
    /// </summary>
    public virtual void EndAttack()
    {
        if (M3Model.instance.GetCombat().GetAttackingNPC() != this)
        {
            if (m_health == 0)
            {
                m_health = -1;
                OnDeath(HeroIndex.HERO_NONE);
            }
            m_kCombat.EndNPCAttack();
        }
        else
        {
            m_lastAttack = 0;   // Back to zero
            SetState(STATE_IDLE);
            if (m_health <= 0)
            {
                m_health = -1;
                OnDeath(HeroIndex.HERO_NONE);
            }
            else if(BonusAttack())
            {
                return;
            }
            EndBonusAttack();
        }
    }

    /// <summary>
    /// PostAttack runs before the timer reset, so specials and the postAttack chain apply first.
    /// The new interval still comes from the type, not from the chained attack.
    /// </summary>
    public virtual void EndBonusAttack()
    {
        PostAttack();
        m_nextAction = m_type.actionInterval;
        eventNextAction.Dispatch();
        eventAttackDone.Dispatch();                            
        m_kCombat.EndNPCAttack();
    }

    /// <summary>
    /// Applies the pending hit values to this mob. The shield state is read before damage lands,
    /// and stun is only tried when the hit will not kill. Knockback, stun and damage are applied
    /// even when the shield blocks; the return value only reports the shield.
    /// </summary>
    public virtual bool UpdateDefend(HeroIndex iHero, int nStrikeId)
    {
        bool blocked = false;
        bool bBlocks = BlocksAttack();

        // Set this guy as our most recent attacker before queueing responses
        m_lastAttacker = iHero;

        // Knockback / Stun 
        if (m_iAttackKnockback > 0)
            Knockback(m_iAttackKnockback);

        if (m_iAttackStun > 0 && m_iAttackDamage < m_health)
            Stun(m_iAttackStun);
        
        

        // Do Damage
        if (m_iAttackDamage > 0)
        {
            m_strikeid = nStrikeId;
            bool bDied = Damage(null, iHero, m_iAttackDamage, m_iAttackType);
        }
        
        // Boss Shield
        if (bBlocks)
        {
            eventShield.Dispatch();
            blocked = true;
        }

        return blocked;
    }

    public virtual void BossAreaHit()
    {
        // Opens the boss for one step; the next UpdateVulnerable brings it back to 0 and the boss
        // sentinel sets -1 again.
        m_vulnerable = 1;
    }

    /// <summary>
    /// Moves m_vulnerable toward 0 by delta, clamping at 0, then loads the next step when it
    /// arrives there. Even steps make the mob vulnerable and odd steps invulnerable: with durations
    /// 2 then 3, it is vulnerable for two calls, then set to -3. ALWAYS_VULNERABLE leaves the value
    /// at 0, which still counts as vulnerable.
    /// </summary>
    public virtual void UpdateVulnerable(int delta)
    {
        if (m_nextVulnerableStep == M3TypeData.NEVER_VULNERABLE)
            return;

        if (m_vulnerable > 0)
        {
            m_vulnerable -= delta;
            if (m_vulnerable < 0)
                m_vulnerable = 0;
        }
        else if (m_vulnerable < 0)
        {
            m_vulnerable += delta;
            if (m_vulnerable > 0)
                m_vulnerable = 0;
        }

        if (m_vulnerable == 0)
        {
            if (m_nextVulnerableStep == M3TypeData.BOSS_VULNERABLE)
            {
                m_vulnerable = -1;
            }
            else
            {
                float time = m_type.GetInvulnerableDuration(m_nextVulnerableStep);

                if (time == M3TypeData.ALWAYS_VULNERABLE)
                {
                    m_nextVulnerableStep = M3TypeData.ALWAYS_VULNERABLE;
                }
                else if (time == M3TypeData.NEVER_VULNERABLE)
                {
                    m_nextVulnerableStep = M3TypeData.NEVER_VULNERABLE;
                    m_vulnerable = -1;
                }
                else
                {
                    if (m_nextVulnerableStep % 2 == 0.0f)
                    {
                        m_vulnerable = (int)time;
                        eventVulnerable.Dispatch(new M3Events(time.ToString()));
                    }
                    else
                    {
                        m_vulnerable = (int)(-time);
                        eventInvulnerable.Dispatch(new M3Events(time.ToString()));
                    }
                    ++m_nextVulnerableStep;
                } 
            }
        }
    }

    public virtual void ShiftPosition(float distance)
    {
        // A positive distance moves the mob away from the hero and a negative one toward it. Any
        // move marks the sort order dirty.
        m_position += distance;
        eventMove.Dispatch(new M3Events(distance.ToString()));
        s_bSortDirty = true;
    }

    public virtual void ResetAttack()
    {
        m_iAttackDamage = 0;
        m_iAttackKnockback = 0;
        m_iAttackStun = 0;
        m_iAttackType = M3AttackType.ATTACK_NORMAL;
    }


    /// <summary>
    /// Read-and-clear: only the first caller after a change sees true.
    /// </summary>
    public static bool IsSortDirty()
    {
        bool bSortDirty = s_bSortDirty;

        s_bSortDirty = false;

        return bSortDirty;
    }

    public virtual int GetNextActionInterval()
    {
        return m_nextAction;
    }

    public virtual bool IsStunned()
    {
        return m_stun > 0;
    }

    public virtual string GetIcon()
    {
        return m_type.icon;
    }

    public virtual bool BlocksAttack()
    { // Dealed with for boss battles
        // A stunned boss drops its shield.
        return m_health > 0 && m_type.BlocksAttacks() && m_stun == 0;
    }

    protected virtual void SetState(string state)
    {
        // Dispatching only on a real change keeps listeners from replaying the same state every
        // update.
        if (state != m_state)
        {
            m_state = state;
            eventState.Dispatch(new M3Events(m_state));
        }
    }

    public virtual void Tap()
    {
        // The reward is granted once, on the tap that reaches zero. Later taps are ignored.
        if (m_taps > 0)
        {
            --m_taps;
            if (m_taps == 0)
            {
                SetState(STATE_DONE);
                Reward();
            }
        }
    }

    public virtual float GetRange()
    {
        return m_range;
    }

    public virtual int GetWidth()
    {
        return m_type.width;
    }

    public virtual bool InRange(int minRange, int maxRange)
    {
        // The mob spans from m_range to m_range + width. Range 2500 with width 1000 overlaps a
        // band of 3000 to 5000, because 3500 >= 3000 and 2500 <= 5000.
        return m_range + m_type.width >= minRange && m_range <= maxRange;
    }

    public virtual bool Knockback(int value)
    {
        // Requires a living, non-invulnerable mob. The value is scaled and truncated, so 1000 with
        // a multiplier of 0.5 queues 500. It returns true even when the scaled amount is 0.
        if (m_health > 0 && m_vulnerable >= 0)
        {
            int newValue = (int)(value * m_type.knockbackMultiplier);
            this.m_knockedBack += newValue;
            if (m_knockedBack > 0)
            {
                eventKnockBack.Dispatch(new M3Events(newValue.ToString()));
            }
            return true;
        }
        return false;
    }

    public virtual bool Stun(int chance)
    {
        if (m_health > 0 && m_vulnerable >= 0)
        {
            // The scaled chance is a percentage. At 100 or more the stun is certain; otherwise
            // Unity's Random.Range(0, 100) gives 0 to 99, so a chance of 40 stuns on rolls 0 to
            // 40.
            int ny = (int)(m_type.stunMultiplier * chance);
            int nx = ny;

            if (ny < 100)
                nx = UnityEngine.Random.Range(0, 100);

            if (ny >= nx)
            {
                // A first stun becomes 2, so it survives two NPCStart decrements. A stun on an
                // already stunned mob adds one more.
                if (this.m_stun == 0)
                    this.m_stun = 1;

                ++this.m_stun;

                eventStun.Dispatch(new EventData(new Hash { {"stunned", true}, {"stun", m_stun}}));
                eventNextAction.Dispatch();
                SetState(STATE_STUN);

                return true;
            }
        }
        return false;
    }

    public virtual void AddDOT(M3PowerupData kPowerup)
    {
        m_dots.Add(new M3DotData(kPowerup, this));
    }

    public virtual void CheckResponse(HeroIndex hero, string type)
    {
        // Dead, stunned or distant mobs do not react. Only the "onEnemyHeal" and "onDamage" keys
        // map to defenses.
        if (m_health <= 0 || m_stun > 0 || m_range > RESPONSE_RANGE)
            return;

        M3DefenseData kDefend = null;

        switch (type)
        {
            case "onEnemyHeal":
                kDefend = m_type.onEnemyHeal;
                break;
            case "onDamage":
                kDefend = m_type.onDamage;
                break;
        }

        if (kDefend != null)
            m_kCombat.QueueAttackResponse(new M3AttackResponse(this, kDefend, hero, false));
    }

    public virtual void Respond(M3AttackResponse kResponse)
    {
        // Death responses are queued with bEvenIfDead set, so they run at 0 health. Other
        // responses need a living, unstunned mob.
        if (kResponse.bEvenIfDead || (m_health > 0 && m_stun <= 0))
        {
            M3DefenseData kDefend = kResponse.response;

            // Steal Ability?
            if (kDefend.iStealWood > 0)
                M3Model.instance.UseWood(kDefend.iStealWood);

            if (kDefend.iStealCake > 0)
                M3Model.instance.UseCake(kDefend.iStealCake);

            // Spawn Another Mob?
            if (kDefend.sSpawn != string.Empty)
            {
                bool bSpawn = true;
                // Tries to spawn at the mob's own position and then 500 closer to the hero. The
                // second try only runs if the first returns null.
                if (m_kCombat.SpawnActiveMob(kDefend.sSpawn, (int) (m_position)) == null
                    && m_kCombat.SpawnActiveMob(kDefend.sSpawn, (int)(m_position - 500)) == null)
                    bSpawn = false;

                if (bSpawn)
                    m_kCombat.SpawnInPosition();
            }

            // Start another attack animation
            if (kDefend.sAttack != string.Empty)
            {
                M3AttackData kAttack = M3Model.instance.GetAttack(kDefend.sAttack);
                if (kAttack != null)
                {
                    m_kCurrentAttack = kAttack;
                    SetState(STATE_ATTACK);
                    // Dispatch an event, that will dispatch another event when the attack animation is complete
                    eventAttack.Dispatch(new M3MobAttackEvent(this, kAttack));
                    // Leaving the turn open lets the attack animation finish before the NPC attack
                    // ends. Every other path ends it below.
                    return;             // do not end attack
                }
            }

        }

        m_kCombat.EndNPCAttack();
    }

	
	public virtual bool Damage(
		M3Mob mobAttacker,
		HeroIndex iHero,
		int value,
		M3AttackType iType)
	{
		// Defaults to letting the hit trigger a quick time event.
		return Damage (mobAttacker, iHero, value, iType, true);
	}
	
    /// <summary>
    /// Returns true when the hit was applied, including a killing hit. It returns false for
    /// non-positive values, mobs at 0 or less, inanimate mobs, and invulnerable mobs; the last case
    /// still reports a 0-damage event. On a non-lethal hit, a quick time health check replaces the
    /// onDamage response rather than running alongside it.
    /// </summary>
    public virtual bool Damage(M3Mob mobAttacker, HeroIndex iHero, int value, M3AttackType iType, bool bAddQuickTimeEvent)
    {
        if (value > 0 && m_health > 0 && !m_inanimate)
        {
            var kDamageSourceActor = mobAttacker == null ? CombatHero.inst.GetActor(iHero) : CombatActors.inst.GetActor(mobAttacker);

            // ATTACK_INVULNERABLE will override the system check, for cheats mostly
            if (m_vulnerable < 0 && iType != M3AttackType.ATTACK_INVULNERABLE)
            {
                eventDamage.Dispatch(new M3DamageEvent(CombatActors.inst.GetActor(this), kDamageSourceActor, 0));
                return false;
            }

            s_bSortDirty = true;

            m_health -= value;

            var kDamagedActor = CombatActors.inst.GetActor(this);
            eventDamage.Dispatch(new M3DamageEvent(kDamagedActor, kDamageSourceActor, value));
            M3Model.instance.NPCDamaged(this, value, iType);
            if (m_health <= 0)
            {
                M3DefenseData kDefend = m_type.onDeath;

                if (kDefend != null && m_kCombat.AllowDeathResponses())
                {
                    // Do an attack on death...a set chance to live longer
                    m_health = 0;
                    // Holding health at 0 keeps the mob in the pending-death state that UpdateMob,
                    // EndAttack and IsBlockingProgress recognize until the queued response
                    // finishes.
                    m_kCombat.QueueAttackResponse(new M3AttackResponse(this, kDefend, iHero, true));
                }
                else
                {
                    m_health = -1;
                    OnDeath(iHero);
                }
            }
            else if (m_activeQuickTime != null && bAddQuickTimeEvent != false && !M3Model.instance.HasQuickTimeEvent())
            {
                m_activeQuickTime.CheckHealth(m_health);
            }
            else
            {
                CheckResponse(iHero, "onDamage");
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// With HERO_NONE or no matching hero actor, the death event carries the default attack type
    /// and a zero position. Inanimate deaths count as DESTROY, others as KILL. The state change,
    /// reward and removal of quick time and grid follow in that order.
    /// </summary>
    protected virtual void OnDeath(HeroIndex iHero)
    {
        s_bSortDirty = true;
        var lastAttack = VillagerActor.AttackType.none;
        Vector3 location = new Vector3();

        var killer = CombatHero.inst.GetActor(iHero);

        if(killer != null)
        {
            lastAttack = killer.GetLastAttackType();
            location = killer.GetLastAttackPosition();
        }

        eventKilled.Dispatch(new M3DeathEvent(lastAttack, location));

        if (!m_inanimate)
            M3Model.instance.IncrementStat(M3Stats.KILL, m_type.sBase);
        else
            M3Model.instance.IncrementStat(M3Stats.DESTROY, m_type.sBase);
        SetState(STATE_DEAD);
        Reward();
        RemoveQuickTimeEvent();
        RemoveTileBackings();

        if (m_boss)
        {
            M3Model.instance.GetCombat().StopBossMode();
        }
    }

    public virtual void Heal(int value)
    {
        if (m_health > 0)
        {
            // Healing is capped at max health: max 20, health 15 and value 10 heal 5. Dead mobs
            // cannot be healed.
            int newHealth = Mathf.Min(value, m_maxhealth - m_health);
            if (newHealth > 0)
            {
                m_health += newHealth;

                eventHeal.Dispatch(new EventData(new Hash {{"heal", newHealth}}));

                s_bSortDirty = true;
            }
        }
    }

    public virtual int GetHealth()
    {
        return m_health;
    }

    public virtual int GetMaxHealth()
    {
        return m_maxhealth;
    }

    /// <summary>
    /// If the model refuses the event or no type is given, the mob's quick time is dropped, so it
    /// will not be offered again.
    /// </summary>
    public virtual bool StartQuickTimeEvent(M3QuickTimeData type, bool bFirst)
    {
        if (type != null && M3Model.instance.StartQuickTimeEvent(this, type.sId, bFirst))
        {
            m_activeQuickTime.Start();
            return true;
        }
        RemoveQuickTimeEvent();
        return false;
    }

    public virtual void RemoveQuickTimeEvent()
    {
        if (m_activeQuickTime != null)
        {
            M3Model.instance.StopQuickTimeEvent(this, m_activeQuickTime.GetId(), false);
            m_activeQuickTime = null;
        }
    }

    public virtual bool IsBlockingProgress(float position)
    {
        // A mob at -1 health stops blocking unless wood or stone remain.
        return m_bBlockingProgress && (m_health >= 0 || m_wood > 0 || m_stone > 0);
    }

    public virtual bool IsInanimate()
    {
        return m_inanimate;
    }

    public virtual bool CanAttack()
    {
        return m_health > 0;
    }

    public virtual bool StopProcessing()
    {
        return m_bStopProcessing;
    }

    public virtual float GetSpeedMultiplier()
    {
        // stunned and knockedBack objects do not move
        if (m_stun > 0 || m_knockedBack > 0)
            return 0;

        // An attack's own speed overrides the type speed unless it is SPEED_NOTSET. Both are
        // scaled by m_speedMultiplier.
        if (m_kAttack != null && m_kAttack.speed != M3AttackData.SPEED_NOTSET)
            return m_speedMultiplier * m_kAttack.speed;

        return m_speedMultiplier * m_type.speed;
    }

    public virtual string GetState()
    {
        return m_state;
    }

    protected virtual void Reward()
    {
        // The player is saved right after the reward is granted.
        if (m_type.reward != string.Empty)
        {
            eventReward.Dispatch(new M3Events(m_type.reward));
            M3Model.instance.GrantReward(m_type.reward);
            M3Model.instance.m_kPlayer.ForceSave();
        }
    }


    protected virtual M3AttackData GetAttack()
    {
        // An attack that suits the range replaces the current one; without one the current attack stays.
        return m_type.GetAttack(m_range) ?? m_kAttack;
    }

    protected virtual bool BonusAttack()
    {
        // bonusChance is a percentage: 30 succeeds on rolls 0 to 29 out of 0 to 99.
        if (m_kAttack != null && m_kAttack.bonusChance > 0)
        {
            int nRand = UnityEngine.Random.Range(0, 100);
            if (m_kAttack.bonusChance > nRand)
            {
                M3Model.instance.GetCombat().ExecutePowerup(-1, -1, m_kAttack.kBonus);
                return true;
            }
        }
        return false;
    }

    protected virtual void PostAttack()
    {
        // Special arguments are parsed with the invariant culture. Teleport and retreat distances
        // are scaled by 1000 inside their handlers.
        if (m_kAttack.special != string.Empty)
        {
            switch (m_kAttack.special)
            {
                case "teleport":
                    SpecialTeleport(float.Parse(m_kAttack.specialArgs[0], CultureInfo.InvariantCulture));
                    break;
                case "retreat":
                    SpecialRetreat(float.Parse(m_kAttack.specialArgs[0], CultureInfo.InvariantCulture));
                    break;
                case "heal":
                    SpecialHeal(m_kAttack.specialArgs[0], int.Parse(m_kAttack.specialArgs[1]));
                    break;
            }
        }

        // Chains to a follow-up attack, which becomes m_kAttack for the next turn.
        if (m_kAttack.postAttack != string.Empty && m_kAttack.postAttack != null)
            m_kAttack = M3Model.instance.GetAttack(m_kAttack.postAttack);
    }

    protected virtual float ClampAttackRange(float distance)
    {
        // Shortens an approach so it stops at the attack's maximum range. Range 5000, max 3000 and
        // distance 2500 give 5000 - 2500 = 2500, below 3000, so the step becomes 2000 and the mob
        // ends at 3000.
        if (m_kAttack != null && m_range - distance < m_kAttack.dmgMaxRange)
        {
            float newAttackDistance = m_range - m_kAttack.dmgMaxRange;
            return newAttackDistance;
        }
        else
        {
            return distance;
        }
    }


    protected virtual void SpecialTeleport(float range)
    {
        // A positive range moves the mob away from the hero, in the same scale as SetNPCType.
        m_position += (range * 1000);
        eventMove.Dispatch();
        s_bSortDirty = true;
    }

    protected virtual void SpecialRetreat(float distance)
    {
        // Accumulates retreat distance, which UpdateMob then moves off at RETREAT_MULTIPLIER
        // speed.
        m_retreat = (int)(m_retreat + distance * 1000);
    }

    protected virtual void SpecialHeal(string target, int amount)
    {
        // Passes the mob's own current range to HealAll as its range argument.
        m_kCombat.HealAll(amount, m_range);
    }

    protected virtual void SpecialAddCell(string dest, int count)
    {
    }

    protected virtual void SpecialChangeTile(string source, string dest, int count)
    {
    }


    protected virtual void ExecuteSpecial(string[] list)
    {
    }

    public override string ToString()
    {
        return "{ MOB " + this.m_who + "-" + m_position + "}";
    }
}
