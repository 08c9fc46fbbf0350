/*
 * Runs the combat side of a match-3 level. It builds the hero party and a position-ordered list of
 * mobs from the level's battle, sequence and block data. Each frame it advances the party and
 * steps a turn state machine that alternates the player's matching turn with the NPCs' turn.
 * UpdateCombat is the frame entry point: UpdateMobs decides how far the party may advance,
 * UpdateCombatState steps the turn, and UpdateHeroes moves the heroes or pulls the next queued
 * hero attack. Attacks queued from matches are drained by NextAttack and resolved through
 * ProcessImmediate, ExecuteSpecial and the strike handler, and a grid of combat cells keyed by col
 * + row * NUM_COLS tracks tiles laid over the board. The constructor subscribes to model events
 * that Deinit removes, and CreateCombat must run before the turn flow because it creates the
 * heroes, mob list and grid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boo.Lang;
using UnityEngine;
using CyvoRa;

[Serializable]
public class M3Combat
{
    /// <summary>
    /// Level data for this combat. The constructor reads iLimit and diamondMultiplier from it, and
    /// CreateBattleSequence writes iDistance back into this same object, so GetMaxPosition and
    /// GetDistance see the distance built from the battle sequence.
    /// </summary>
    public M3LevelData m_kLevel;

    /// <summary>
    /// Tutorial number in play. Setup methods set 1, 2, 3 or 8, princess levels set 99, and a won
    /// level resets it to 0. BeginPlayerTurn, WaitForPlayerTurn and UpdateHeroes branch on it, and
    /// a value of 1 makes every resource multiplier return 0.
    /// </summary>
    public int m_tutorial;

    public int m_tutorialFlags;

    /// <summary>
    /// When false, ProcessImmediate grants no cake, and because the resource checks are an else-if
    /// chain, a powerup with cake does not fall through to stone or wood. SetupTutorial01 clears
    /// this flag and m_allowWood.
    /// </summary>
    public bool m_allowCake = true;

    public bool m_allowWood = true;

    /// <summary>
    /// Number of active-mob slots that UpdateMobs, GetNPCAttacksThisTurn and KnockbackAll walk, and
    /// the value NPCPick counts m_npcTurn up to. The constructor overwrites this static from model
    /// data, so the value is shared by every instance and outlives it.
    /// </summary>
    [NonSerialized]
    public static int NPC_LIMIT = 10;

    /// <summary>
    /// Number of lanes a mob can stand in. GetOpenSpawnSlot tracks lanes in a four-entry array, so
    /// this must stay at four or less.
    /// </summary>
    [NonSerialized]
    public static int NUM_SLOTS = 3;

    /// <summary>
    /// Factor applied to the frame advance by HeroShift, HeroMove and BackgroundMove whenever the
    /// heroes are not running. UpdateHeroes marks them stopped before easing the shift back, so
    /// that ease uses this value.
    /// </summary>
    [NonSerialized]
    public static float HERO_SPEED = 0.5f;

    /// <summary>
    /// Factor applied to the frame advance while m_heroMoving is running. With the default 1 the
    /// party moves exactly the frame's advance.
    /// </summary>
    [NonSerialized]
    public static float HERO_RUNSPEED = 1f;

    /// <summary>
    /// Hero shift that must build up before running heroes start moving the position and
    /// background. The constructor overwrites it from the model's TransitDistance value.
    /// </summary>
    [NonSerialized]
    public static int HERO_TRANSIT = 3000;

    /// <summary>
    /// Starting position, scaled down by 1000 in CreateCombat: 5000 gives a start at 5.
    /// </summary>
    [NonSerialized]
    public static int INITIAL_SHIFT = 5000;

    /// <summary>
    /// Lets the party keep running while it has no shift and no transit permission, as long as it
    /// is ready to attack. Loaded from model data in the constructor.
    /// </summary>
    [NonSerialized]
    public static bool ALLOW_MOVEMENT_IN_COMBAT = true;

    /// <summary>
    /// The delay constants below are milliseconds. They are loaded into m_combatDelay, and the
    /// frame delta, also in milliseconds, is subtracted until the value goes negative.
    /// </summary>
    [NonSerialized]
    public static int PLAYERCOMBAT_DELAY = 500;

    [NonSerialized]
    public static int PLAYEREND_DELAY = 250;

    [NonSerialized]
    public static int NPCSTART_DELAY = 750;

    [NonSerialized]
    public static int NPCATTACK_DELAY = 250;

    [NonSerialized]
    public static int NPCEND_DELAY = 50;

    /// <summary>
    /// Heal and revive amounts large enough to stand for a full heal. They are passed to AddHealth
    /// by special_heal and special_revive.
    /// </summary>
    [NonSerialized]
    public static int HEAL_FULL = 9999;

    [NonSerialized]
    public static int REVIVE_FULL = 9999;

    /// <summary>
    /// Index into m_mobs of the next mob waiting to be activated. CreateActiveMob reads there and
    /// advances it. InsertActiveMob inserts spawned mobs there and also advances it, so an inserted
    /// mob is not activated a second time.
    /// </summary>
    protected int m_sequenceIndex;

    /// <summary>
    /// Every mob of the current battles in build order, plus mobs inserted by InsertActiveMob.
    /// NextBattle appends to it rather than replacing it.
    /// </summary>
    public List<M3Mob> m_mobs;

    /// <summary>
    /// Slots of mobs currently in play. Entries become null when UpdateMob reports the slot free,
    /// and new mobs fill a null slot or are appended. The list is re-sorted by NpcPositionSort when
    /// M3Mob reports the order dirty.
    /// </summary>
    public List<M3Mob> m_activeMobs;

    /// <summary>
    /// Effects ticked once per player turn by UpdateDots. An entry stays until its UpdateDot call
    /// returns true.
    /// </summary>
    public List<M3DotData> m_dots;

    /// <summary>
    /// Combat cells keyed by col + row * NUM_COLS. A missing key means no cell at that spot.
    /// </summary>
    public Dictionary<int, M3CombatCell> m_grid;

    /// <summary>
    /// Whether gate or boss cells are still on the grid, as last computed by MatchAt through
    /// CheckGridDone. CheckReminders uses it to choose a consumable reminder.
    /// </summary>
    public bool m_gridActive;

    /// <summary>
    /// Count of "start" blocks added by AddMob, sent as the "max" value by NextBattleIndex.
    /// </summary>
    public int iBattles;

    public int iBattleIndex;

    /// <summary>
    /// Cached number of living heroes. It is refreshed only by IsAnyoneAlive and starts at 4.
    /// UpdateCombat stops all updates once it reaches 0, and CheckReminders reads it.
    /// </summary>
    protected int m_iAlive;

    protected int m_iAtMaxHealth;

    /// <summary>
    /// Set by TriggerEnd or the fpfinal special. From then on UpdateHeroes calls EndPlayerMove as
    /// soon as the heroes are ready, which completes the level unless FP mode is still running.
    /// </summary>
    protected bool m_victoryIsOurs;

    /// <summary>
    /// Cleared once enough princess tiles reach the bottom. AllowDeathResponses reports it to other
    /// code.
    /// </summary>
    protected bool m_bAllowResponses = true;

    /// <summary>
    /// Moves left in the current player turn. BeginPlayerTurn sets it to 1, MakePlayerMove takes
    /// one away and AddPlayerMove adds one. EndPlayerMove moves on to the NPC turn once it is zero
    /// or less.
    /// </summary>
    public int m_playerMoves;

    /// <summary>
    /// Set when a strike grants an extra turn, and cleared only when the next round begins.
    /// </summary>
    public bool m_playerExtra;

    /// <summary>
    /// Set by RetryPlayerMove through AddPlayerMove, and cleared by the next MakePlayerMove or
    /// BeginPlayerTurn.
    /// </summary>
    public bool m_playerRetry;

    public M3CombatState m_state = M3CombatState.Start;

    /// <summary>
    /// State to return to when the last nested pause is released. It is only written on the first
    /// PauseCombat, so nested pauses keep the state from before any pause.
    /// </summary>
    protected M3CombatState m_statePrev;

    /// <summary>
    /// Index of the active slot whose NPC acts next. BeginNPCTurn sets it to -1, and UpdateMobs,
    /// the NPCPick step and EndNPCAttack advance it. The NPC turn ends once it reaches NPC_LIMIT.
    /// </summary>
    protected int m_npcTurn;

    /// <summary>
    /// Millisecond countdown for the delay states. The tests use !(value &gt;= 0), so the state
    /// advances once the value goes negative, or if it is NaN.
    /// </summary>
    protected float m_combatDelay;

    /// <summary>
    /// Depth of nested PauseCombat calls. Combat resumes only when ContinueCombat brings it back to
    /// zero, so the two calls must be paired.
    /// </summary>
    protected int m_pauseCount;

    /// <summary>
    /// While true, the NPCPick step stands still, neither advancing m_npcTurn nor ending the NPC
    /// turn.
    /// </summary>
    protected bool m_pauseNPC;

    /// <summary>
    /// Movement mode reported to listeners. UpdateHeroes sets only stopped or running. HeroSpeed
    /// uses the run speed only for running, so every other value moves at HERO_SPEED.
    /// </summary>
    [Serializable]
    public enum HeroMoving
    {
        undefined,

        stopped,

        walking,

        running,

        total
    }

    /// <summary>
    /// Adapts an Action to the ICallable kept in m_stateResumeCallback. Call ignores its arguments
    /// and returns null. MoveComplete uses this to run itself again once ContinueCombat lifts the
    /// last pause.
    /// </summary>
    private sealed class ResumeCallback : ICallable
    {
        private readonly Action m_action;

        public ResumeCallback(Action action)
        {
            m_action = action;
        }

        public object Call(object[] args)
        {
            m_action();
            return null;
        }
    }

    /// <summary>
    /// Party position along the level. It starts at INITIAL_SHIFT / 1000 and grows by HeroMove and
    /// TeleportHero. Mobs receive it each frame, and it is compared with GetMaxPosition plus 4000
    /// to end princess levels.
    /// </summary>
    public float m_position;

    /// <summary>
    /// Build cursor used while mobs are laid out. AddMob advances it by each block's duration, and
    /// CreateBattleSequence stores it, truncated, as the level's iDistance.
    /// </summary>
    public float m_nextPosition;

    /// <summary>
    /// Positions where battles begin, recorded by AddMob for "start" and "loop" blocks, already
    /// multiplied by 1000.
    /// </summary>
    public List<float> m_aBattlePositions;

    /// <summary>
    /// Master switch for UpdateCombat. StartCombat and OnResume set it; OnPause and StopCombat
    /// clear it.
    /// </summary>
    public bool m_active;

    /// <summary>
    /// True while an enemy introduction plays. Hero updates, the dot and buff tick and NextAttack
    /// are all skipped until the end event clears it.
    /// </summary>
    public bool m_intro;

    /// <summary>
    /// Scales the frame delta in UpdateCombat and CinematicAdvance. Set through Speed.
    /// </summary>
    public float m_speedMultiplier = 1f;

    /// <summary>
    /// Base wood multiplier taken from the level's diamondMultiplier. GetWoodMultiplier multiplies
    /// buffs onto it.
    /// </summary>
    public float m_woodMultiplier;

    public M3LevelCon m_con;

    public int m_collectedPrincessTiles;

    /// <summary>
    /// Player rounds begun so far, counted before the round limit is checked.
    /// </summary>
    public int m_iRounds;

    /// <summary>
    /// Maximum number of rounds from the level's iLimit. Zero or less means no limit.
    /// </summary>
    public int m_iRoundsLimit;

    /// <summary>
    /// A fresh random value drawn at the start of every round, exposed through GetRoundsRandom.
    /// </summary>
    public int m_iRoundsRandom;

    /// <summary>
    /// Number of times the player has been asked for a move. It grows on every PlayerStart,
    /// including extra moves within one round.
    /// </summary>
    public int m_iTurns;

    public M3Mob m_mobConstruction;

    public M3Mob m_mobDestruction;

    /// <summary>
    /// Turns of FP mode left; any positive value means FP mode is on. BeginPlayerTurn counts it
    /// down and ends the mode when it reaches zero.
    /// </summary>
    public int m_fpMode;

    /// <summary>
    /// When set, ending FP mode also resets the player's levelFP and levelCake to zero.
    /// </summary>
    public bool m_fpUseCake;

    /// <summary>
    /// Boss state: MatchAt on a bossArea cell makes it VULNERABLE, and BossModeReset at the start
    /// of the next round returns it to ON.
    /// </summary>
    public M3BossMode m_bossMode;

    /// <summary>
    /// Current movement mode. UpdateHeroes compares it with m_heroMovingPrev and sends stop, walk
    /// or run events only when it changes.
    /// </summary>
    public M3Combat.HeroMoving m_heroMoving = M3Combat.HeroMoving.stopped;

    protected M3Combat.HeroMoving m_heroMovingPrev = M3Combat.HeroMoving.stopped;

    /// <summary>
    /// Gate shared by movement and the attack queue. It is cleared when a hero attack begins,
    /// combat pauses or a mob response starts. It is set again when a hero attack ends, an NPC
    /// attack ends outside the NPC turn, or the last pause lifts.
    /// </summary>
    protected bool m_bHeroAttackReady;

    /// <summary>
    /// How far the heroes have stepped ahead of their resting spot. HeroShift keeps it at zero or
    /// more. Once it reaches HERO_TRANSIT, running heroes move the position instead of shifting
    /// further.
    /// </summary>
    public float m_heroShift;

    /// <summary>
    /// Background scroll built up since the last GetBackgroundShift(true). It only goes down while
    /// the party advances.
    /// </summary>
    public float m_backgroundShift;

    public bool m_bCanHeroMove;

    /// <summary>
    /// Normal hero attacks, taken from the front. Attacks marked firstAttack are placed in front of
    /// the others.
    /// </summary>
    public List<M3HeroAttack> attackQueue;

    /// <summary>
    /// Attacks marked lastAttack. They are drained only after attackQueue is empty.
    /// </summary>
    public List<M3HeroAttack> postAttackQueue;

    /// <summary>
    /// Pending mob responses. AcquireNextAttack handles these before any queued hero attack, one
    /// per call.
    /// </summary>
    public List<M3AttackResponse> responseQueue;

    /// <summary>
    /// Heroes built by CreateCombat: indices 0 to 3 are the party, 5 is the princess and 4 stays
    /// null.
    /// </summary>
    public M3Hero[] m_aHero;

    /// <summary>
    /// Party-wide buffs. Their multipliers feed the resource multipliers and every strike, and
    /// UpdateDots drops a buff once its UpdateBuff call returns true.
    /// </summary>
    public List<M3Buff> m_buffs;

    /// <summary>
    /// Consumables on cooldown. BeginPlayerTurn calls Cooldown on each one and drops those for
    /// which it returns true.
    /// </summary>
    public List<M3ConsumableData> m_aConsumables;

    /// <summary>
    /// Grid size, read from model data in PrepareToStart with a default of 7. Cell keys and
    /// neighbour checks use these values, so grid lookups by column and row assume PrepareToStart
    /// has run.
    /// </summary>
    public int NUM_ROWS;

    public int NUM_COLS;

    /// <summary>
    /// Only one deferred action is kept: a second MoveComplete during the same pause replaces the
    /// first.
    /// </summary>
    protected ICallable m_stateResumeCallback;

    /// <summary>
    /// Mob whose attack is in progress. It is set by StartNPCAttack and cleared by EndNPCAttack.
    /// </summary>
    protected M3Mob m_kAttackingNPC;

    /// <summary>
    /// Distance the party may move this frame. UpdateMobs sets it to the frame delta and zeroes it
    /// when a mob blocks progress, and UpdateHeroes reads it.
    /// </summary>
    protected float m_advance;

    /// <summary>
    /// Spawned mobs not yet in position. UpdateHeroes takes no new attack while it is above zero,
    /// so each increment needs a matching SpawnInPosition.
    /// </summary>
    public int m_pendingSpawns;

    /// <summary>
    /// Pre-built mobs per block id, created by CreateSpawners. InsertActiveMob takes from this pool
    /// before it creates a new mob.
    /// </summary>
    public Dictionary<string, Queue<M3Mob>> m_availableSpawnMob;

    protected DebugDuration2 m_debugDuration;

    /// <summary>
    /// Sets up per-level counters and queues and copies tuning values from the model into the
    /// static fields. It does not create heroes, mobs or the grid; CreateCombat does that.
    /// ClearPreviousFPModeItems uses the HIDDEN_FPMODE and CONS04 consumables without a null check,
    /// so both must exist in the model.
    /// </summary>
    public M3Combat(M3Model model, M3LevelData level)
    {
        m_kLevel = level;
        // All four party heroes are assumed alive until IsAnyoneAlive recounts them.
        m_iAlive = 4;
        m_iAtMaxHealth = 4;
        m_gridActive = false;
        m_victoryIsOurs = false;
        m_bAllowResponses = true;
        iBattles = 0;
        iBattleIndex = 0;
        m_state = M3CombatState.Start;
        m_pauseCount = 0;
        m_npcTurn = 0;
        m_active = false;
        m_position = 0f;
        m_speedMultiplier = 1f;
        m_woodMultiplier = level.diamondMultiplier;
        m_bossMode = M3BossMode.OFF;
        m_collectedPrincessTiles = 0;
        m_mobConstruction = null;
        m_mobDestruction = null;
        m_iRounds = 0;
        m_iTurns = 0;
        m_iRoundsRandom = 0;
        // A limit of zero or less turns off the round check in BeginPlayerTurn.
        m_iRoundsLimit = m_kLevel.iLimit;
        m_bCanHeroMove = false;
        attackQueue = new List<M3HeroAttack>();
        postAttackQueue = new List<M3HeroAttack>();
        responseQueue = new List<M3AttackResponse>();
        m_aConsumables = new List<M3ConsumableData>();
        m_availableSpawnMob = new Dictionary<string, Queue<M3Mob>>();
        // The current static value is passed as the default, so a missing key keeps whatever value
        // the static already holds, including one set by an earlier instance.
        NPC_LIMIT = model.GetData("NPCLimit", NPC_LIMIT);
        HERO_SPEED = model.GetData("HeroSpeed", HERO_SPEED);
        HERO_RUNSPEED = model.GetData("HeroRunSpeed", HERO_RUNSPEED);
        HERO_TRANSIT = model.GetData("TransitDistance", HERO_TRANSIT);
        ALLOW_MOVEMENT_IN_COMBAT = model.GetData("AllowMovementInCombat", ALLOW_MOVEMENT_IN_COMBAT);
        // Each handler added here is removed again in Deinit. -= matches on target
        // and method, so the fresh delegate instances there still remove these.
        M3Model.instance.eventPause += OnPause;
        M3Model.instance.eventResume += OnResume;
        M3Model.instance.eventEnemyIntroductionBegin += OnEnemyIntroductionBegin;
        M3Model.instance.eventEnemyIntroductionEnd += OnEnemyIntroductionEnd;
        M3Model.instance.eventHeroAttackBegin += OnHeroAttackBegin;
        M3Model.instance.eventHeroAttackNext += OnHeroAttackEnd;
        M3Model.instance.eventWeaponStrike += OnWeaponStrike;
        M3Model.instance.eventHeroReady += OnIntroductionComplete;
        ClearPreviousFPModeItems();
    }

    /// <summary>
    /// Drops the mob, dot, grid and buff collections and unsubscribes every handler the constructor
    /// added. Nothing that walks those collections, such as UpdateCombat, may run afterwards.
    /// </summary>
    public virtual void Deinit()
    {
        m_mobs = null;
        m_activeMobs = null;
        m_dots = null;
        m_grid = null;
        m_buffs = null;
        M3Model.instance.eventPause -= OnPause;
        M3Model.instance.eventResume -= OnResume;
        M3Model.instance.eventEnemyIntroductionBegin -= OnEnemyIntroductionBegin;
        M3Model.instance.eventEnemyIntroductionEnd -= OnEnemyIntroductionEnd;
        M3Model.instance.eventHeroAttackBegin -= OnHeroAttackBegin;
        M3Model.instance.eventHeroAttackNext -= OnHeroAttackEnd;
        M3Model.instance.eventWeaponStrike -= OnWeaponStrike;
        M3Model.instance.eventHeroReady -= OnIntroductionComplete;
        ClearPreviousFPModeItems();
    }

    /// <summary>
    /// Creates fresh per-level lists, reads the grid size and runs the tutorial and level-type
    /// setup. CreateCombat calls it after building the heroes, which SetupHealth needs.
    /// </summary>
    public virtual void PrepareToStart()
    {
        m_dots = new List<M3DotData>();
        m_activeMobs = new List<M3Mob>();
        m_buffs = new List<M3Buff>();
        m_pauseNPC = false;
        NUM_ROWS = M3Model.instance.GetData("NUM_ROWS", 7);
        NUM_COLS = M3Model.instance.GetData("NUM_COLS", 7);
        m_tutorialFlags = 0;
        // Tutorials 01 to 03 always announce their setup. Tutorials 04 and 08 dispatch only from
        // inside their own setup when their conditions hold. Any other setup string clears
        // tutorial 0 and leaves m_tutorial unchanged.
        switch (m_kLevel.setup)
        {
            case "TUTORIAL01":
                SetupTutorial01();
                {
                    DordaZo.EventAgent eventSetup = M3Model.instance.eventSetup;
                    Hash data = new Hash { { "setup", m_kLevel.setup } };
                    eventSetup.Dispatch(new EventData(data));
                }
                break;
            case "TUTORIAL02":
                SetupTutorial02();
                {
                    DordaZo.EventAgent eventSetup = M3Model.instance.eventSetup;
                    Hash data = new Hash { { "setup", m_kLevel.setup } };
                    eventSetup.Dispatch(new EventData(data));
                }
                break;
            case "TUTORIAL03":
                SetupTutorial03();
                {
                    DordaZo.EventAgent eventSetup = M3Model.instance.eventSetup;
                    Hash data = new Hash { { "setup", m_kLevel.setup } };
                    eventSetup.Dispatch(new EventData(data));
                }
                break;
            case "TUTORIAL04":
                SetupTutorial04();
                break;
            case "TUTORIAL08":
                SetupTutorial08();
                break;
            default:
                M3Model.instance.GetFirstTimeHandler().ClearTutorial(0);
                break;
        }
        // Runs after the tutorial switch, so a princess level ends with m_tutorial set to 99 even
        // if a tutorial setup set another value.
        switch (m_kLevel.iType)
        {
            case M3LevelType.PRINCESS:
                {
                    SetupPrincessLevel();
                    DordaZo.EventAgent eventSetup = M3Model.instance.eventSetup;
                    Hash data = new Hash { { "setup", "PRINCESS_LEVEL" } };
                    eventSetup.Dispatch(new EventData(data));
                    break;
                }
            case M3LevelType.BONUS:
                M3Model.instance.GetFirstTimeHandler().CheckFirstTime("FIRST_BONUS_LEVEL");
                break;
        }
        // A level can start with reduced hero health; see SetupHealth for which values take
        // effect.
        if (m_kLevel.setupHealth != null)
        {
            SetupHealth(m_kLevel.setupHealth);
        }
    }

    /// <summary>
    /// Sets m_tutorial to 99, which matches no tutorial case, so rounds on princess levels go
    /// through CheckReminders.
    /// </summary>
    protected virtual void SetupPrincessLevel()
    {
        m_tutorial = 99;
        M3Model.instance.GetFirstTimeHandler().ClearTutorial(99);
        M3Model.instance.GetFirstTimeHandler().CheckFirstTime("PRINCESS_LEVEL");
    }

    /// <summary>
    /// Applies per-hero starting health to heroes 0 to 3. An entry is used only when it is below
    /// M3Hero.MAX_HEALTH, so a value at or above the cap keeps the hero's current health. The array
    /// must hold at least four entries. For example, { -1, -1, -1, 999 } sets the first three to
    /// -1, and the fourth changes only if 999 is below the cap.
    /// </summary>
    protected virtual void SetupHealth(int[] aHealth)
    {
        if (aHealth[0] < M3Hero.MAX_HEALTH)
        {
            m_aHero[0].m_health = aHealth[0];
        }
        if (aHealth[1] < M3Hero.MAX_HEALTH)
        {
            m_aHero[1].m_health = aHealth[1];
        }
        if (aHealth[2] < M3Hero.MAX_HEALTH)
        {
            m_aHero[2].m_health = aHealth[2];
        }
        if (aHealth[3] < M3Hero.MAX_HEALTH)
        {
            m_aHero[3].m_health = aHealth[3];
        }
    }

    /// <summary>
    /// Turns off cake and wood rewards and shows one opening message. An active boost takes
    /// priority, then any of the four heroes ranked above the level's iMaxRank, and otherwise the
    /// normal start message.
    /// </summary>
    protected virtual void SetupTutorial01()
    {
        m_tutorial = 1;
        m_allowCake = false;
        m_allowWood = false;
        M3Model instance = M3Model.instance;
        instance.GetFirstTimeHandler().ClearTutorial(1);
        int iMaxRank = m_kLevel.iMaxRank;
        if (instance.m_kPlayer.HasBoost())
        {
            M3Model.instance.GetFirstTimeHandler().CheckFirstTime("TUTORIAL_01_NOBOOST");
        }
        else if (instance.GetHeroRank(HeroIndex.HERO_WARRIOR) > iMaxRank || instance.GetHeroRank(HeroIndex.HERO_RANGER) > iMaxRank || instance.GetHeroRank(HeroIndex.HERO_WORKER) > iMaxRank || instance.GetHeroRank(HeroIndex.HERO_PRIEST) > iMaxRank)
        {
            M3Model.instance.GetFirstTimeHandler().CheckFirstTime("TUTORIAL_01_MAXRANK");
        }
        else
        {
            M3Model.instance.GetFirstTimeHandler().CheckFirstTime("TUTORIAL_01_START");
        }
    }

    /// <summary>
    /// Also dispatches eventCake, as StartCombat does, so listeners refresh the cake display.
    /// </summary>
    protected virtual void SetupTutorial02()
    {
        m_tutorial = 2;
        M3Model.instance.GetFirstTimeHandler().ClearTutorial(2);
        M3Model.instance.GetFirstTimeHandler().CheckFirstTime("TUTORIAL_02_START");
        M3Model.instance.eventCake.Dispatch();
    }

    protected virtual void SetupTutorial03()
    {
        m_tutorial = 3;
        M3Model.instance.GetFirstTimeHandler().ClearTutorial(3);
    }

    /// <summary>
    /// Runs only when first-time events are shown, the player owns CONS02 and has not used it, and
    /// the CONS02 first-time check passes. Because &amp;&amp; short-circuits, CheckFirstTime runs
    /// only after the other tests pass. It then sets the party's health through SetupHealth and
    /// sends two CONS02 hints. It does not change m_tutorial.
    /// </summary>
    protected virtual void SetupTutorial04()
    {
        if (M3Model.instance.ShowFirstTimeEvents() && M3Model.instance.HasConsumable("CONS02") && !M3Model.instance.GetFirstTimeHandler().IsCompleted("FIRST_CONS02_USED") && M3Model.instance.GetFirstTimeHandler().CheckFirstTime("FIRST_CONS02"))
        {
            SetupHealth(new int[4] { -1, -1, -1, 999 });
            DordaZo.EventAgent eventSetup = M3Model.instance.eventSetup;
            Hash data = new Hash { 
            {
                "moves",
                new int[2]
                {
                    Match3Board.HINT_CONS02,
                    Match3Board.HINT_CONS02
                }
            } };
            eventSetup.Dispatch(new EventData(data));
        }
    }

    /// <summary>
    /// Runs only when first-time events are shown, the player owns CONS01 and the tower first-time
    /// event is not completed. Setting m_tutorial to 8 matches no tutorial case in BeginPlayerTurn,
    /// so reminders still run.
    /// </summary>
    protected virtual void SetupTutorial08()
    {
        if (M3Model.instance.ShowFirstTimeEvents() && M3Model.instance.HasConsumable("CONS01") && !M3Model.instance.GetFirstTimeHandler().IsCompleted("FIRST_Tower"))
        {
            m_tutorial = 8;
            DordaZo.EventAgent eventSetup = M3Model.instance.eventSetup;
            Hash data = new Hash { 
            {
                "moves",
                new int[2]
                {
                    Match3Board.HINT_CONS01,
                    Match3Board.HINT_CONS01
                }
            } };
            eventSetup.Dispatch(new EventData(data));
        }
    }

    /// <summary>
    /// Enables per-frame updates and resets the advance and move count. The first player turn
    /// starts later, when the heroes first stop and eventHeroReady reaches OnIntroductionComplete.
    /// </summary>
    public virtual void StartCombat()
    {
        m_active = true;
        m_advance = 0f;
        m_playerMoves = 0;
        M3Model.instance.eventCake.Dispatch();
    }

    /// <summary>
    /// Handler for eventHeroReady, which UpdateHeroes sends the first time the heroes stop while
    /// the state is still Start. It begins the first round.
    /// </summary>
    public virtual void OnIntroductionComplete(EventData kEvent)
    {
        BeginPlayerTurn();
    }

    public virtual bool IsPaused()
    {
        return m_pauseCount > 0;
    }

    /// <summary>
    /// The reason argument is not used. Only the first of several nested pauses records the
    /// previous state and disarms the heroes; later ones only raise the count.
    /// </summary>
    public virtual void PauseCombat(M3CombatPauseReason reason)
    {
        if (m_state != M3CombatState.Pause)
        {
            m_statePrev = m_state;
            m_bHeroAttackReady = false;
            SetState(M3CombatState.Pause);
        }
        m_pauseCount++;
    }

    /// <summary>
    /// Each call lowers the pause count, and only the call that brings it to zero resumes. For
    /// example, two pauses followed by one continue leave the count at 1 and combat still paused.
    /// </summary>
    public virtual void ContinueCombat(M3CombatPauseReason reason, HeroIndex iHero)
    {
        if (--m_pauseCount != 0)
        {
            return;
        }
        if (m_state == M3CombatState.Pause)
        {
            // The state is restored before the deferred callback runs, so a deferred MoveComplete
            // sees the state from before the pause rather than Pause.
            SetState(m_statePrev);
            m_bHeroAttackReady = true;
            switch (reason)
            {
                case M3CombatPauseReason.REVIVE:
                    if (m_tutorial == 1)
                    {
                        switch (iHero)
                        {
                            case HeroIndex.HERO_RANGER:
                                M3Model.instance.GetFirstTimeHandler().CheckFirstTime("TUTORIAL_01_RANGER");
                                break;
                            case HeroIndex.HERO_WORKER:
                                M3Model.instance.GetFirstTimeHandler().CheckFirstTime("TUTORIAL_01_WORKER");
                                break;
                        }
                    }
                    break;
                case M3CombatPauseReason.SPAWN:
                    break;
            }
            // The callback is run once and then cleared, so one pause defers at most one
            // MoveComplete.
            if (m_stateResumeCallback != null)
            {
                m_stateResumeCallback.Call(new object[0]);
                m_stateResumeCallback = null;
            }
        }
    }

    public virtual void StartForcedShuffle()
    {
        SetState(M3CombatState.PlayerTurn);
    }

    /// <summary>
    /// Spends one move and enters PlayerTurn. MoveComplete later moves from there into the combat
    /// delay.
    /// </summary>
    public virtual void MakePlayerMove()
    {
        m_playerMoves--;
        m_playerRetry = false;
        SetState(M3CombatState.PlayerTurn);
    }

    public virtual bool IsExtraTurn()
    {
        return m_playerExtra;
    }

    public virtual bool IsRetryTurn()
    {
        return m_playerRetry;
    }

    /// <summary>
    /// Grants one more move in the current turn. extra=true marks it as an extra turn; false marks
    /// it as a retry. The flag stays set until the next round clears it.
    /// </summary>
    public virtual void AddPlayerMove(bool extra)
    {
        if (extra)
        {
            m_playerExtra = true;
        }
        else
        {
            m_playerRetry = true;
        }
        m_playerMoves++;
    }

    /// <summary>
    /// Starts a round. The round is counted first, so the limit test sees the new count: with a
    /// limit of 20, the 21st call fails the level and returns before any state change. Otherwise it
    /// resets the move count, enters PlayerStart, ticks dots and buffs once, resets boss
    /// vulnerability, counts down FP mode and consumable cooldowns, and shows tutorial or reminder
    /// messages.
    /// </summary>
    public virtual void BeginPlayerTurn()
    {
        m_iRounds++;
        m_iRoundsRandom = Mgr<RndMgr>.inst.RandomRangeInt(0, 100);
        M3Model.instance.IncrementStat(M3Stats.ROUNDS, string.Empty, 1);
        if (m_iRoundsLimit > 0 && m_iRounds > m_iRoundsLimit)
        {
            M3Model.instance.FailedLevel();
            return;
        }
        m_playerMoves = 1;
        m_playerExtra = false;
        m_playerRetry = false;
        // PlayerStart is picked up by UpdateCombatState on the next frame, which calls
        // WaitForPlayerTurn.
        SetState(M3CombatState.PlayerStart);
        UpdateDots();
        M3Model.instance.eventCombatRounds.Dispatch();
        BossModeReset();
        // FP mode counts down here. After StartFPMode(3), the next round start leaves 2 and sends
        // an update, the one after leaves 1, and the third reaches 0 and calls EndFPMode.
        if (m_fpMode > 0)
        {
            m_fpMode--;
            if (m_fpMode == 0)
            {
                EndFPMode();
            }
            else
            {
                DordaZo.EventAgent eventFPMode = M3Model.instance.eventFPMode;
                Hash data = new Hash
                {
                    { "event", "update" },
                    { "turns", m_fpMode }
                };
                eventFPMode.Dispatch(new EventData(data));
            }
        }
        M3ConsumableData m3ConsumableData = null;
        // Walks backwards so RemoveAt does not shift entries that have not been visited yet.
        for (int i = m_aConsumables.Count; i > 0; i--)
        {
            m3ConsumableData = m_aConsumables[i - 1];
            if (m3ConsumableData != null && m3ConsumableData.Cooldown())
            {
                m_aConsumables.RemoveAt(i - 1);
            }
        }
        // Tutorial 3 shows nothing at round start, because its checks run in WaitForPlayerTurn
        // instead. Every value other than 1, 2 and 3 goes to the reminders.
        switch (m_tutorial)
        {
            case 1:
                CheckFirstTimeTutorial01();
                break;
            case 2:
                CheckFirstTimeTutorial02();
                break;
            case 3:
                break;
            default:
                CheckReminders();
                break;
        }
    }

    /// <summary>
    /// Shows at most one reminder per round: each test returns as soon as CheckFirstTime reports
    /// true, so the order of the tests is their priority. Because &amp;&amp; short-circuits,
    /// CheckFirstTime runs only when the other conditions of its test hold. The alive count is the
    /// cached m_iAlive.
    /// </summary>
    protected virtual void CheckReminders()
    {
        M3Model instance = M3Model.instance;
        if (instance.m_kPlayer.m_levelFP > 0 && instance.GetFirstTimeHandler().CheckFirstTime("REMINDER_PRINCESS"))
        {
            return;
        }
        // Fires in the last five rounds before the limit. With a limit of 30, round 26 passes
        // because 26 > 25.
        if (m_iRoundsLimit > 0 && m_iRounds > m_iRoundsLimit - 5 && instance.IsConsumableUnlocked("CONS03") && instance.GetFirstTimeHandler().CheckFirstTime("REMINDER_CONS03"))
        {
            return;
        }
        if (m_iAlive <= 2 && instance.IsConsumableUnlocked("CONS02") && instance.GetFirstTimeHandler().CheckFirstTime("REMINDER_CONS02"))
        {
            return;
        }
        // With one hero left, REMINDER_CONS02 above is tried first. This one gets its turn only
        // when that check returns false.
        if (m_iAlive <= 1 && instance.IsConsumableUnlocked("CONS02") && instance.GetFirstTimeHandler().CheckFirstTime("REMINDER_CONS02_1LEFT"))
        {
            return;
        }
        // While the grid still holds gates or boss cells, the reminder depends on whether the
        // destruction mob is a boss.
        if (m_gridActive)
        {
            if (m_mobDestruction != null && m_mobDestruction.m_boss)
            {
                if (instance.IsConsumableUnlocked("CONS04") && instance.GetFirstTimeHandler().CheckFirstTime("REMINDER_CONS04"))
                {
                    return;
                }
            }
            else if (instance.IsConsumableUnlocked("CONS01") && instance.GetFirstTimeHandler().CheckFirstTime("REMINDER_CONS01"))
            {
                return;
            }
        }
        if (m_mobConstruction != null && instance.IsConsumableUnlocked("CONS03") && instance.GetFirstTimeHandler().CheckFirstTime("REMINDER_CONS03_TOWER"))
        {
        }
    }

    protected virtual void CheckFirstTimeTutorial01()
    {
        switch (m_iTurns)
        {
            case 4:
                return;
            case 6:
                return;
            case 10:
                return;
            case 11:
                break;
        }
    }

    /// <summary>
    /// Called at round start, before WaitForPlayerTurn counts the round's first move. The value
    /// seen is therefore the number of moves asked for in earlier rounds; it is 1 at the start of
    /// round two if round one had a single move.
    /// </summary>
    protected virtual void CheckFirstTimeTutorial02()
    {
        switch (m_iTurns)
        {
            case 1:
                M3Model.instance.GetFirstTimeHandler().CheckFirstTime("TUTORIAL_02_PRINCESS");
                break;
            case 2:
                M3Model.instance.GetFirstTimeHandler().CheckFirstTime("TUTORIAL_02_PRINCESS_FULL");
                break;
        }
    }

    /// <summary>
    /// Called from WaitForPlayerTurn after the count is raised, so the first move asked for sees 1.
    /// </summary>
    protected virtual void CheckFirstTimeTutorial03()
    {
        switch (m_iTurns)
        {
            case 1:
                M3Model.instance.GetFirstTimeHandler().CheckFirstTime("TUTORIAL_03_EXTRATURN");
                break;
            case 2:
                M3Model.instance.GetFirstTimeHandler().CheckFirstTime("TUTORIAL_03_FOUR");
                break;
            case 3:
                M3Model.instance.GetFirstTimeHandler().CheckFirstTime("TUTORIAL_03_T");
                break;
            case 4:
                M3Model.instance.GetFirstTimeHandler().CheckFirstTime("TUTORIAL_03_FIVE");
                break;
            case 5:
                M3Model.instance.GetFirstTimeHandler().CheckFirstTime("TUTORIAL_03_SUPER");
                break;
        }
    }

    /// <summary>
    /// Called once each time the state machine passes PlayerStart, which includes extra moves
    /// within a round. That is why m_iTurns counts moves asked for rather than rounds.
    /// </summary>
    public virtual void WaitForPlayerTurn()
    {
        m_iTurns++;
        SetState(M3CombatState.PlayerWaitMatch);
        switch (m_tutorial)
        {
            case 1:
                CheckFirstTimeTutorial01();
                break;
            case 3:
                CheckFirstTimeTutorial03();
                break;
        }
    }

    /// <summary>
    /// Only acts while a move is being processed in PlayerTurn. It returns straight to
    /// PlayerWaitMatch without passing PlayerStart, so m_iTurns does not grow.
    /// </summary>
    public virtual void RetryPlayerMove()
    {
        if (m_state == M3CombatState.PlayerTurn)
        {
            AddPlayerMove(false);
            SetState(M3CombatState.PlayerWaitMatch);
        }
    }

    /// <summary>
    /// Every transition is announced with the new state, the previous state and the moves left. The
    /// event is sent even when the state does not actually change.
    /// </summary>
    protected virtual void SetState(M3CombatState state)
    {
        M3CombatState kLastState = m_state;
        m_state = state;
        M3Model.instance.eventCombatState.Dispatch(new M3CombatStateEvent(m_state, kLastState, m_playerMoves));
    }

    public virtual void SetEnd()
    {
        SetState(M3CombatState.End);
    }

    public virtual bool IsEnd()
    {
        return m_state == M3CombatState.End;
    }

    /// <summary>
    /// Called when the board has finished resolving a move, and its effect depends on the state. A
    /// player move starts the combat delay, an NPC move ends that NPC's bonus attack, and during a
    /// pause the call is stored for ContinueCombat. While waiting for a match, the current state is
    /// sent again with itself as the previous state.
    /// </summary>
    public virtual void MoveComplete()
    {
        if (m_state == M3CombatState.PlayerTurn)
        {
            m_combatDelay = PLAYERCOMBAT_DELAY;
            SetState(M3CombatState.PlayerDelay);
        }
        else if (m_state == M3CombatState.NPCTurn)
        {
            EndNPCBonusAttack();
        }
        else if (m_state == M3CombatState.Pause)
        {
            m_stateResumeCallback = new ResumeCallback(MoveComplete);
        }
        else if (m_state == M3CombatState.PlayerWaitMatch)
        {

            M3Model.instance.eventCombatState.Dispatch(new M3CombatStateEvent(m_state, M3CombatState.PlayerWaitMatch, m_playerMoves));
        }
    }

    /// <summary>
    /// No timer leaves PlayerCombat. It ends when AcquireNextAttack finds nothing left and calls
    /// EndPlayerMove.
    /// </summary>
    public virtual void BeginPlayerCombat()
    {
        SetState(M3CombatState.PlayerCombat);
    }

    /// <summary>
    /// The order of the tests matters. While FP mode is on, the call only ends FP mode, and a later
    /// call reaches the other branches. A won level resets the tutorial, ends combat and completes
    /// the level. Otherwise the turn passes to the NPCs when no moves are left, or the player gets
    /// another move.
    /// </summary>
    public virtual void EndPlayerMove()
    {
        if (m_fpMode > 0)
        {
            EndFPMode();
        }
        else if (m_victoryIsOurs)
        {
            m_tutorial = 0;
            SetState(M3CombatState.End);
            M3Model.instance.CompletedLevel();
        }
        else if (m_playerMoves <= 0)
        {
            SetState(M3CombatState.PlayerEnd);
            m_combatDelay = PLAYEREND_DELAY;
        }
        else
        {
            SetState(M3CombatState.PlayerStart);
        }
    }

    /// <summary>
    /// Starting at -1 means the first NPCPick step raises it to 0. Ice cells melt before any NPC
    /// acts.
    /// </summary>
    public virtual void BeginNPCTurn()
    {
        m_npcTurn = -1;
        SetState(M3CombatState.NPCStart);
        MeltIce();
    }

    public virtual M3Mob GetAttackingNPC()
    {
        return m_kAttackingNPC;
    }

    /// <summary>
    /// NPCTurn has no timer; it waits for EndNPCAttack.
    /// </summary>
    public virtual void StartNPCAttack(M3Mob mob)
    {
        m_kAttackingNPC = mob;
        SetState(M3CombatState.NPCTurn);
    }

    /// <summary>
    /// In the NPC turn, this moves on to the next slot after a short delay. An attack that finishes
    /// outside the NPC turn instead re-arms the heroes. The attacker is cleared in both cases.
    /// </summary>
    public virtual void EndNPCAttack()
    {
        if (m_state == M3CombatState.NPCTurn)
        {
            SetState(M3CombatState.NPCDelay);
            m_combatDelay = NPCATTACK_DELAY;
            m_npcTurn++;
        }
        else
        {
            m_bHeroAttackReady = true;
        }
        m_kAttackingNPC = null;
    }

    /// <summary>
    /// Called when a bonus effect ends, from MoveComplete during the NPC turn and at the end of the
    /// add-cell, ice and stun specials. It does nothing if no NPC is attacking.
    /// </summary>
    public virtual void EndNPCBonusAttack()
    {
        if (m_kAttackingNPC != null)
        {
            m_kAttackingNPC.EndBonusAttack();
        }
    }

    /// <summary>
    /// The end delay starts here. The first-death message is offered if any of the four party
    /// heroes is dead.
    /// </summary>
    public virtual void EndNPCTurn()
    {
        m_combatDelay = NPCEND_DELAY;
        SetState(M3CombatState.NPCEnd);
        if (m_aHero[3].IsDead() || m_aHero[2].IsDead() || m_aHero[1].IsDead() || m_aHero[0].IsDead())
        {
            M3Model.instance.GetFirstTimeHandler().CheckFirstTime("FIRST_DEATH");
        }
    }

    /// <summary>
    /// FP turns are the level base plus fpTurnsAdd for every level above 1, plus the player's
    /// fpAttacks. For example, fpTurns 3, fpTurnsAdd 2, levelFP 3 and fpAttacks 1 give 3 + 2 * 2 +
    /// 1 = 8. A levelFP of 0 or less takes the second path and subtracts fpTurnsAdd.
    /// </summary>
    public virtual int GetFPTurns()
    {
        int levelFP = M3Model.instance.m_kPlayer.m_levelFP;
        int turns;
        if (levelFP == 1)
        {
            turns = m_kLevel.fpTurns;
            return turns + M3Model.instance.m_kPlayer.m_fpAttacks;
        }
        turns = m_kLevel.fpTurns;
        turns += (levelFP - 1) * m_kLevel.fpTurnsAdd;
        return turns + M3Model.instance.m_kPlayer.m_fpAttacks;
    }

    /// <summary>
    /// Weekly levels scale the FP attack by the level's NPC multiplier. The number after the first
    /// six characters is parsed (1 if it is not a number), multiplied, rounded up and clamped to
    /// 1..8. For example, 3 with a multiplier of 1.5 gives 4.5, rounded to 5, so "fpcake5" is
    /// returned. fpAttack must be at least six characters long for Substring(6). Other levels use
    /// the player's own FP attack.
    /// </summary>
    public virtual string GetFPAttack()
    {
        if (m_kLevel.bWeekly && m_kLevel.fpAttack != string.Empty)
        {
            int fpLevel = OlMathUtils.TryParse(m_kLevel.fpAttack.Substring(6), 1);
            int scaledLevel = (int)Mathf.Ceil((float)fpLevel * m_kLevel.npcMultiplier);
            scaledLevel = Mathf.Max(1, Mathf.Min(8, scaledLevel));
            DebugInternal.LogWarning("GetFPAttack ... " + fpLevel + " -> " + scaledLevel);
            return "fpcake" + scaledLevel;
        }
        DebugInternal.LogWarning("GetFPAttack ... using player " + M3Model.instance.m_kPlayer.m_sFPAttack);
        return M3Model.instance.m_kPlayer.m_sFPAttack;
    }

    /// <summary>
    /// Sets the turn count and announces the start. When the cake is used, the hidden FP consumable
    /// is emptied so it cannot be used again.
    /// </summary>
    public virtual void StartFPMode(int turns, bool usecake)
    {
        M3Model instance = M3Model.instance;
        m_fpMode = turns;
        m_fpUseCake = usecake;
        DordaZo.EventAgent eventFPMode = instance.eventFPMode;
        Hash data = new Hash
        {
            { "event", "start" },
            { "turns", m_fpMode }
        };
        eventFPMode.Dispatch(new EventData(data));
        if (usecake)
        {
            M3ConsumableData consumableByName = instance.GetConsumableByName("HIDDEN_FPMODE");
            consumableByName.m_iCount = 0;
        }
    }

    /// <summary>
    /// Ends FP mode and announces it with zero turns. A cake-driven run also resets the player's FP
    /// level and cake and refreshes the cake display.
    /// </summary>
    public virtual void EndFPMode()
    {
        if (m_fpUseCake)
        {
            M3Model.instance.m_kPlayer.m_levelFP = 0;
            M3Model.instance.m_kPlayer.m_levelCake = 0;
            M3Model.instance.eventCake.Dispatch();
        }
        m_fpMode = 0;
        DordaZo.EventAgent eventFPMode = M3Model.instance.eventFPMode;
        Hash data = new Hash
        {
            { "event", "end" },
            { "turns", m_fpMode }
        };
        eventFPMode.Dispatch(new EventData(data));
        if (m_tutorial == 2)
        {
            M3Model.instance.GetFirstTimeHandler().CheckFirstTime("TUTORIAL_02_PRINCESS_END");
        }
    }

    public virtual void FPModeReady()
    {
        DordaZo.EventAgent eventFPMode = M3Model.instance.eventFPMode;
        Hash hash = new Hash();
        hash.Add("event", "ready");
        hash.Add("turns", 0);
        eventFPMode.Dispatch(new EventData(hash));
    }

    /// <summary>
    /// Empties the hidden FP consumable and resets the CONS04 cooldown. It runs at both
    /// construction and Deinit, so neither item carries FP state into or out of a level.
    /// </summary>
    public virtual void ClearPreviousFPModeItems()
    {
        M3Model instance = M3Model.instance;
        M3ConsumableData consumableByName = instance.GetConsumableByName("HIDDEN_FPMODE");
        consumableByName.m_iCount = 0;
        consumableByName = instance.GetConsumableByName("CONS04");
        consumableByName.ResetCooldown();
    }

    /// <summary>
    /// Raises the player's FP level and the hidden FP consumable count by one each. The "available"
    /// value is read after the increment, so it already includes this unlock.
    /// </summary>
    public virtual void UnlockFPMode()
    {
        M3Model instance = M3Model.instance;
        instance.m_kPlayer.m_levelFP++;
        DordaZo.EventAgent eventFPMode = instance.eventFPMode;
        Hash hash = new Hash();
        hash.Add("event", "unlock");
        hash.Add("turns", m_fpMode);
        hash.Add("available", GetAvailableFPModes());
        eventFPMode.Dispatch(new EventData(hash));
        M3ConsumableData consumableByName = instance.GetConsumableByName("HIDDEN_FPMODE");
        consumableByName.m_iCount++;
        instance.eventConsumable.Dispatch(new M3ConsumableEvent(M3ConsumableEvent.EVENT_UPDATE, consumableByName));
    }

    public virtual int GetAvailableFPModes()
    {
        return M3Model.instance.m_kPlayer.m_levelFP;
    }

    public virtual bool IsFPMode()
    {
        return m_fpMode > 0;
    }

    /// <summary>
    /// Turns boss mode on, announces it and switches to the boss music.
    /// </summary>
    public virtual void StartBossMode()
    {
        m_bossMode = M3BossMode.ON;
        DordaZo.EventAgent eventBossMode = M3Model.instance.eventBossMode;
        Hash hash = new Hash();
        hash.Add("event", "start");
        eventBossMode.Dispatch(new EventData(hash));
        Mgr<SoundMgr>.inst.PlayMusic("Boss", true);
    }

    /// <summary>
    /// Turns boss mode off and announces it; the music is not changed here.
    /// </summary>
    public virtual void StopBossMode()
    {
        m_bossMode = M3BossMode.OFF;
        DordaZo.EventAgent eventBossMode = M3Model.instance.eventBossMode;
        Hash hash = new Hash();
        hash.Add("event", "stop");
        eventBossMode.Dispatch(new EventData(hash));
    }

    /// <summary>
    /// Called at each round start. A boss left vulnerable by a bossArea match goes back to ON for
    /// the new round.
    /// </summary>
    public virtual void BossModeReset()
    {
        if (m_bossMode == M3BossMode.VULNERABLE)
        {
            m_bossMode = M3BossMode.ON;
            DordaZo.EventAgent eventBossMode = M3Model.instance.eventBossMode;
            Hash hash = new Hash();
            hash.Add("event", "invulnerable");
            eventBossMode.Dispatch(new EventData(hash));
        }
    }

    public virtual M3BossMode GetBossMode()
    {
        return m_bossMode;
    }

    /// <summary>
    /// Whole-game pause, separate from PauseCombat. Time scale 0 is pushed here and popped in
    /// OnResume, so pause and resume events must come in pairs to keep the time-scale stack
    /// balanced.
    /// </summary>
    protected virtual void OnPause(EventData kEvent)
    {
        m_active = false;
        Mgr<SoundMgr>.inst.pause = true;
        Mgr<PerformanceMgr>.inst.PushTimeScale(0f);
    }

    protected virtual void OnResume(EventData kEvent)
    {
        m_active = true;
        Mgr<SoundMgr>.inst.pause = false;
        Mgr<PerformanceMgr>.inst.PopTimeScale();
    }

    protected virtual void OnEnemyIntroductionBegin(EventData kEvent)
    {
        m_intro = true;
    }

    protected virtual void OnEnemyIntroductionEnd(EventData kEvent)
    {
        m_intro = false;
    }

    /// <summary>
    /// Records the travelled distance, truncated to an int, and removes the mobs. StartCoroutine
    /// runs the job up to its first yield before returning, so the job has already captured the old
    /// list when the next line replaces it.
    /// </summary>
    public virtual void StopCombat()
    {
        M3Model.instance.IncrementStat(M3Stats.DISTANCE, string.Empty, (int)m_position);
        BootMgr.inst.StartCoroutine(JobStopCombat());
        m_activeMobs = new List<M3Mob>();
        m_active = false;
    }

    /// <summary>
    /// Destroys the captured mobs one per frame, waiting a frame before each, so removal is spread
    /// out instead of happening in one frame.
    /// </summary>
    protected virtual IEnumerator JobStopCombat()
    {
        List<M3Mob> listMobs = m_activeMobs;
        int ii = 0;
        while (ii < listMobs.Count)
        {
            yield return null;
            M3Mob mob = listMobs[ii];
            if (mob != null)
            {
                mob.Destroy();
            }
            ii++;
        }
    }

    /// <summary>
    /// Lays out starting cells, where the array position is the grid key. A key that already holds
    /// a non-empty cell is kept, so backings only fill free or empty spots. GetCell is expected to
    /// return a cell for every entry.
    /// </summary>
    public virtual void CreateBackings(string[] tileBackings)
    {
        int cellIndex = 0;
        for (int length = tileBackings.Length; cellIndex < length; cellIndex++)
        {
            M3CellData cell = M3Model.instance.GetCell(tileBackings[cellIndex]);
            if (!m_grid.ContainsKey(cellIndex) || m_grid[cellIndex].IsEmpty())
            {
                M3CombatCell kValue = new M3CombatCell(cell.sId, cell, cell.sTileType, cellIndex);
                m_grid[cellIndex] = kValue;
            }
        }
    }

    /// <summary>
    /// The mob argument is not used; the call only allows the heroes to move.
    /// </summary>
    public virtual void StartTransit(M3Mob mob)
    {
        CanMove(true);
    }

    public virtual void TeleportHero(float position)
    {
        m_position = position;
    }

    public virtual void CanMove(bool bMove)
    {
        m_bCanHeroMove = bMove;
    }

    public virtual void Speed(float value)
    {
        m_speedMultiplier = value;
    }

    public virtual string GetUnlockList()
    {
        return m_kLevel.unlock;
    }

    public virtual M3LevelData GetLevel()
    {
        return m_kLevel;
    }

    /// <summary>
    /// Counts a princess tile that reached the bottom. When the count reaches the level's
    /// requirement, mob death responses stop and the "fpstart" match data runs through
    /// ExecutePowerup. Because the test is &gt;=, every later tile runs it again.
    /// </summary>
    public virtual void PrincessTileAtBottom()
    {
        m_collectedPrincessTiles++;
        if (m_collectedPrincessTiles >= m_kLevel.requiredPrincessTiles)
        {
            m_bAllowResponses = false;
            ExecutePowerup(-1, -1, M3Model.instance.GetMatch("fpstart"));
        }
    }

    /// <summary>
    /// Records the mob whose presence CheckReminders checks when it chooses a reminder. A null mob
    /// clears it without touching the spawn count.
    /// </summary>
    public virtual void SetDestruction(M3Mob mob)
    {
        m_mobDestruction = mob;
        if (mob != null)
        {
            if (!mob.m_boss)
            {
                // A non-boss mob that is set as the destruction mob counts as a pending spawn
                // until its spawner is done. Heroes wait for it to be in position.
                m_pendingSpawns++;
            }
        }
    }

    public virtual void SetConstruction(M3Mob mob)
    {
        m_mobConstruction = mob;
    }

    public virtual void ConstructionTileAtBottom()
    {
        if (m_mobConstruction != null)
        {
            m_mobConstruction.ConstructionTileAtBottom();
        }
    }

    public virtual int GetPrincessTilesCollected()
    {
        return m_collectedPrincessTiles;
    }

    /// <summary>
    /// Product of all party buffs' cake multipliers. It is 1 with no buffs and 0 in tutorial 1. For
    /// example, buffs of 2 and 1.5 give 3.
    /// </summary>
    public virtual float GetCakeMultiplier()
    {
        if (m_tutorial == 1)
        {
            return 0f;
        }
        int count = m_buffs.Count;
        float result = 1f;
        for (int i = 0; i < count; i++)
        {
            M3Buff m3Buff = m_buffs[i];
            result *= m3Buff.m_cakeMultiplier;
        }
        return result;
    }

    /// <summary>
    /// Same rule as GetCakeMultiplier, using each buff's stone multiplier.
    /// </summary>
    public virtual float GetStoneMultiplier()
    {
        if (m_tutorial == 1)
        {
            return 0f;
        }
        int count = m_buffs.Count;
        float result = 1f;
        for (int i = 0; i < count; i++)
        {
            M3Buff m3Buff = m_buffs[i];
            result *= m3Buff.m_stoneMultiplier;
        }
        return result;
    }

    /// <summary>
    /// Starts from the level's wood multiplier instead of 1. A level value of 2 with one 1.5 buff
    /// gives 3, and tutorial 1 gives 0.
    /// </summary>
    public virtual float GetWoodMultiplier()
    {
        if (m_tutorial == 1)
        {
            return 0f;
        }
        int count = m_buffs.Count;
        float result = m_woodMultiplier;
        for (int i = 0; i < count; i++)
        {
            M3Buff m3Buff = m_buffs[i];
            result *= m3Buff.m_woodMultiplier;
        }
        return result;
    }

    /// <summary>
    /// Frame entry point. It does nothing when combat is inactive or the cached alive count is
    /// zero. Mobs update before the state machine, and both before the heroes, because UpdateMobs
    /// sets m_advance, which UpdateHeroes uses.
    /// </summary>
    public virtual void UpdateCombat()
    {
        if (m_iAlive <= 0 || !m_active)
        {
            return;
        }
        // Princess levels end once the party passes the level end by more than 4000. With
        // iDistance 20 the limit is 20000, so TriggerEnd fires at a position above 24000.
        if (!m_victoryIsOurs && m_position > GetMaxPosition() + 4000 && m_kLevel.requiredPrincessTiles > 0)
        {
            TriggerEnd();
        }
        else if (!IsPaused() && m_state != M3CombatState.End)
        {
            // The delta is in milliseconds and never below 1: a 0.0167 s frame gives 16.7, while a
            // zero delta, as under a time scale of 0, becomes 1.
            float delta = Mathf.Max(1f, Time.deltaTime * 1000f);
            delta *= m_speedMultiplier;
            UpdateMobs(delta);
            UpdateCombatState(delta);
            // The cached alive count is checked again before the heroes update.
            if (m_iAlive > 0)
            {
                UpdateHeroes(delta);
            }
        }
    }

    /// <summary>
    /// Ticks every dot and buff by one turn's worth (1000). It is called once per round and skipped
    /// during an enemy introduction. Loops run backwards so removals do not skip entries. Expiring
    /// buffs send the DONE event that ExecuteSpecial held back when they were applied.
    /// </summary>
    protected virtual void UpdateDots()
    {
        if (m_intro)
        {
            return;
        }
        int count = m_dots.Count;
        for (int i = count - 1; i >= 0; i--)
        {
            M3DotData m3DotData = m_dots[i];
            if (m3DotData.UpdateDot(1000))
            {
                m_dots.RemoveAt(i);
            }
        }
        count = m_buffs.Count;
        for (int i = count - 1; i >= 0; i--)
        {
            M3Buff m3Buff = m_buffs[i];
            if (m3Buff.UpdateBuff(1000))
            {
                M3Model.instance.eventConsumable.Dispatch(new M3ConsumableEvent(M3ConsumableEvent.EVENT_DONE, m3Buff.m_kItem));
                m_buffs.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Counts the mobs in the first NPC_LIMIT slots whose WillAttack returns true. Empty slots and
    /// slots past the end of the list count as none.
    /// </summary>
    public virtual int GetNPCAttacksThisTurn()
    {
        int attackCount = 0;
        M3Mob m3Mob = null;
        for (int i = 0; i < NPC_LIMIT; i++)
        {
            m3Mob = null;
            if (i < m_activeMobs.Count)
            {
                m3Mob = m_activeMobs[i];
            }
            if (m3Mob != null && m3Mob.WillAttack())
            {
                attackCount++;
            }
        }
        return attackCount;
    }

    /// <summary>
    /// Updates each live mob in slot order and frees slots its UpdateMob reports done. Free slots
    /// receive at most one new mob per frame, so mobs join one at a time. A blocking mob stops the
    /// party this frame, and a mob that stops processing leaves later slots un-updated until the
    /// next frame.
    /// </summary>
    protected virtual void UpdateMobs(float delta)
    {
        M3Mob m3Mob = null;
        float positionDelta = (m_advance = delta);
        int newMobCount = 0;
        for (int activeIndex = 0; activeIndex < NPC_LIMIT; activeIndex++)
        {
            m3Mob = null;
            bool isSlotFree = true;
            if (activeIndex < m_activeMobs.Count)
            {
                m3Mob = m_activeMobs[activeIndex];
                if (m3Mob != null)
                {
                    isSlotFree = m3Mob.UpdateMob(activeIndex, delta, m_position, positionDelta, m_state, m_npcTurn);
                    if (isSlotFree)
                    {
                        m_activeMobs[activeIndex] = null;
                    }
                }
                // While the state stays NPCPick during this pass, reaching the acting slot moves
                // the turn on, so m_npcTurn can pass several slots in one frame.
                if (m_state == M3CombatState.NPCPick && activeIndex == m_npcTurn)
                {
                    m_npcTurn++;
                }
            }
            if (isSlotFree)
            {
                // The count goes up even when CreateActiveMob finds no mob, so only one activation
                // is tried per frame.
                if (newMobCount < 1)
                {
                    CreateActiveMob(activeIndex);
                    newMobCount++;
                }
                continue;
            }
            // The mob is non-null here, because a slot is only kept when a live mob returned false
            // from UpdateMob.
            if (m3Mob.IsBlockingProgress(m_position))
            {
                m_advance = 0f;
            }
            if (m3Mob.StopProcessing())
            {
                break;
            }
        }
        if (M3Mob.IsSortDirty())
        {
            m_activeMobs.Sort(NpcPositionSort);
        }
    }

    public virtual void PauseNPC(bool state)
    {
        m_pauseNPC = state;
    }

    /// <summary>
    /// Steps the turn once per frame. The flow is PlayerStart, PlayerWaitMatch, PlayerTurn,
    /// PlayerDelay, PlayerCombat, PlayerEnd, NPCStart, NPCPick with NPCTurn and NPCDelay for each
    /// attacker, NPCEnd, and back to BeginPlayerTurn. The blue-bar checks add extra delay states.
    /// PlayerWaitMatch, PlayerTurn, PlayerCombat, NPCTurn and Pause wait for outside calls.
    /// </summary>
    protected virtual void UpdateCombatState(float delta)
    {
        M3CombatState state = m_state;
        switch (state)
        {
            case M3CombatState.PlayerStart:
                WaitForPlayerTurn();
                break;
            case M3CombatState.PlayerTurn:
                // The hide request is sent again on every frame spent in PlayerTurn.
                M3Model.instance.eventHideFirstTime.Dispatch();
                break;
            case M3CombatState.PlayerDelay:
                m_combatDelay -= delta;
                // Delays run out on the first frame that takes them below zero. With
                // PLAYERCOMBAT_DELAY 500 and 16 ms frames, 31 frames leave 4 and the 32nd frame
                // reaches -12 and begins combat.
                if (!(m_combatDelay >= 0f))
                {
                    BeginPlayerCombat();
                }
                break;
            case M3CombatState.PlayerCombat:
                break;
            case M3CombatState.PlayerEnd:
                m_combatDelay -= delta;
                if (!(m_combatDelay >= 0f))
                {
                    BeginNPCTurn();
                }
                break;
            case M3CombatState.NPCStart:
                if (M3Model.instance.ShowBlueBar())
                {
                    m_combatDelay = NPCSTART_DELAY;
                    SetState(M3CombatState.NPCStartDelay);
                }
                else
                {
                    SetState(M3CombatState.NPCUpdateNextAction);
                }
                break;
            case M3CombatState.NPCStartDelay:
                m_combatDelay -= delta;
                if (!(m_combatDelay >= 0f))
                {
                    SetState(M3CombatState.NPCUpdateNextAction);
                }
                break;
            case M3CombatState.NPCUpdateNextAction:
                if (M3Model.instance.ShowBlueBar())
                {
                    SetState(M3CombatState.NPCUpdateDelay);
                    m_combatDelay = NPCATTACK_DELAY;
                }
                else
                {
                    SetState(M3CombatState.NPCPick);
                }
                if (m_tutorial == 1)
                {
                    M3Model.instance.GetFirstTimeHandler().CheckFirstTime("TUTORIAL_01_ENEMY");
                }
                break;
            case M3CombatState.NPCPick:
                if (m_pauseNPC)
                {
                    break;
                }
                // Picks continue until the index reaches NPC_LIMIT, so the NPC turn ends after
                // every slot has had its chance.
                if (m_npcTurn >= NPC_LIMIT)
                {
                    EndNPCTurn();
                }
                else
                {
                    m_npcTurn++;
                }
                break;
            case M3CombatState.NPCTurn:
                break;
            case M3CombatState.NPCDelay:
                m_combatDelay -= delta;
                if (!(m_combatDelay >= 0f))
                {
                    SetState(M3CombatState.NPCPick);
                }
                break;
            case M3CombatState.NPCUpdateDelay:
                m_combatDelay -= delta;
                if (!(m_combatDelay >= 0f))
                {
                    SetState(M3CombatState.NPCPick);
                }
                break;
            case M3CombatState.NPCEnd:
                m_combatDelay -= delta;
                if (!(m_combatDelay >= 0f))
                {
                    BeginPlayerTurn();
                }
                break;
            case M3CombatState.Pause:
                break;
        }
    }

    /// <summary>
    /// Updates living heroes, then moves the party or pulls the next attack, then announces changes
    /// of movement mode. While the party may advance, running heroes first build up a shift, and
    /// from HERO_TRANSIT onward they move the position and background together. While a mob blocks,
    /// the shift drops back and queued attacks are taken once no spawns are pending.
    /// </summary>
    protected virtual void UpdateHeroes(float delta)
    {
        if (!m_intro)
        {
            // Each of heroes 0 to 3 updates only while the model reports positive health for it;
            // the princess at index 5 is not updated here.
            for (int i = 0;i < 4;i++)
            {
                if (M3Model.instance.GetHealth((HeroIndex)i) > 0)
                {
                    m_aHero[i].UpdateCombat((int)delta);
                }
            }
        }
        if (m_victoryIsOurs)
        {
            if (m_bHeroAttackReady)
            {
                EndPlayerMove();
            }
        }
        else if (m_advance > 0f)
        {
            if (m_bCanHeroMove && m_bHeroAttackReady)
            {
                // At run speed 1 with 16 ms frames, the shift grows by 16 per frame, so the
                // default 3000 is reached on frame 188 (3008).
                if (m_heroShift >= HERO_TRANSIT)
                {
                    m_heroMoving = M3Combat.HeroMoving.running;
                    HeroMove(m_advance);
                    BackgroundMove(m_advance);
                }
                else
                {
                    m_heroMoving = M3Combat.HeroMoving.running;
                    HeroShift(m_advance);
                }
            }
            else if (m_heroShift > 0f)
            {
                m_heroMoving = M3Combat.HeroMoving.stopped;
                HeroShift(0f - m_advance);
                BackgroundMove(m_advance);
                HeroMove(m_advance);
            }
            else if (ALLOW_MOVEMENT_IN_COMBAT && m_bHeroAttackReady)
            {
                m_heroMoving = M3Combat.HeroMoving.running;
                HeroMove(m_advance);
                BackgroundMove(m_advance);
            }
        }
        else
        {
            if (m_heroShift > 0f)
            {
                // With progress blocked, a zero advance drops the shift straight to zero instead
                // of easing it.
                if (m_advance == 0f)
                {
                    m_heroShift = 0f;
                }
                else
                {
                    HeroShift(0f - m_advance);
                    BackgroundMove(m_advance);
                    HeroMove(m_advance);
                }
            }
            else if (m_bHeroAttackReady && m_pendingSpawns == 0)
            {
                NextAttack(false);
            }
            m_heroMoving = M3Combat.HeroMoving.stopped;
        }
        // Events below fire only on a change of mode, so a constant mode sends nothing each frame.
        if (m_heroMoving == m_heroMovingPrev)
        {
            return;
        }
        switch (m_heroMoving)
        {
            case M3Combat.HeroMoving.stopped:
                M3Model.instance.eventHeroStop.Dispatch();
                // The first stop during Start announces that the heroes are ready, which begins
                // the first round through OnIntroductionComplete.
                if (m_state == M3CombatState.Start)
                {
                    M3Model.instance.eventHeroReady.Dispatch();
                }
                // During tutorial 1, certain move counts introduce the next hero when the party
                // stops. The break also skips the consumable check below.
                if (m_tutorial == 1)
                {
                    switch (m_iTurns)
                    {
                        case 0:
                            M3Model.instance.GetFirstTimeHandler().CheckFirstTime("TUTORIAL_01_RED");
                            break;
                        case 3:
                            M3Model.instance.IntroduceHero(HeroIndex.HERO_RANGER);
                            M3Model.instance.GetFirstTimeHandler().CheckFirstTime("TUTORIAL_01_RANGER");
                            break;
                        case 5:
                            M3Model.instance.IntroduceHero(HeroIndex.HERO_WORKER);
                            M3Model.instance.GetFirstTimeHandler().CheckFirstTime("TUTORIAL_01_WORKER");
                            break;
                        case 9:
                            M3Model.instance.IntroduceHero(HeroIndex.HERO_PRIEST);
                            M3Model.instance.GetFirstTimeHandler().CheckFirstTime("TUTORIAL_01_PRIEST");
                            break;
                    }
                    break;
                }
                // Outside tutorial 1, consumable first-time messages are checked only before the
                // first move of the level.
                if (m_iTurns < 1)
                {
                    M3Model.instance.CheckConsumableFirstTime();
                }
                break;
            case M3Combat.HeroMoving.walking:
                M3Model.instance.eventHeroWalk.Dispatch();
                break;
            case M3Combat.HeroMoving.running:
                M3Model.instance.eventHeroRun.Dispatch();
                break;
        }
        m_heroMovingPrev = m_heroMoving;
    }

    /// <summary>
    /// Marks the level won and stops the heroes. The previous mode is set as well so UpdateHeroes
    /// does not send a second stop event.
    /// </summary>
    public virtual void TriggerEnd()
    {
        m_victoryIsOurs = true;
        m_heroMoving = M3Combat.HeroMoving.stopped;
        m_heroMovingPrev = m_heroMoving;
        M3Model.instance.eventHeroStop.Dispatch();
    }

    protected virtual float HeroSpeed()
    {
        return (m_heroMoving == M3Combat.HeroMoving.running) ? HERO_RUNSPEED : HERO_SPEED;
    }

    /// <summary>
    /// Moves the hero shift by the scaled advance, never below zero, so a negative advance eases
    /// heroes back until the shift reaches 0.
    /// </summary>
    protected virtual void HeroShift(float advance)
    {
        advance *= HeroSpeed();
        m_heroShift = Mathf.Max(0f, m_heroShift + advance);
        M3Model.instance.eventMove.Dispatch();
    }

    /// <summary>
    /// Moves the party directly by raw frame time. It skips the pause, state, blocking and 1 ms
    /// floor used by UpdateCombat.
    /// </summary>
    public virtual void CinematicAdvance()
    {
        float advance = Time.deltaTime * 1000f * m_speedMultiplier;
        m_heroMoving = M3Combat.HeroMoving.running;
        HeroMove(advance);
        BackgroundMove(advance);
    }

    protected virtual void HeroMove(float advance)
    {
        advance *= HeroSpeed();
        m_position += advance;
        M3Model.instance.eventMove.Dispatch();
    }

    /// <summary>
    /// The shift goes down as the party goes forward; readers collect it through
    /// GetBackgroundShift.
    /// </summary>
    protected virtual void BackgroundMove(float advance)
    {
        advance *= HeroSpeed();
        m_backgroundShift -= advance;
        M3Model.instance.eventMoveBackground.Dispatch();
    }

    /// <summary>
    /// Picks a lane for a mob at the given position, or returns -1 when all lanes are taken. It
    /// checks mobs from index start back through start - limit; start -1 means the last mob.
    /// Living, animate mobs closer than the width block their lane: width 1000 and a mob at 3000
    /// block 3500 but not 4000. Free lanes are tried from the preferred lane, wrapping around;
    /// SLOT_ANY picks a random starting lane.
    /// </summary>
    protected virtual int GetOpenSpawnSlot(int preference, int position, int limit, int start)
    {
        int result = -1;
        int firstSlot = preference;
        if (firstSlot == M3BlockData.SLOT_ANY)
        {
            firstSlot = UnityEngine.Random.Range(0, NUM_SLOTS);
        }
        bool[] freeSlots = new bool[]
        {
            true,
            true,
            true,
            true
        };
        if (start == -1)
        {
            start = m_mobs.Count - 1;
        }
        // AddMob passes a limit of 2 * NUM_SLOTS and start -1, so its check covers the last seven
        // mobs. InsertActiveMob looks back 50 mobs from m_sequenceIndex.
        int lowestIndex = Mathf.Max(0, start - limit);
        for (int mobIndex = start; mobIndex >= lowestIndex; mobIndex--)
        {
            if (mobIndex >= m_mobs.Count)
            {
                continue;
            }
            M3Mob m3Mob = m_mobs[mobIndex];
            if (m3Mob.m_inanimate || m3Mob.m_health <= 0)
            {
                continue;
            }
            int mobPosition = (int)m3Mob.m_position;
            int width = m3Mob.m_type.width;
            if (mobPosition + width <= position || mobPosition >= position + width)
            {
                continue;
            }
            freeSlots[m3Mob.m_slot] = false;
        }
        for (int i = 0; i < NUM_SLOTS; i++)
        {
            int slot = (firstSlot + i) % NUM_SLOTS;
            if (freeSlots[slot])
            {
                result = slot;
                break;
            }
        }
        return result;
    }

    protected virtual void DumpActive()
    {
        int i = 0;
        string dump = string.Empty;
        for (i = 0; i < m_activeMobs.Count; i++)
        {
            M3Mob m3Mob = m_activeMobs[i];
            if (m3Mob != null)
            {
                dump = dump + "," + m3Mob.ToString();
            }
        }
    }

    /// <summary>
    /// Comparer for active slots. Nulls go last, then animate mobs with negative health, then mobs
    /// with ids above 1999, which InsertActiveMob gives to spawned mobs. The rest sort by position
    /// and then by id. The a-side tests run before the b-side tests.
    /// </summary>
    protected virtual int NpcPositionSort(M3Mob a, M3Mob b)
    {
        if (a == b)
        {
            return 0;
        }
        if (a == null && b == null)
        {
            return 0;
        }
        if (b == null)
        {
            return -1;
        }
        if (a == null)
        {
            return 1;
        }
        if (a.m_health < 0 && !a.m_inanimate)
        {
            return 1;
        }
        if (b.m_health < 0 && !b.m_inanimate)
        {
            return -1;
        }
        if (a.m_id > 1999)
        {
            return 1;
        }
        if (b.m_id > 1999)
        {
            return -1;
        }
        if (a.m_position < b.m_position)
        {
            return -1;
        }
        if (a.m_position > b.m_position)
        {
            return 1;
        }
        if (a.m_id < b.m_id)
        {
            return -1;
        }
        if (a.m_id > b.m_id)
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Orders candidates for onlyStrongest targeting with the lowest health first, then lower
    /// damage per turn, then the nearer position. Nulls sort last.
    /// </summary>
    protected virtual int NpcBestTargetSort(M3Mob a, M3Mob b)
    {
        if (a == null && b == null)
        {
            return 0;
        }
        if (b == null)
        {
            return -1;
        }
        if (a == null)
        {
            return 1;
        }
        if (a.m_health < b.m_health)
        {
            return -1;
        }
        if (a.m_health > b.m_health)
        {
            return 1;
        }
        float damagePerTurnA = a.GetDamagePerTurn();
        float damagePerTurnB = b.GetDamagePerTurn();
        if (damagePerTurnA < damagePerTurnB)
        {
            return -1;
        }
        if (damagePerTurnA > damagePerTurnB)
        {
            return 1;
        }
        if (a.m_position < b.m_position)
        {
            return -1;
        }
        if (a.m_position > b.m_position)
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Returns the built-up background scroll; passing true also resets it, so each caller that
    /// clears it consumes that delta once.
    /// </summary>
    public virtual float GetBackgroundShift(bool bClear)
    {
        float backgroundShift = m_backgroundShift;
        if (bClear)
        {
            m_backgroundShift = 0f;
        }
        return backgroundShift;
    }

    public virtual float GetHeroShift()
    {
        return m_heroShift;
    }

    /// <summary>
    /// Places a spawned mob and counts it as pending until SpawnInPosition, which keeps heroes from
    /// attacking meanwhile. Activation and spawn events follow. It returns null when no lane is
    /// free, and then nothing is counted.
    /// </summary>
    public virtual M3Mob SpawnActiveMob(string sBlock, int position)
    {
        M3Mob m3Mob = InsertActiveMob(sBlock, position);
        if (m3Mob != null)
        {
            m3Mob.m_spawned = true;
            m_pendingSpawns++;
            DordaZo.EventAgent eventActivateNpc = M3Model.instance.eventActivateNpc;
            Hash hash = new Hash();
            hash.Add("mob", m3Mob);
            eventActivateNpc.Dispatch(new EventData(hash));

            DordaZo.EventAgent eventSpawnNpc = M3Model.instance.eventSpawnNpc;
            Hash spawnHash = new Hash { 
                { "mob", m3Mob }
             };
            eventSpawnNpc.Dispatch(new EventData(spawnHash));
        }
        return m3Mob;
    }

    /// <summary>
    /// Must be called once for each spawn counted in m_pendingSpawns.
    /// </summary>
    public virtual void SpawnInPosition()
    {
        m_pendingSpawns--;
    }

    /// <summary>
    /// Activates a mob of the given block at a position in thousandths. A pooled mob from
    /// CreateSpawners is reused when available; otherwise a new one is built and announced. The
    /// block id must exist in m_blocks. The mob is appended to the active list and inserted into
    /// m_mobs at m_sequenceIndex. It returns null and logs when no lane is free.
    /// </summary>
    public virtual M3Mob InsertActiveMob(string sBlock, int position)
    {
        M3Mob m3Mob = null;
        M3BlockData m3BlockData = M3Model.instance.m_blocks[sBlock];
        bool isNewMob = false;
        int openSpawnSlot = GetOpenSpawnSlot(m3BlockData.slot, position, 50, m_sequenceIndex);
        if (openSpawnSlot != -1)
        {
            if (m_availableSpawnMob.ContainsKey(sBlock) && m_availableSpawnMob[sBlock].Count > 0)
            {
                m3Mob = m_availableSpawnMob[sBlock].Dequeue();
            }
            else
            {
                m3Mob = new M3Mob(this);
                isNewMob = true;
            }
            // Ids of 2000 and above mark inserted mobs, which NpcPositionSort places after the
            // others.
            m3Mob.SetNPCType(2000 + m_mobs.Count, m3BlockData.GetNPCType(), m3BlockData, (float)position / 1000f, m3BlockData.duration, openSpawnSlot, m_kLevel.npcMultiplier);
            if (isNewMob)
            {
                DordaZo.EventAgent eventCreateNpc = M3Model.instance.eventCreateNpc;
                Hash hash = new Hash();
                hash.Add("mob", m3Mob);
                eventCreateNpc.Dispatch(new EventData(hash));
            }
            m_activeMobs.Add(m3Mob);
            // Inserting at the sequence index and then stepping past it keeps CreateActiveMob from
            // activating this mob a second time.
            m_mobs.Insert(m_sequenceIndex, m3Mob);
            m_sequenceIndex++;
        }
        else
        {
            DebugInternal.LogWarning("M3Combat.InsertActiveMob no slot available");
        }
        return m3Mob;
    }

    /// <summary>
    /// Moves the next mob in build order into slot index, or appends it when the index is past the
    /// end. It returns false at the end of the list or on a null entry. A null entry does not
    /// advance the index, so the same entry is tried on the next call.
    /// </summary>
    protected virtual bool CreateActiveMob(int index)
    {
        if (m_sequenceIndex >= m_mobs.Count)
        {
            return false;
        }
        M3Mob m3Mob = m_mobs[m_sequenceIndex];

        if (m3Mob != null)
        {
            if (index < m_activeMobs.Count)
            {
                m_activeMobs[index] = m3Mob;
            }
            else
            {
                m_activeMobs.Add(m3Mob);
            }
            m_sequenceIndex++;
            DordaZo.EventAgent eventActivateNpc = M3Model.instance.eventActivateNpc;
            Hash hash = new Hash();
            hash.Add("mob", m3Mob);
            eventActivateNpc.Dispatch(new EventData(hash));
            return true;
        }
        return false;
    }

    public virtual int GetRounds()
    {
        return m_iRounds;
    }

    public virtual int GetRoundsLimit()
    {
        return m_iRoundsLimit;
    }

    public virtual int GetRoundsRandom()
    {
        return m_iRoundsRandom;
    }

    public virtual float GetPosition()
    {
        return m_position;
    }

    /// <summary>
    /// The level's iDistance, which CreateBattleSequence sets from the build cursor, multiplied by
    /// 1000.
    /// </summary>
    public virtual float GetMaxPosition()
    {
        return m_kLevel.iDistance * 1000;
    }

    public virtual List<float> GetBattlePositions()
    {
        return m_aBattlePositions;
    }

    /// <summary>
    /// With a positive level distance this returns what is left to travel; otherwise it returns the
    /// distance travelled. Both are scaled by the model's distance multiplier.
    /// </summary>
    public virtual float GetDistance()
    {
        float iDistance = m_kLevel.iDistance;
        if (iDistance <= 0f)
        {
            return m_position * M3Model.DISTANCE_MULTIPLIER;
        }
        return (iDistance - m_position) * M3Model.DISTANCE_MULTIPLIER;
    }

    public virtual int GetAttackQueueCount()
    {
        return attackQueue.Count + postAttackQueue.Count;
    }

    /// <summary>
    /// Routes an attack. lastAttack wins and goes to the post queue. immediateAttack runs at once
    /// with no queue and no add event. Anything else is queued at the back, or at the front if
    /// firstAttack. An attack already found in its queue by IndexOf is ignored.
    /// </summary>
    public virtual void QueueAttack(M3HeroAttack kAttack)
    {
        if (kAttack.lastAttack)
        {
            if (postAttackQueue.IndexOf(kAttack) < 0)
            {
                postAttackQueue.Add(kAttack);
                M3Model.instance.eventAttackAdd.Dispatch(new M3AttackEvent(kAttack));
            }
        }
        else if (kAttack.immediateAttack)
        {
            ExecuteAttack(kAttack);
        }
        else if (attackQueue.IndexOf(kAttack) < 0)
        {
            if (kAttack.firstAttack)
            {
                attackQueue.Insert(0, kAttack);
            }
            else
            {
                attackQueue.Add(kAttack);
            }
            M3Model.instance.eventAttackAdd.Dispatch(new M3AttackEvent(kAttack));
        }
    }

    public virtual void QueueAttackResponse(M3AttackResponse kAttack)
    {
        responseQueue.Add(kAttack);
    }

    /// <summary>
    /// Only works in PlayerCombat. A pending mob response comes first: it is started, the heroes
    /// are disarmed until its end re-arms them, and null is returned. Otherwise the front attack,
    /// or the front post-attack once the main queue is empty, is removed only while the heroes are
    /// stopped. Finding nothing ends the player move unless only non-attack items were asked for.
    /// </summary>
    protected virtual M3HeroAttack AcquireNextAttack(bool bNonAttackOnly)
    {
        M3HeroAttack m3HeroAttack = null;

        if (m_state != M3CombatState.PlayerCombat)
        {
            return null;
        }
        if (responseQueue.Count > 0)
        {
            m_bHeroAttackReady = false;
            M3AttackResponse m3AttackResponse = responseQueue[0];
            m3AttackResponse.mob.Respond(m3AttackResponse);
            responseQueue.RemoveAt(0);
            return null;
        }
        if (attackQueue.Count > 0)
        {
            m3HeroAttack = attackQueue[0];
            // The attack stays queued while the heroes are moving, and returning early here does
            // not end the move.
            if (m_heroMoving != M3Combat.HeroMoving.stopped)
            {
                return null;
            }
            attackQueue.RemoveAt(0);
        }
        else if (postAttackQueue.Count > 0)
        {
            m3HeroAttack = postAttackQueue[0];
            if (m_heroMoving != M3Combat.HeroMoving.stopped)
            {
                return null;
            }
            postAttackQueue.RemoveAt(0);
        }
        if (!bNonAttackOnly && m3HeroAttack == null)
        {
            EndPlayerMove();
        }
        return m3HeroAttack;
    }

    /// <summary>
    /// Does nothing during an enemy introduction. An attack whose first powerup is marked to skip
    /// has already left its queue and is dropped without an event or rewards. The attack must hold
    /// at least one powerup.
    /// </summary>
    protected virtual void NextAttack(bool bNonAttackOnly)
    {
        if (!m_intro)
        {
            M3HeroAttack m3HeroAttack = AcquireNextAttack(bNonAttackOnly);
            if (m3HeroAttack != null && !m3HeroAttack.aPowerups[0].bSkip)
            {
                M3Model.instance.eventAttack.Dispatch(new M3AttackEvent(m3HeroAttack));
                ProcessImmediate(m3HeroAttack);
            }
        }
    }

    /// <summary>
    /// Grants resources and runs the specials of each powerup. A powerup yields only one resource,
    /// checked as cake, then stone, then wood. The attack's bonus count is added only to the first
    /// powerup. For example, cake 3 with bonus 2 and multiplier 2 gives (3 + 2) * 2 = 10 cake.
    /// </summary>
    protected virtual void ProcessImmediate(M3HeroAttack kAttack)
    {
        M3Model instance = M3Model.instance;
        int powerupCount = kAttack.aPowerups.Count;
        int deathCount = 0;
        for (int i = 0; i < powerupCount; i++)
        {
            M3PowerupData kPowerup = kAttack.aPowerups[i];
            int bonus = 0;
            if (i == 0)
            {
                bonus = kAttack.m_bonusCount;
            }
            if (kPowerup.cake > 0)
            {
                if (m_allowCake)
                {
                    instance.AddCake((kPowerup.cake + bonus) * kAttack.m_bonusMultiplier);
                }
            }
            else if (kPowerup.stone > 0)
            {
                instance.AddLevelStone((kPowerup.stone + bonus) * kAttack.m_bonusMultiplier);
            }
            else if (kPowerup.wood > 0 && m_allowWood)
            {
                instance.AddLevelWood((kPowerup.wood + bonus) * kAttack.m_bonusMultiplier);
            }
            if (kPowerup.special == string.Empty)
            {
                continue;
            }
            switch (kPowerup.special)
            {
                case "bossArea":
                    SpecialBossAreaHit();
                    break;
                // Death powerups are counted and applied once, at the last powerup, with the whole
                // count. Three in a row deal three times one powerup's damage, and the damage is
                // applied only when the last powerup is a death powerup.
                case "death":
                    deathCount++;
                    if (i == powerupCount - 1)
                    {
                        SpecialDeathTile(kPowerup, deathCount);
                    }
                    break;
                case "construction":
                case "princess":
                    instance.eventPowerup.Dispatch(new M3PowerupEvent(kPowerup, -1, -1));
                    break;
                case "fpend":
                    special_fpend(kPowerup);
                    break;
                case "fpfinal":
                    special_fpfinal(kPowerup);
                    break;
            }
        }
    }

    protected virtual IEnumerator OnResourceMatchEnd(float interval)
    {
        yield return new WaitForSeconds(interval);
        m_bHeroAttackReady = true;
    }

    protected virtual void OnHeroAttackBegin(EventData kEvent)
    {
        m_bHeroAttackReady = false;
    }

    protected virtual void OnHeroAttackEnd(EventData kEvent)
    {
        m_bHeroAttackReady = true;
    }

    /// <summary>
    /// Runs each powerup's special, then the resources, and marks the attack completed so a second
    /// call does nothing.
    /// </summary>
    protected virtual void ExecuteAttack(M3HeroAttack kAttack)
    {
        if (kAttack != null && !kAttack.completed)
        {
            for (int i = 0; i < kAttack.aPowerups.Count; i++)
            {
                M3PowerupData kPowerup = kAttack.aPowerups[i];
                if (kPowerup != null)
                {
                    ExecutePowerup(- 1, - 1, kPowerup);
                }
            }
            ProcessImmediate(kAttack);
            kAttack.completed = true;
        }
    }

    public virtual void ExecutePowerup(int col, int row, M3PowerupData powerup)
    {
        if (powerup != null)
        {
            ExecuteSpecial(col, row, powerup, null);
        }
    }

    /// <summary>
    /// Passes the item along so ExecuteSpecial can use it up, report it done and track its
    /// cooldown.
    /// </summary>
    public virtual void ExecuteConsumable(M3ConsumableData kItem)
    {
        if (kItem != null)
        {
            ExecuteSpecial(- 1, - 1, kItem.m_kPowerup, kItem);
        }
    }

    public virtual void SpecialBossAreaHit()
    {
        int count = m_activeMobs.Count;
        for (int i = 0; i < count; i++)
        {
            M3Mob m3Mob = m_activeMobs[i];
            if (m3Mob != null && m3Mob.m_boss)
            {
                m3Mob.BossAreaHit();
            }
        }
    }

    /// <summary>
    /// Hits all four party heroes with the powerup's damage times the number of death powerups.
    /// </summary>
    public virtual void SpecialDeathTile(M3PowerupData kPowerup, int count)
    {
        int damage = 0;
        M3Model.instance.DamageHeroes(new bool[4] { true, true, true, true }, kPowerup.damage * count, damage, null);
    }

    /// <summary>
    /// Every entry in the list must be non-null, because InRange is called without a check.
    /// </summary>
    protected virtual List<M3Mob> GetMobsInRange(List<M3Mob> mobs, int nMinRange, int nMaxRange)
    {
        List<M3Mob> inRange = new List<M3Mob>();
        int count = mobs.Count;
        for (int i = 0; i < count; i++)
        {
            M3Mob m3Mob = mobs[i];
            if (m3Mob.InRange(nMinRange, nMaxRange))
            {
                inRange.Add(m3Mob);
            }
        }
        return inRange;
    }

    /// <summary>
    /// Walks active slots in order, skipping null, non-attacking and inanimate mobs, and resets the
    /// pending attack on each one walked. In-range mobs are collected, and the first one per lane
    /// is noted. A column powerup stops at the first later mob whose position is below the first
    /// target's position plus its width. A blocking mob ends the walk after it has been considered.
    /// </summary>
    public virtual List<M3Mob> GetNPCTargets(HeroIndex iHero, M3PowerupData kPowerup)
    {
        int count = m_activeMobs.Count;
        List<M3Mob> targets = new List<M3Mob>();
        M3Mob[] slotTargets = new M3Mob[NUM_SLOTS];
        // Only an error is logged; the walk below still runs in normal order.
        if (kPowerup.reverseRange)
        {
            DebugInternal.LogError("GetNPCTargets - powerup is set to reverse order. Not implemented. " + kPowerup.sId);
        }
        for (int i = 0; i < count; i++)
        {
            M3Mob m3Mob = m_activeMobs[i];
            if (m3Mob != null && m3Mob.CanAttack() && !m3Mob.IsInanimate())
            {
                m3Mob.ResetAttack();
                if (m3Mob.InRange(kPowerup.minRange, kPowerup.maxRange))
                {
                    if (kPowerup.targets == M3PowerupData.TARGET_COLUMN && targets.Count > 0 && m3Mob.m_position < targets[0].m_position + (float)m3Mob.GetWidth())
                    {
                        break;
                    }
                    targets.Add(m3Mob);
                    if (slotTargets[m3Mob.m_slot] == null)
                    {
                        slotTargets[m3Mob.m_slot] = m3Mob;
                    }
                }
                if (m3Mob.BlocksAttack())
                {
                    break;
                }
            }
        }
        // A target count of zero or less returns every mob collected.
        if (kPowerup.targets <= 0)
        {
            return targets;
        }
        // onlyStrongest keeps the first n after NpcBestTargetSort, the weakest by that order. A
        // single target is picked by the striking hero's lane. Counts of 2 or more only log an
        // error and return everything collected.
        if (kPowerup.onlyStrongest)
        {
            targets.Sort(NpcBestTargetSort);
            if (targets.Count > kPowerup.targets)
            {
                targets.RemoveRange(kPowerup.targets, targets.Count - kPowerup.targets);
            }
        }
        else if (kPowerup.targets == 1)
        {
            targets = new List<M3Mob>();
            M3Mob target = TargetByHeroSlot(slotTargets, iHero, HeroIndex.HERO_ALL);
            if (target != null)
            {
                targets.Add(target);
            }
        }
        else
        {
            DebugInternal.LogError("GetNPCTargets - powerup is set to targets=2+. Not implemented. " + kPowerup.sId);
        }
        return targets;
    }

    /// <summary>
    /// Returns the mob in the hero's lane: ranger 0, warrior and priest 1, worker 2, any other hero
    /// 1. If that lane is empty and next is HERO_ALL, two other lanes are tried in order: from lane
    /// 1 that is 2 then 0, from 0 it is 1 then 2, and from 2 it is 1 then 0. A specific next tries
    /// only that hero's lane.
    /// </summary>
    protected virtual M3Mob TargetByHeroSlot(M3Mob[] mobs, HeroIndex iHero, HeroIndex next)
    {
        int slot = 1;
        switch (iHero)
        {
            case HeroIndex.HERO_RANGER:
                slot = 0;
                break;
            case HeroIndex.HERO_WARRIOR:
            case HeroIndex.HERO_PRIEST:
                slot = 1;
                break;
            case HeroIndex.HERO_WORKER:
                slot = 2;
                break;
        }
        M3Mob m3Mob = mobs[slot];
        if (m3Mob == null && next != HeroIndex.HERO_NONE)
        {
            m3Mob = ((next == HeroIndex.HERO_ALL) ? ((slot != 1) ? ((slot != 0) ? TargetByHeroSlot(mobs, HeroIndex.HERO_WARRIOR, HeroIndex.HERO_RANGER) : TargetByHeroSlot(mobs, HeroIndex.HERO_WARRIOR, HeroIndex.HERO_WORKER)) : TargetByHeroSlot(mobs, HeroIndex.HERO_WORKER, HeroIndex.HERO_RANGER)) : TargetByHeroSlot(mobs, next, HeroIndex.HERO_NONE));
        }
        return m3Mob;
    }

    /// <summary>
    /// Handler for eventWeaponStrike, and the event must be a HeroStrikeEvent. It combines the
    /// hero's stats with party and hero buffs, adds each powerup's effects onto every target, then
    /// strikes the targets in order. It stops after the first target whose UpdateDefend returns
    /// true. Healing and an extra move follow.
    /// </summary>
    protected virtual void OnWeaponStrike(EventData kEvent)
    {
        HeroStrikeEvent heroStrikeEvent = kEvent as HeroStrikeEvent;
        M3Hero m3Hero = m_aHero[(int)heroStrikeEvent.hero];
        int heroHeal = m3Hero.m_heal;
        int healAmount = 0;
        int revive = 0;
        int extraTurns = 0;
        int heroDamage = m3Hero.m_damage;
        float heroKnockback = m3Hero.m_knockback;
        int heroStun = m3Hero.m_stun;
        float damageMultiplier = 1f;
        float knockbackMultiplier = 1f;
        float stunMultiplier = 1f;
        int count = m_buffs.Count;
        M3Buff m3Buff = null;
        for (int i = 0; i < count; i++)
        {
            m3Buff = m_buffs[i];
            damageMultiplier *= m3Buff.m_damageMultiplier;
            knockbackMultiplier *= m3Buff.m_knockbackMultiplier;
            // Buffs add stun rather than multiply it, so stunMultiplier stays at 1.
            heroStun = (int)(heroStun + m3Buff.m_stun);
        }
        List<M3Buff> buffs = m3Hero.GetBuffs();
        count = buffs.Count;
        for (int i = 0; i < count; i++)
        {
            m3Buff = buffs[i];
            damageMultiplier *= m3Buff.m_damageMultiplier;
            knockbackMultiplier *= m3Buff.m_knockbackMultiplier;
            heroStun = (int)(heroStun + m3Buff.m_stun);
        }
        List<M3Mob> targets = null;
        int targetCount = 0;
        if (heroStrikeEvent.powerup_list.Count > 0)
        {
            // Targets come from the first powerup, and every powerup in the list is expected to be
            // that same one.
            targets = GetNPCTargets(heroStrikeEvent.hero, heroStrikeEvent.powerup_list[0]);
            targetCount = targets.Count;
        }
        foreach (M3PowerupData powerup in heroStrikeEvent.powerup_list)
        {
            if (powerup != heroStrikeEvent.powerup_list[0])
            {
                DebugInternal.LogError("HeroStrikeEvent - all powerups must be the same");
            }
            healAmount += powerup.health;
            if (powerup.heroHealthMultiplier > 0)
            {
                healAmount = (int)(healAmount + Math.Max(1f, (float)heroHeal * powerup.heroHealthMultiplier));
            }
            revive += powerup.revive;
            extraTurns += powerup.extraTurn;
            if (targetCount > 0)
            {
                // For example, hero damage 10, powerup damage 5 and buff multiplier 1.5 give
                // (int)22.5 = 22. A hero damage multiplier of 2 replaces that with max(1, 20) *
                // 1.5 = 30.
                int damage = (int)((float)(heroDamage + powerup.damage) * damageMultiplier);
                if (powerup.heroDamageMultiplier > 0)
                {
                    damage = (int)(Math.Max(1f, (float)heroDamage * powerup.heroDamageMultiplier) * damageMultiplier);
                }
                int knockback = (int)((heroKnockback + powerup.knockbackAmt) * knockbackMultiplier);
                int stun = (int)((float)(heroStun + powerup.stun) * stunMultiplier);
                if (heroStrikeEvent.chain != null)
                {
                    damage = (int)((float)damage * heroStrikeEvent.chain.damageMultiplier);
                    knockback = (int)((float)knockback * heroStrikeEvent.chain.knockbackMultiplier);
                    stun = (int)((float)stun * heroStrikeEvent.chain.stunMultiplier);
                }
                int targetIndex = 0;
                M3Mob m3Mob;
                while (targetIndex < targetCount)
                {
                    m3Mob = targets[targetIndex];
                    if (damage > 0)
                    {
                        // Values are added to the mob's pending attack, so several powerups stack
                        // on one target before the strike.
                        m3Mob.m_iAttackDamage += damage;
                    }
                    if (powerup.bVsBoss)
                    {
                        m3Mob.m_iAttackType = M3AttackType.ATTACK_INVULNERABLE;
                    }
                    m3Mob.m_iAttackKnockback += knockback;
                    m3Mob.m_iAttackStun += stun;
                    targetIndex++;
                }
            }
        }
        for (int i = 0; i < targetCount; i++)
        {
            M3Mob m3Mob = targets[i];
            m3Hero.StrikeMob(m3Mob);
            if (m3Mob.UpdateDefend(m3Hero.iHero, heroStrikeEvent.strikeid))
            {
                break;
            }
        }
        if (heroStrikeEvent.chain != null)
        {
            healAmount = (int)((float)healAmount * heroStrikeEvent.chain.healthMultiplier);
        }
        // The level revive bonus is added to both the revive amount and the heal. For example,
        // heal 20, revive 0 and bonus 5 call AddHealth(25, 5) for all heroes. Mobs may then
        // respond to the heal.
        if (healAmount > 0)
        {
            int heal = revive + M3Model.instance.m_kPlayer.m_levelBonusRevive;
            healAmount += M3Model.instance.m_kPlayer.m_levelBonusRevive;
            M3Model.instance.AddHealth(healAmount, heal, HeroIndex.HERO_ALL);            
            CheckForNPCResponse(m3Hero.iHero, "onEnemyHeal");
        }
        // Any positive total grants exactly one extra move, so two extra-turn powerups still give
        // one move.
        if (extraTurns > 0)
        {
            AddPlayerMove(true);
        }
    }

    protected virtual void CheckForNPCResponse(HeroIndex iHero, string type)
    {
        int i = 0;
        int count = m_activeMobs.Count;
        M3Mob m3Mob = null;
        for (i = 0; i < count; i++)
        {
            m3Mob = m_activeMobs[i];
            if (m3Mob != null)
            {
                m3Mob.CheckResponse(iHero, type);
            }
        }
    }

    /// <summary>
    /// Damages the mob in one active slot; the index must be inside the list. It returns what the
    /// mob's Damage returns, or false for an empty slot.
    /// </summary>
    public virtual bool Damagex(int index, int amount)
    {
        M3Mob m3Mob = m_activeMobs[index];
        if (m3Mob != null && m3Mob.Damage(null, HeroIndex.HERO_NONE, amount, M3AttackType.ATTACK_NORMAL))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Heals every mob within range by value times the player's level health bonus, rounded up and
    /// at least 1. Value 10 with bonus 2 heals 20, and any value with bonus 0 heals 1.
    /// </summary>
    public virtual void HealAll(int value, int maxRange)
    {
        int i = 0;
        int count = m_activeMobs.Count;
        float healthBonus = M3Model.instance.m_kPlayer.m_levelBonusHealth;
        int healAmount = (int)Mathf.Max(1f, Mathf.Ceil((float)value * healthBonus));
        DebugInternal.LogWarning("HealNPC: " + value + " -> " + healAmount + " m=" + healthBonus);
        for (i = 0; i < count; i++)
        {
            M3Mob m3Mob = m_activeMobs[i];
            if (m3Mob != null && m3Mob.InRange(0, maxRange))
            {
                m3Mob.Heal(healAmount);
            }
        }
    }

    /// <summary>
    /// Only the first NPC_LIMIT slots are knocked back. Returns true if any mob was moved, and
    /// every mob in range is tried either way.
    /// </summary>
    public virtual bool KnockbackAll(int value, int minRange, int maxRange)
    {
        int i = 0;
        bool result = false;
        for (i = 0; i < NPC_LIMIT && i < m_activeMobs.Count; i++)
        {
            M3Mob m3Mob = m_activeMobs[i];
            if (m3Mob != null && m3Mob.InRange(minRange, maxRange) && m3Mob.Knockback(value))
            {
                result = true;
            }
        }
        return result;
    }

    /// <summary>
    /// Every mob in range takes the damage, and true means at least one Damage call returned true.
    /// </summary>
    public virtual bool DamageAll(M3Mob mobAttacker, int value, M3AttackType iType, int minRange, int maxRange)
    {
        int i = 0;
        bool result = false;
        int count = m_activeMobs.Count;
        for (i = 0; i < count; i++)
        {
            M3Mob m3Mob = m_activeMobs[i];
            if (m3Mob != null && m3Mob.InRange(minRange, maxRange) && m3Mob.Damage(mobAttacker, HeroIndex.HERO_NONE, value, iType))
            {
                result = true;
            }
        }
        return result;
    }

    /// <summary>
    /// Every mob in range gets its own stun roll, and true means at least one mob was stunned.
    /// </summary>
    public virtual bool StunAll(int chance, int minRange, int maxRange)
    {
        int i = 0;
        bool result = false;
        int count = m_activeMobs.Count;
        for (i = 0; i < count; i++)
        {
            M3Mob m3Mob = m_activeMobs[i];
            if (m3Mob != null && m3Mob.InRange(minRange, maxRange) && m3Mob.Stun(chance))
            {
                result = true;
            }
        }
        return result;
    }

    /// <summary>
    /// No bounds check; the index must be inside m_mobs.
    /// </summary>
    public virtual M3Mob GetMob(int index)
    {
        return m_mobs[index];
    }

    /// <summary>
    /// Indices past the end return null, but the index must not be negative.
    /// </summary>
    public virtual M3Mob GetActiveMob(int index)
    {
        if (index >= m_activeMobs.Count)
        {
            return null;
        }
        return m_activeMobs[index];
    }

    public virtual bool IsActive()
    {
        return m_active;
    }

    public virtual bool IsVictory()
    {
        return m_victoryIsOurs;
    }

    public virtual bool AllowDeathResponses()
    {
        return m_bAllowResponses;
    }

    /// <summary>
    /// Recounts the four party heroes at or above their maximum health, stores the count in
    /// m_iAtMaxHealth and reports whether all four are full.
    /// </summary>
    public virtual bool IsEveryoneAtMaxHealth()
    {
        m_iAtMaxHealth = 0;
        M3Hero m3Hero = null;
        m3Hero = m_aHero[3];
        if (m3Hero.m_health >= m3Hero.m_maxHealth)
        {
            m_iAtMaxHealth++;
        }
        m3Hero = m_aHero[2];
        if (m3Hero.m_health >= m3Hero.m_maxHealth)
        {
            m_iAtMaxHealth++;
        }
        m3Hero = m_aHero[1];
        if (m3Hero.m_health >= m3Hero.m_maxHealth)
        {
            m_iAtMaxHealth++;
        }
        m3Hero = m_aHero[0];
        if (m3Hero.m_health >= m3Hero.m_maxHealth)
        {
            m_iAtMaxHealth++;
        }
        return m_iAtMaxHealth >= 4;
    }

    public virtual bool GetAlive()
    {
        return m_iAlive > 0;
    }

    /// <summary>
    /// The only recount of m_iAlive. UpdateCombat and CheckReminders use the cached value, so it
    /// stays stale until this is called.
    /// </summary>
    public virtual bool IsAnyoneAlive()
    {
        m_iAlive = 0;
        M3Hero m3Hero = null;
        m3Hero = m_aHero[3];
        if (m3Hero.m_health > 0)
        {
            m_iAlive++;
        }
        m3Hero = m_aHero[2];
        if (m3Hero.m_health > 0)
        {
            m_iAlive++;
        }
        m3Hero = m_aHero[1];
        if (m3Hero.m_health > 0)
        {
            m_iAlive++;
        }
        m3Hero = m_aHero[0];
        if (m3Hero.m_health > 0)
        {
            m_iAlive++;
        }
        return m_iAlive > 0;
    }

    /// <summary>
    /// Builds a fresh combat: the mob list, a start at INITIAL_SHIFT / 1000 with the build cursor
    /// shift ahead of it, the heroes, the grid and its backings. PrepareToStart then runs, and it
    /// needs the heroes, followed by the first battle's mobs. Heroes get the player's boosts, with
    /// health and damage percents being the level bonus plus the boost percent.
    /// </summary>
    public virtual void CreateCombat(int battleIndex, float shift)
    {
        m_mobs = new List<M3Mob>();
        m_sequenceIndex = 0;
        m_position = (float)INITIAL_SHIFT / 1000f;
        m_nextPosition = m_position + shift;
        m_aBattlePositions = new List<float>();
        m_aHero = new M3Hero[4 + 2];
        M3Model instance = M3Model.instance;
        int boostHealth = instance.m_kPlayer.m_boostHealth;
        int boostDamage = instance.m_kPlayer.m_boostDamage;
        int healthPercent = instance.m_kPlayer.m_levelBonusHealth;
        int damagePercent = instance.m_kPlayer.m_levelBonusDamage;

        healthPercent += instance.m_kPlayer.m_boostHealthPercent;
        damagePercent += instance.m_kPlayer.m_boostDamagePercent;
        m_aHero[0] = instance.CreateHero(HeroIndex.HERO_WARRIOR, instance.GetHeroRank(HeroIndex.HERO_WARRIOR), boostHealth, healthPercent, boostDamage, damagePercent);
        m_aHero[1] = instance.CreateHero(HeroIndex.HERO_RANGER, instance.GetHeroRank(HeroIndex.HERO_RANGER), boostHealth, healthPercent, boostDamage, damagePercent);
        m_aHero[2] = instance.CreateHero(HeroIndex.HERO_WORKER, instance.GetHeroRank(HeroIndex.HERO_WORKER), boostHealth, healthPercent, boostDamage, damagePercent);
        // The priest receives no damage boost, and the princess is built at rank 1 with only the
        // flat health boost.
        m_aHero[3] = instance.CreateHero(HeroIndex.HERO_PRIEST, instance.GetHeroRank(HeroIndex.HERO_PRIEST), boostHealth, healthPercent, 0, 0);
        m_aHero[5] = instance.CreateHero(HeroIndex.HERO_PRINCESS, 1, boostHealth, 0, 0, 0);
        m_grid = new Dictionary<int, M3CombatCell>();
        if (m_kLevel.tileBackings != null)
        {
            CreateBackings(m_kLevel.tileBackings);
        }
        PrepareToStart();
        CreateBattleSequence(battleIndex);
    }

    /// <summary>
    /// Appends the next battle's mobs after those already built, continuing from the build cursor.
    /// It announces the battle only when the index was valid.
    /// </summary>
    public virtual bool NextBattle(int battleIndex)
    {
        bool result = false;
        if (CreateBattleSequence(battleIndex))
        {
            M3Model.instance.eventBattle.Dispatch();
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Expands each sequence of the chosen battle into mobs. An index past the last battle returns
    /// false, while an unknown battle id adds nothing but still returns true. In both cases the
    /// level distance is set from the cursor, truncated, so 12.7 becomes 12.
    /// </summary>
    public virtual bool CreateBattleSequence(int battleIndex)
    {
        bool result = true;
        m_debugDuration = new DebugDuration2();
        int battleCount = m_kLevel.battle.Length;
        if (battleIndex >= battleCount)
        {
            result = false;
        }
        else
        {
            string battleId = m_kLevel.battle[battleIndex];
            if (M3Model.instance.m_battles.ContainsKey(battleId))
            {
                M3BattleData m3BattleData = M3Model.instance.m_battles[battleId];
                string[] sequence = m3BattleData.sequence;
                int sequenceCount = sequence.Length;
                for (int i = 0; i < sequenceCount; i++)
                {
                    CreateSequenceWork(sequence[i]);
                }
            }
        }
        m_kLevel.iDistance = (int)m_nextPosition;
        return result;
    }

    /// <summary>
    /// Each entry is either a block id, which adds one mob, or a call written as name(args).
    /// Arguments are the text between the bracket and the last character, split on commas without
    /// trimming, so "repeat(2,A,B)" adds A, B, A, B. Unknown call names are ignored. An entry with
    /// no bracket, or one starting with a bracket, is logged as a missing block.
    /// </summary>
    protected virtual void CreateSequenceWork(string sequenceId)
    {
        if (M3Model.instance.m_sequences.ContainsKey(sequenceId))
        {
            M3SequenceData m3SequenceData = M3Model.instance.m_sequences[sequenceId];
            string[] blocks = m3SequenceData.blocks;
            int blockCount = blocks.Length;
            for (int i = 0; i < blockCount; i++)
            {
                string entry = blocks[i];
                if (M3Model.instance.m_blocks.ContainsKey(entry))
                {
                    M3BlockData kBlock = M3Model.instance.m_blocks[entry];
                    AddMob(kBlock);
                    continue;
                }
                int bracketIndex = entry.IndexOf("(");
                if (bracketIndex > 0)
                {
                    string funcName = entry.Substring(0, bracketIndex);
                    string argText = entry.Substring(bracketIndex + 1, entry.Length - bracketIndex - 2);
                    string[] args = argText.Split(","[0]);
                    switch (funcName)
                    {
                        case "repeat":
                            func_repeat(args);
                            break;
                        case "random":
                            func_random(args);
                            break;
                        case "special":
                            func_special(args);
                            break;
                    }
                }
                else
                {
                    DebugInternal.LogError("missing block: ." + entry + ". in " + sequenceId);
                }
            }
        }
        else
        {
            DebugInternal.LogError("missing sequence: " + sequenceId);
        }
    }

    /// <summary>
    /// Adds one mob at the build cursor and advances the cursor by the block's duration. An "empty"
    /// block only advances. For a "start" block at cursor 10 with duration 3, the battle count
    /// grows, the cursor moves to 11, the battle position 14000 is recorded, the mob is placed at
    /// 11 and the cursor ends at 14. A "loop" block steps one and records the cursor plus one,
    /// times 1000. Mobs whose type spawns others get a spawn pool.
    /// </summary>
    protected virtual M3Mob AddMob(M3BlockData kBlock)
    {
        M3Mob m3Mob = null;
        if (kBlock.type != "empty")
        {
            if (kBlock.type == "start")
            {
                iBattles++;
                m_nextPosition += 1f;
                m_aBattlePositions.Add((m_nextPosition + kBlock.duration) * 1000f);
            }
            if (kBlock.type == "loop")
            {
                m_nextPosition += 1f;
                m_aBattlePositions.Add((m_nextPosition + 1f) * 1000f);
            }
            int openSpawnSlot = GetOpenSpawnSlot(kBlock.slot, (int)(m_nextPosition * 1000f), 2 * NUM_SLOTS, -1);
            // With no free lane, the block is logged and skipped, but its duration still advances
            // the cursor.
            if (openSpawnSlot != -1)
            {
                m3Mob = new M3Mob(this);
                m3Mob.SetNPCType(m_mobs.Count, kBlock.GetNPCType(), kBlock, m_nextPosition, kBlock.duration, openSpawnSlot, m_kLevel.npcMultiplier);
                DordaZo.EventAgent eventCreateNpc = M3Model.instance.eventCreateNpc;
                Hash hash = new Hash();
                hash.Add("mob", m3Mob);
                eventCreateNpc.Dispatch(new EventData(hash));
                if (kBlock.tileBackings != null)
                {
                    m3Mob.SetTileBackings(kBlock.tileBackings);
                }
                m_mobs.Add(m3Mob);
                if (m3Mob.m_type.spawns != null)
                {
                    CreateSpawners(m3Mob);
                }
            }
            else
            {
                DebugInternal.LogError("M3Combat.AddMob no slot available" + kBlock.type);
            }
        }
        m_nextPosition += kBlock.duration;
        return m3Mob;
    }

    /// <summary>
    /// Pre-builds ten mobs for the spawner's sequence, starting at the index FirstSpawnIndex gives
    /// and pooling each one under its block id. They get lane -1 and duration 0 until
    /// InsertActiveMob sets them up again. They are announced now, so reuse needs no second create
    /// event. Every block id produced must exist in m_blocks.
    /// </summary>
    protected virtual void CreateSpawners(M3Mob mob)
    {
        int i = 0;
        int firstIndex = mob.m_type.spawns.FirstSpawnIndex(M3Model.instance.GetSpawn(mob.m_type.spawns.sBase));
        int spawnIndex = firstIndex;
        for (i = 0; i < 10; i++)
        {
            string blockId = mob.m_type.spawns.NextSpawn(spawnIndex);
            if (!m_availableSpawnMob.ContainsKey(blockId))
            {
                m_availableSpawnMob[blockId] = new Queue<M3Mob>();
            }
            M3BlockData m3BlockData = M3Model.instance.m_blocks[blockId];
            M3Mob m3Mob = new M3Mob(this);
            m3Mob.SetNPCType(m_mobs.Count, m3BlockData.GetNPCType(), m3BlockData, m_nextPosition, 0f, -1, m_kLevel.npcMultiplier);
            DordaZo.EventAgent eventCreateNpc = M3Model.instance.eventCreateNpc;
            Hash hash = new Hash();
            hash.Add("mob", m3Mob);
            eventCreateNpc.Dispatch(new EventData(hash));
            m_availableSpawnMob[blockId].Enqueue(m3Mob);
            spawnIndex++;
        }
    }

    /// <summary>
    /// Moves to the next battle and reports it as current out of the total counted while building.
    /// </summary>
    public virtual void NextBattleIndex()
    {
        iBattleIndex++;
        DordaZo.EventAgent eventCombatBattle = M3Model.instance.eventCombatBattle;
        Hash hash = new Hash();
        hash.Add("max", iBattles);
        hash.Add("current", iBattleIndex);
        eventCombatBattle.Dispatch(new EventData(hash));
    }

    /// <summary>
    /// The first argument is the repeat count, 1 if it is not a number, and the rest are block ids
    /// added in order on each pass. Ids not in m_blocks are skipped, and a count of 0 adds nothing.
    /// </summary>
    protected virtual void func_repeat(string[] list)
    {
        int argCount = list.Length;
        int repeatCount = OlMathUtils.TryParse(list[0], 1);
        int argIndex = 0;
        int repeat = 0;
        while (repeat < repeatCount)
        {
            for (argIndex = 1; argIndex < argCount; argIndex++)
            {
                string blockId = list[argIndex];
                if (M3Model.instance.m_blocks.ContainsKey(blockId))
                {
                    M3BlockData kBlock = M3Model.instance.m_blocks[blockId];
                    AddMob(kBlock);
                }
            }
            repeat++;
        }
    }

    /// <summary>
    /// Adds one block chosen at random from all the arguments. The chosen id must exist in
    /// m_blocks.
    /// </summary>
    protected virtual void func_random(string[] list)
    {
        int length = list.Length;
        int choice = UnityEngine.Random.Range(0, length);
        string blockId = list[choice];
        M3BlockData kBlock = M3Model.instance.m_blocks[blockId];
        if (kBlock != null)
        {
            AddMob(kBlock);
        }
    }

    /// <summary>
    /// Adds the SPECIAL block and hands it the raw arguments.
    /// </summary>
    protected virtual void func_special(string[] list)
    {
        M3BlockData kBlock = M3Model.instance.m_blocks["SPECIAL"];
        M3Mob m3Mob = AddMob(kBlock);
        m3Mob.m_special = list;
    }

    /// <summary>
    /// Applies a powerup's special. Board effects are sent to listeners as powerup events, and the
    /// rest are handled here. When a consumable triggered it, the item is then used up and reported
    /// done as set by the two flags. An item with a cooldown is tracked so BeginPlayerTurn can
    /// count it down.
    /// </summary>
    protected virtual void ExecuteSpecial(int col, int row, M3PowerupData powerup, M3ConsumableData kItem)
    {
        // sendDone controls whether the consumable's done event is sent; buffs send it later, when
        // they expire. useItem controls whether the item is used up now; the listed board actions
        // leave that to their handler.
        bool sendDone = true;
        bool useItem = true;
        switch (powerup.special)
        {
            case "buff":
                sendDone = false;
                special_buff(powerup, kItem);
                M3Model.instance.eventPowerup.Dispatch(new M3PowerupEvent(powerup, col, row));
                break;
            case "heal":
                special_heal(powerup, kItem);
                break;
            case "explosion":
                M3Model.instance.eventPowerup.Dispatch(new M3PowerupEvent(powerup, col, row));
                break;
            case "fpend":
                special_fpend(powerup);
                break;
            case "fpstart":
                special_fpstart(powerup);
                break;
            case "downgradeTile":
            case "removeTileType":
            case "removeAll":
            case "changeTileType":
            case "allsword":
            case "allbow":
            case "allbomb":
            case "allstone":
            case "allwood":
            case "allcake":
            case "col":
            case "row":
            case "3x3":
            case "boom":
            case "construction":
            case "princess":
            case "shuffle":
            case "cleaner":
                M3Model.instance.eventPowerup.Dispatch(new M3PowerupEvent(powerup, col, row));
                break;
            case "callFP":
            case "fpmode":
            case "pickrow":
            case "pickcol":
            case "smash":
            case "revive":
                useItem = false;
                M3Model.instance.eventPowerup.Dispatch(new M3PowerupEvent(powerup, col, row));
                break;
            case "addcell":
                special_addcell(powerup);
                break;
            case "ice":
                special_ice(powerup);
                break;
            case "stun":
                special_stun(powerup);
                break;
            case "":
                break;
            // Unknown specials are only logged, and a consumable behind one is still used up and
            // reported done.
            default:
                DebugInternal.LogError("Unknown Powerup special: " + powerup.special);
                break;
        }
        if (kItem != null)
        {
            if (useItem)
            {
                M3Model.instance.UseConsumable(kItem);
            }
            if (sendDone)
            {
                M3Model.instance.eventConsumable.Dispatch(new M3ConsumableEvent(M3ConsumableEvent.EVENT_DONE, kItem));
            }
            if (kItem.m_iCooldown > 0)
            {
                m_aConsumables.Add(kItem);
            }
        }
    }

    /// <summary>
    /// HERO_ALL adds a party buff, and heroes 0 to 3 get a personal buff. Other hero values add
    /// nothing but still send the START event.
    /// </summary>
    protected virtual void special_buff(M3PowerupData powerup, M3ConsumableData kItem)
    {
        if (powerup.hero == HeroIndex.HERO_ALL)
        {
            m_buffs.Add(new M3Buff(powerup, kItem));
        }
        else if ((int)powerup.hero < 4)
        {
            m_aHero[(int)powerup.hero].AddBuff(powerup, kItem);
        }
        M3Model.instance.eventConsumable.Dispatch(new M3ConsumableEvent(M3ConsumableEvent.EVENT_START, kItem));
    }

    /// <summary>
    /// Heals to full without reviving; HERO_ALL heals each of the four party heroes in turn.
    /// </summary>
    protected virtual void special_heal(M3PowerupData powerup, M3ConsumableData kItem)
    {
        if (powerup.hero == HeroIndex.HERO_ALL)
        {
            for (uint hero = 0u; hero < 4; hero++)
            {
                M3Model.instance.AddHealth(HEAL_FULL, 0, (HeroIndex)hero);
            }
        }
        else
        {
            M3Model.instance.AddHealth(HEAL_FULL, 0, powerup.hero);
        }
    }

    protected virtual void special_revive(M3PowerupData powerup, M3ConsumableData kItem)
    {
        M3Model.instance.AddHealth(HEAL_FULL, REVIVE_FULL, powerup.hero);
    }

    /// <summary>
    /// The arguments are a cell id and a count, and both must be present. Each new cell starts at a
    /// random index and probes forward, wrapping, to the first key that is missing or holds type
    /// "0". In a 7x7 grid, a start at 47 with 47 and 48 taken lands on (47 + 2) % 49 = 0. If every
    /// cell is taken it stops early. Both exits end the NPC bonus attack.
    /// </summary>
    protected virtual void special_addcell(M3PowerupData powerup)
    {
        string[] args = powerup.specialArgs.Split(","[0]);
        string sId = args[0];
        int addCount = OlMathUtils.TryParse(args[1], 1);
        M3CellData cell = M3Model.instance.GetCell(sId);
        int added = 0;
        int gridSize = 0;
        gridSize = NUM_ROWS * NUM_COLS;
        added = 0;
        while (added < addCount)
        {
            int cellIndex = UnityEngine.Random.Range(0, gridSize);
            int offset = 0;
            int probeIndex = (cellIndex + offset) % gridSize;
            while (m_grid.ContainsKey(probeIndex) && m_grid[probeIndex].type != "0")
            {
                offset++;
                if (offset >= gridSize)
                {
                    EndNPCBonusAttack();
                    return;
                }
                probeIndex = (cellIndex + offset) % gridSize;
            }
            cellIndex = (cellIndex + offset) % gridSize;
            M3CombatCell kValue = new M3CombatCell(cell.sId, cell, cell.sTileType, cellIndex);
            m_grid[cellIndex] = kValue;
            M3Model.instance.eventCellUpdate.Dispatch(new M3CellEvent(M3CellAction.CREATE, kValue));
            added++;
        }
        EndNPCBonusAttack();
    }

    /// <summary>
    /// Stun has no grid effect here; it only ends the NPC bonus attack.
    /// </summary>
    protected virtual void special_stun(M3PowerupData powerup)
    {
        EndNPCBonusAttack();
    }

    /// <summary>
    /// Fills every missing or empty cell in either the rightmost column (rolls 0 to 50) or the
    /// leftmost (51 to 99) with the given cell. With 7 columns the right column is keys 6, 13, 20
    /// and so on up to 48. It then plays the ice sound and ends the NPC bonus attack.
    /// </summary>
    protected virtual void special_ice(M3PowerupData powerup)
    {
        string[] args = powerup.specialArgs.Split(","[0]);
        string sId = args[0];
        M3CellData cell = M3Model.instance.GetCell(sId);
        int row = 0;
        int col = 0;
        col = ((UnityEngine.Random.Range(0, 100) <= 50) ? (NUM_COLS - 1) : 0);
        row = 0;
        while (row < NUM_ROWS)
        {
            int cellIndex = col + row * NUM_COLS;
            if (m_grid.ContainsKey(cellIndex) && !m_grid[cellIndex].IsEmpty())
            {
                row++;
                continue;
            }
            M3CombatCell kValue = new M3CombatCell(cell.sId, cell, cell.sTileType, cellIndex);
            m_grid[cellIndex] = kValue;
            M3Model.instance.eventCellUpdate.Dispatch(new M3CellEvent(M3CellAction.CREATE, kValue));
            row++;
        }
        Mgr<SoundMgr>.inst.PlayFx("IceTile");
        EndNPCBonusAttack();
    }

    /// <summary>
    /// Runs at the start of the NPC turn. Each cell with a positive melt value steps through Next,
    /// and an update is sent when it changes. It returns whether anything changed, which
    /// BeginNPCTurn does not use.
    /// </summary>
    protected virtual bool MeltIce()
    {
        int cellIndex = 0;
        int gridSize = NUM_ROWS * NUM_COLS;
        bool result = false;
        for (cellIndex = 0; cellIndex < gridSize; cellIndex++)
        {
            if (!m_grid.ContainsKey(cellIndex))
            {
                continue;
            }
            M3CombatCell m3CombatCell = m_grid[cellIndex];
            if (m3CombatCell.iMelt <= 0 || !m3CombatCell.Next())
            {
                continue;
            }
            M3Model.instance.eventCellUpdate.Dispatch(new M3CellEvent(M3CellAction.UPDATE, m3CombatCell));
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Starts a one-turn FP mode without the cake and queues the "fpfinal" attack. With one turn
    /// left, the next EndPlayerMove or round start ends the mode.
    /// </summary>
    protected virtual void special_fpend(M3PowerupData powerup)
    {
        StartFPMode(1, false);
        m_fpMode = 1;
        M3HeroAttack m3HeroAttack = new M3HeroAttack();
        M3PowerupData match = M3Model.instance.GetMatch("fpfinal");
        m3HeroAttack.AddAttack(match, TileType.TILE_CAKE, 0, null);
        QueueAttack(m3HeroAttack);
    }

    /// <summary>
    /// Marks the level won; UpdateHeroes completes it once the heroes are ready.
    /// </summary>
    protected virtual void special_fpfinal(M3PowerupData powerup)
    {
        m_victoryIsOurs = true;
    }

    /// <summary>
    /// Queues an attack built from the "fpend" match data with a 0.1 delay, instead of running it
    /// at once.
    /// </summary>
    protected virtual void special_fpstart(M3PowerupData powerup)
    {
        M3HeroAttack m3HeroAttack = new M3HeroAttack();
        M3PowerupData match = M3Model.instance.GetMatch("fpend");
        m3HeroAttack.AddAttack(match, TileType.TILE_CAKE, 0, null);
        m3HeroAttack.delay = 0.1f;
        QueueAttack(m3HeroAttack);
    }

    /// <summary>
    /// The grid counts as done when no gate or boss cells remain. Each active mob is then told
    /// through GridDone, on every call that finds the grid done.
    /// </summary>
    protected virtual bool CheckGridDone()
    {
        int cellIndex = 0;
        int gridSize = NUM_ROWS * NUM_COLS;
        for (cellIndex = 0; cellIndex < gridSize; cellIndex++)
        {
            if (m_grid.ContainsKey(cellIndex))
            {
                M3CombatCell m3CombatCell = m_grid[cellIndex];
                if (m3CombatCell.category == M3CellCategory.TYPE_GATE || m3CombatCell.category == M3CellCategory.TYPE_BOSS)
                {
                    return false;
                }
            }
        }
        int i = 0;
        M3Mob m3Mob = null;
        for (i = 0; i < m_activeMobs.Count; i++)
        {
            m3Mob = m_activeMobs[i];
            if (m3Mob != null)
            {
                m3Mob.GridDone();
            }
        }
        return true;
    }

    /// <summary>
    /// Key example: with 7 columns, column 2 and row 3 give 23. It returns null before the grid
    /// exists or where no cell is.
    /// </summary>
    public virtual M3CombatCell GetCombatCell(int col, int row)
    {
        if (m_grid == null)
        {
            return null;
        }
        int key = col + row * NUM_COLS;
        if (!m_grid.ContainsKey(key))
        {
            return null;
        }
        return m_grid[key];
    }

    /// <summary>
    /// Handles a tile matched at one spot. A cell that accepts the tile may queue its powerup as an
    /// attack and then either advance or make the boss vulnerable. Blocking neighbours in four
    /// directions advance whether or not the matched spot had a cell. It returns the powerup name,
    /// "bossArea", or an empty string.
    /// </summary>
    public virtual string MatchAt(string tile, int col, int row)
    {
        if (m_grid == null)
        {
            return string.Empty;
        }
        string result = string.Empty;
        int cellIndex = col + row * NUM_COLS;
        if (m_grid.ContainsKey(cellIndex))
        {
            M3CombatCell m3CombatCell = m_grid[cellIndex];
            if (m3CombatCell.tileType == "any" || m3CombatCell.IsTileMatch(tile))
            {
                string powerup = m3CombatCell.GetPowerup();
                if (powerup != string.Empty)
                {
                    M3HeroAttack m3HeroAttack = new M3HeroAttack();
                    M3PowerupData match = M3Model.instance.GetMatch(powerup);
                    m3HeroAttack.AddAttack(match, TileType.TILE_EMPTY, 0, null);
                    QueueAttack(m3HeroAttack);
                    result = powerup;
                }
                string onMatch = m3CombatCell.GetOnMatch();
                if (onMatch == string.Empty)
                {
                    if (m3CombatCell.Next())
                    {
                        M3Model.instance.eventCellUpdate.Dispatch(new M3CellEvent(M3CellAction.UPDATE, m3CombatCell));
                    }
                    // Recomputed after every plain cell match, so m_gridActive follows whether
                    // gates or boss cells remain.
                    if (CheckGridDone())
                    {
                        m_gridActive = false;
                    }
                    else
                    {
                        m_gridActive = true;
                    }
                }
                else if (onMatch == "bossArea")
                {
                    // Only the first bossArea match announces vulnerability. A repeat match
                    // returns an empty string, which also replaces any powerup name set above.
                    if (m_bossMode != M3BossMode.VULNERABLE)
                    {
                        m_bossMode = M3BossMode.VULNERABLE;
                        DordaZo.EventAgent eventBossMode = M3Model.instance.eventBossMode;
                        Hash hash = new Hash();
                        hash.Add("event", "vulnerable");
                        eventBossMode.Dispatch(new EventData(hash));
                        result = "bossArea";
                    }
                    else
                    {
                        result = string.Empty;
                    }
                }
            }
        }
        // The bounds checks keep neighbours on the board, so column 6 of a 7-column grid does not
        // reach column 0 of the next row.
        if (col < NUM_COLS - 1)
        {
            MatchAtNeighbor(col + 1, row);
        }
        if (col > 0)
        {
            MatchAtNeighbor(col - 1, row);
        }
        if (row > 0)
        {
            MatchAtNeighbor(col, row - 1);
        }
        if (row < NUM_ROWS - 1)
        {
            MatchAtNeighbor(col, row + 1);
        }
        return result;
    }

    /// <summary>
    /// Only blocking cells react to a nearby match, and an update is sent only when Next reports a
    /// change.
    /// </summary>
    protected virtual void MatchAtNeighbor(int col, int row)
    {
        int index = col + row * NUM_COLS;
        if (m_grid.ContainsKey(index))
        {
            M3CombatCell m3CombatCell = m_grid[index];
            if (m3CombatCell.IsBlocking() && m3CombatCell.Next())
            {
                M3Model.instance.eventCellUpdate.Dispatch(new M3CellEvent(M3CellAction.UPDATE, m3CombatCell));
            }
        }
    }

    /// <summary>
    /// Removes cells of the given type, every cell for TYPE_ALL, or gate or boss cells by category.
    /// Keys are collected first and removed after the loop, because removing from a Dictionary
    /// while enumerating its Keys throws InvalidOperationException. The REMOVE event is sent before
    /// the cell leaves the grid.
    /// </summary>
    public virtual void AreaClear(string type)
    {
        M3CombatCell m3CombatCell = null;
        int i = 0;
        List<int> removeKeys = new List<int>();
        int key;
        foreach (int gridKey in m_grid.Keys)
        {
            key = gridKey;
            m3CombatCell = m_grid[key];
            if (m3CombatCell.type == type || type == M3CellData.TYPE_ALL)
            {
                M3Model.instance.eventCellUpdate.Dispatch(new M3CellEvent(M3CellAction.REMOVE, m3CombatCell));
                removeKeys.Add(key);
            }
            else if (type == "gate" && m3CombatCell.category == M3CellCategory.TYPE_GATE)
            {
                M3Model.instance.eventCellUpdate.Dispatch(new M3CellEvent(M3CellAction.REMOVE, m3CombatCell));
                removeKeys.Add(key);
            }
            else if (type == "boss" && m3CombatCell.category == M3CellCategory.TYPE_BOSS)
            {
                M3Model.instance.eventCellUpdate.Dispatch(new M3CellEvent(M3CellAction.REMOVE, m3CombatCell));
                removeKeys.Add(key);
            }
        }
        for (i = 0; i < removeKeys.Count; i++)
        {
            m_grid.Remove(removeKeys[i]);
        }
    }
}
