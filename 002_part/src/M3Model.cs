using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using DordaZo;
using CyvoRa;

/**
 * Defines the game specific server and client methods
 */
[Serializable]
public class M3Model : GameModel
{
    [NonSerialized]
    public static int TROPHY_BASEID = 0;

    [NonSerialized]
    public static M3Model instance;

    protected bool m_bLoaded = false; // have documents finished being retrieved?

    // public variables
    public M3PlayerData m_kPlayer;

    public M3Analytics m_analytics;
    public M3AdManager m_ads;

    public string m_levelname = string.Empty;

    public string m_dataVersion = "0";

    public int m_startingMagic;
    public int m_startingGold;
    public int m_startingStamina;

    public M3Combat m_kCombat;              // the current level state info
    public M3Map m_kMap;

    // level states
    protected int m_battleIndex;
    protected M3ActiveQuickTime m_activeQuickTime;

    // game domain data
    public Dictionary<string, M3LevelData> m_levels;
    public Dictionary<int, M3LevelData> m_levelsById;
    public List<M3LevelData> m_bonusLevels;

    // battle content
    public Dictionary<string, M3BattleData> m_battles;

    // npc content
    public Dictionary<string, M3SequenceData> m_sequences;
    public Dictionary<string, M3BlockData> m_blocks;

    // reward content
    public Dictionary<string, M3AttackData> m_attacks;
    public Dictionary<string, M3DefenseData> m_defenses;
    public Dictionary<string, M3TypeData> m_types;
    public Dictionary<string, M3RewardData> m_rewards;
    public Dictionary<string, M3CollectionData> m_collections;
    public Dictionary<string, M3ItemData> m_items;

    // power ups used for gameplay
    public Dictionary<string, M3PowerupData> m_powerups;
    public Dictionary<string, M3ChainData> m_chains;
    public Dictionary<string, M3SpawnData> m_spawns;
    public Dictionary<string, M3QuickTimeData> m_quickTimeEvents;
    public Dictionary<string, M3CellData> m_cells;
    public Dictionary<string, ISocialFeed> m_feeds;
    public Dictionary<string, M3Notification> m_notifications;
    public Dictionary<string, int> m_content;
    public int m_iContentLevel = 0;
    public Dictionary<string, M3Rank> m_ranks;

    public Dictionary<string, M3TrophyData> m_kTrophyList;
    public Dictionary<string, M3TrophyData> m_kDailyList;
    public List<string> m_kDailyNames;
    public Dictionary<string, M3TrophyData> m_kLevelObjectiveList;
    public Dictionary<string, M3TrophyData> m_kWeeklyList;

    public int MAX_CHAINS = 10;

    public Dictionary<string, M3PowerupData> m_matches;     // common defs for matches

    public Dictionary<string, string> m_data;

    public float COMBAT_SPEED = 1f;

    public int CONTENT_LEVEL = 3;

    protected List<M3Reward> m_rewardGranted;

    [NonSerialized]
    public static int MAX_RANK = 16;

    [NonSerialized]
    public static int FIRST_UPGRADE_WOOD = 60;

    [NonSerialized]
    public static float DISTANCE_PER_MSEC = 0.05f;
    [NonSerialized]
    public static float FAR_DISTANCE_PER_MSEC = 0.05f;      // when the board is about to advance quickly
    [NonSerialized]
    public static float DISTANCE_MULTIPLIER = 0.001f;

    [NonSerialized]
    public static int CONTINUE_BONUS_ROUNDS = 5;

    [NonSerialized]
    public static string CONFIG_FILE = "Settings/combat.json";

    [NonSerialized]
    public static int STAMINA_REPLENISH = 600;    // 10 minutes

    [NonSerialized]
    public static int STAMINA_AT_MAX = -1;

    /// <summary>
    /// Indexed by (int)HeroIndex; "COUNT" takes slot 4 so "Princess" is at 5, and the order must
    /// match the enum.
    /// </summary>
    [NonSerialized]
    public static string[] aHeroTypes = new string[] { "Warrior", "Ranger", "Worker", "Priest", "COUNT", "Princess" };

    // store state information
    public string m_goldStoreCategory;
    public List<M3StoreItem> m_goldStore;

    public Dictionary<string, M3ConsumableData> m_consumables;
    public Dictionary<int, List<M3ConsumableData>> m_consumableStore;
    public List<int> m_consumableSales;

    public Dictionary<string, string> m_debug;

    public int m_autoplay = 0;
    public string m_autoplayEnd = "stop";
    public string m_autoplayFail = "stop";
    public string[] m_autoplayStats = new string[] { };

    public int[] m_autoplayRanks = new int[] { -1, -1, -1, -1 };

    public float m_woodPenaltyLoss = 1.0f;                     // share kept losing (e.g. 85% of all collected diamonds)
    public float m_woodPenaltyQuit = 1.0f;                     // share kept quitting (e.g. 85% of collected diamonds on level)

    #region State Streams

    #region Game Levels

    public EventAgent eventPause;                   // GAME MODEL: user paused/unpaused
    public EventAgent eventResume;                  // GAME MODEL: user paused/resumed

    public EventAgent eventCombatState;             // combat: paused/running
    public EventAgent eventCombatRounds;            // combat: rounds
    public EventAgent eventCombatBattle;            // combat: battles

    public EventAgent eventAttackAdd;

    public EventAgent eventSetup;                   // first time initial setup
    public EventAgent eventCancelFirstTime;         // cancel the first time event

    public EventAgent eventHeroDeath;
    public EventAgent eventHeroDamage;
    public EventAgent eventHeroRevive;
    public EventAgent eventHeroHealth;              // hero health change
    public EventAgent eventHeroStun;                // hero stun change
    public EventAgent eventMaxHealth;               // hero health change

    public EventAgent eventUseMagic;
    public EventAgent eventMaxMagic;

    public EventAgent eventXP;
    public EventAgent eventWood;                    // diamond change
    public EventAgent eventStone;
    public EventAgent eventCake;
    public EventAgent eventGold;                    // gold change
    public EventAgent eventKeys;                    // key change
    public EventAgent eventStars;                   // stars change
    public EventAgent eventStamina;
    public EventAgent eventMaxStamina;
    public EventAgent eventBridge;                  // bridge state changed (unlock, wood)

    public EventAgent eventHeroRank;                // a hero has gained a rank on menu

    public EventAgent eventAttack;
    public EventAgent eventHeroAttackBegin;
    public EventAgent eventHeroAttackEnd;
    public EventAgent eventHeroAttackNext;          // advance to next hero in sequence
    public EventAgent eventWeaponStrike;            // animation flow strike event
    public EventAgent eventHeroRun;
    public EventAgent eventHeroWalk;
    public EventAgent eventHeroStop;
    public EventAgent eventHeroReady;
    public EventAgent eventDamageTotal;
    public EventAgent eventHeroClicked;
    public EventAgent eventEnemyClicked;
    public EventAgent eventCombatBannerTouched;     // user presses the 'launch' pad of the banner

    public EventAgent eventKnockBack;               // show the knockback area

    public EventAgent eventConsumable;              // a consumable is activated

    public EventAgent eventPrincessTile;            // a princess tile reaches the end

    public EventAgent eventDestructionBegin;        // destruction started
    public EventAgent eventDestructionEnd;          // destruction ended
    public EventAgent eventConstructionBegin;       // construction started
    public EventAgent eventConstructionTile;        // a construction tile reaches the end
    public EventAgent eventConstructionEnd;         // construction ended

    public EventAgent eventInvulnerable;
    public EventAgent eventVulnerable;

    public EventAgent eventMove;
    public EventAgent eventPowerup;                 // a powerup being destroyed
    public EventAgent eventMoveBackground;

    public EventAgent eventGateDestroyed;           // spawn: gate destroyed
    public EventAgent eventTowerDestroyed;          // tower: destroyed
    public EventAgent eventBossDestroyed;

    public EventAgent eventAreaCreate;
    public EventAgent eventCellUpdate;

    public EventAgent eventPickQuickTimeTile;       // a quick time tile is selected
    public EventAgent eventQuickTime;               // a quick time event update (cycle or match)

    public EventAgent eventLoaded;                  // data streams loaded
    public EventAgent eventPreStart;                // combat: started
    public EventAgent eventStart;                   // combat: started
    public EventAgent eventBattle;                  // battle: started
    public EventAgent eventNextLevel;               // level progress done
    public EventAgent eventSavePoint;               // player attained a save point
    public EventAgent eventLevelCompleted;
    public EventAgent eventCelebration;             // celebration count change
    public EventAgent eventCreateNpc;               // npc spawned
    public EventAgent eventActivateNpc;
    public EventAgent eventSpawnNpc;
    public EventAgent eventError;
    public EventAgent eventLevelSelected;           // a different level was selected
    public EventAgent eventLevelDeSelected;         // a map node was deselected
    public EventAgent eventFPMode;                  // enable princess mode
    public EventAgent eventBossMode;
    public EventAgent eventGameOver;                // the level has lost
    public EventAgent eventDailyQuests;             // message to trigger daily quest updating
    public EventAgent eventPendingReward;
    public EventAgent eventShowEditor;              // message to trigger editor showing/hiding
    public EventAgent eventHideFirstTime;

    public EventAgent eventStoreTransactionStart;       // the purchase was initiated
    public EventAgent eventStoreTransactionComplete;

    public EventAgent eventEnemyIntroductionBegin;
    public EventAgent eventEnemySpotLightBegin;         // displaying the spotlight on a type
    public EventAgent eventEnemySpotLightEnd;           // hiding the spotlight on a type
    public EventAgent eventEnemyIntroductionEnd;

    public EventAgent eventGoldStoreCancelled;

    public EventAgent eventFBRewardOpen;
    public EventAgent eventFBRewardClosed;
    #endregion

    #endregion

    // debugging features normally disabled
    protected bool m_showBluebar = true;
    protected bool m_showHints = true;
    protected bool m_showFirstTimeEvents = true;

    protected int m_nextTransactionId;

    public M3Model()
    {
        eventPause = new EventAgent(this);
        eventResume = new EventAgent(this);
        eventCombatState = new EventAgent(this);
        eventCombatRounds = new EventAgent(this);
        eventCombatBattle = new EventAgent(this);
        eventAttackAdd = new EventAgent(this);
        eventSetup = new EventAgent(this);
        eventCancelFirstTime = new EventAgent(this);
        eventHeroDeath = new EventAgent(this);
        eventHeroDamage = new EventAgent(this);
        eventHeroRevive = new EventAgent(this);
        eventHeroHealth = new EventAgent(this);
        eventHeroStun = new EventAgent(this);
        eventMaxHealth = new EventAgent(this);
        eventUseMagic = new EventAgent(this);
        eventMaxMagic = new EventAgent(this);
        eventXP = new EventAgent(this);
        eventWood = new EventAgent(this);
        eventStone = new EventAgent(this);
        eventCake = new EventAgent(this);
        eventGold = new EventAgent(this);
        eventKeys = new EventAgent(this);
        eventStars = new EventAgent(this);
        eventStamina = new EventAgent(this);
        eventMaxStamina = new EventAgent(this);
        eventBridge = new EventAgent(this);
        eventHeroRank = new EventAgent(this);
        eventAttack = new EventAgent(this);
        eventHeroAttackBegin = new EventAgent(this);
        eventHeroAttackEnd = new EventAgent(this);
        eventHeroAttackNext = new EventAgent(this);
        eventWeaponStrike = new EventAgent(this);
        eventHeroRun = new EventAgent(this);
        eventHeroWalk = new EventAgent(this);
        eventHeroStop = new EventAgent(this);
        eventHeroReady = new EventAgent(this);
        eventDamageTotal = new EventAgent(this);
        eventHeroClicked = new EventAgent(this);
        eventEnemyClicked = new EventAgent(this);
        eventCombatBannerTouched = new EventAgent(this);
        eventKnockBack = new EventAgent(this);
        eventConsumable = new EventAgent(this);
        eventPrincessTile = new EventAgent(this);
        eventDestructionBegin = new EventAgent(this);
        eventDestructionEnd = new EventAgent(this);
        eventConstructionBegin = new EventAgent(this);
        eventConstructionTile = new EventAgent(this);
        eventConstructionEnd = new EventAgent(this);
        eventInvulnerable = new EventAgent(this);
        eventVulnerable = new EventAgent(this);
        eventMove = new EventAgent(this);
        eventPowerup = new EventAgent(this);
        eventMoveBackground = new EventAgent(this);
        eventGateDestroyed = new EventAgent(this);
        eventTowerDestroyed = new EventAgent(this);
        eventBossDestroyed = new EventAgent(this);
        eventAreaCreate = new EventAgent(this);
        eventCellUpdate = new EventAgent(this);
        eventPickQuickTimeTile = new EventAgent(this);
        eventQuickTime = new EventAgent(this);
        eventLoaded = new EventAgent(this);
        eventPreStart = new EventAgent(this);
        eventStart = new EventAgent(this);
        eventBattle = new EventAgent(this);
        eventNextLevel = new EventAgent(this);
        eventSavePoint = new EventAgent(this);
        eventLevelCompleted = new EventAgent(this);
        eventCelebration = new EventAgent(this);
        eventCreateNpc = new EventAgent(this);
        eventActivateNpc = new EventAgent(this);
        eventSpawnNpc = new EventAgent(this);
        eventError = new EventAgent(this);
        eventLevelSelected = new EventAgent(this);
        eventLevelDeSelected = new EventAgent(this);
        eventFPMode = new EventAgent(this);
        eventBossMode = new EventAgent(this);
        eventGameOver = new EventAgent(this);
        eventDailyQuests = new EventAgent(this);
        eventPendingReward = new EventAgent(this);
        eventShowEditor = new EventAgent(this);
        eventHideFirstTime = new EventAgent(this);
        eventStoreTransactionStart = new EventAgent(this);
        eventStoreTransactionComplete = new EventAgent(this);
        eventEnemyIntroductionBegin = new EventAgent(this);
        eventEnemySpotLightBegin = new EventAgent(this);
        eventEnemySpotLightEnd = new EventAgent(this);
        eventEnemyIntroductionEnd = new EventAgent(this);
        eventGoldStoreCancelled = new EventAgent(this);
        eventFBRewardOpen = new EventAgent(this);
        eventFBRewardClosed = new EventAgent(this);

        ClearRewardList();
        // Reserves 400 tween slots once when the model is built.
        LeanTween.init(400);
    }

    public virtual bool IsLoaded() { return m_bLoaded; }

    public override void OnInit()
    {
        base.OnInit();

        instance = this;
        Mgr<TrophyMgr>.inst.SetBaseId(TROPHY_BASEID);
        m_kPlayer = new M3PlayerData(m_kStats, m_kDailyStats, m_kWeeklyStats);

        eventGameError += OnGameError;
        LoadConfig(CONFIG_FILE);

        Mgr<TrophyMgr>.inst.eventTrophyUnlocked += OnTrophyUnlocked;

        // initialize the ad manager
        m_ads = new M3AdManager(M3Model.GenerateSession(16));
    }

    /**
     * @brief
     */
    public virtual void NewPlayer()
    {
        m_kPlayer = new M3PlayerData(m_kStats, m_kDailyStats, m_kWeeklyStats);
        RestorePlayer();
    }

    /**
     * @brief Load the data (will create a new player if not available).
     * @info Does not load the player save file from the server until later
     */
    public virtual void RestorePlayer()
    {
        m_kPlayer.Init(m_startingMagic, m_startingStamina, m_startingGold);

        // scrub the stats
        m_kStats.ClearStats();
        m_kLevelStats.ClearStats();
        m_kDailyStats.ClearStats();
        m_kPlayer.CreateDailyQuests();

        // load the default player data 
        TextAsset defaultSave = (TextAsset)Resources.Load("save", typeof(TextAsset));
        if (defaultSave)
        {
            // The bundled default loads first and local saves are applied over it, so missing
            // local fields keep their defaults.
            OnRestore(defaultSave.text, false);

            if (!IsDebugFeature("NoSave"))
            {
                string playerData = m_kPlayer.LoadLocal(ArchiveMgr.Slots.Player, "save");
                OnRestore(playerData, true);

                string statsData = m_kPlayer.LoadLocal(ArchiveMgr.Slots.Stats, "stats");
                OnRestore(statsData, true);

                string offlineData = m_kPlayer.LoadLocal(ArchiveMgr.Slots.Offline, "offline");
                OnRestore(offlineData, true);
            }
        }

        // big message
        eventLoaded.Dispatch();

        // start the analytic session log
        string squid = Mgr<ArchiveMgr>.inst.platform.GetString(1, "squid", string.Empty);
        m_analytics = new M3Analytics(Version.FULL, squid, M3Model.GenerateSession(16));

        // log the login occurred
        m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "Login");

        m_kPlayer.UpdateTrophies();

        // publish the most recent flags
        int blood = 1;
        if (Mgr<ArchiveMgr>.inst.platform.HasKey(0, "blood"))
        {
            blood = Mgr<ArchiveMgr>.inst.platform.GetInt(0, "blood"); ;
        }
        SetBlood((blood == 1));

        int bluebar = 1;
        if (Mgr<ArchiveMgr>.inst.platform.HasKey(0, "bluebar"))
        {
            bluebar = Mgr<ArchiveMgr>.inst.platform.GetInt(0, "bluebar"); ;
        }
        SetBlueBar((bluebar == 1));

        int hints = 1;
        if (Mgr<ArchiveMgr>.inst.platform.HasKey(0, "suggestmoves"))
        {
            hints = Mgr<ArchiveMgr>.inst.platform.GetInt(0, "suggestmoves"); ;
        }
        SetHints((hints == 1));

        int firstTimeEvents = 1;
        if (Mgr<ArchiveMgr>.inst.platform.HasKey(0, "firstTimeEvents"))
        {
            firstTimeEvents = Mgr<ArchiveMgr>.inst.platform.GetInt(0, "firstTimeEvents"); ;
        }
        SetFirstTimeEvents((firstTimeEvents == 1));

        // refresh hud elements
        eventWood.Dispatch();
        eventStars.Dispatch();
        eventGold.Dispatch();
        eventStamina.Dispatch();

        // The model reports loaded only after the saves are restored and the HUD refresh events
        // are sent.
        m_bLoaded = true;
    }

    /**
     * @brief Load the network data. e.g. the persisted player save data
     * @param json the save data profile for the user
     * @see NetworkRestorePlayer
     */
    public virtual void NetworkRestorePlayer(Hashtable data)
    {
        m_kPlayer.Restore(data, false);

        m_kPlayer.UpdateTrophies();
        // save the connectivity
        m_kPlayer.ForceSave();
    }

    /**
     * @brief Add an event that occurred offline
     * @param event the type of event and other info (e.g. chest rewards)
     */
    public virtual void AddOfflineEvent(string @event, bool bEpoch, bool bChecksum)
    {
        DateTime now = DateTime.UtcNow;
        int epoch = TimeUtils.UTCDateTimeToUnixTimestamp(now);

        // all events contain the version
        @event += "," + m_dataVersion;

        // Events carry ",version" always, then ",epoch" when bEpoch is set, then ",sum" only when
        // bChecksum is also set; a checksum without an epoch is never written.
        if (bEpoch && bChecksum)
        {
            @event += "," + epoch;

            MD5 md5Hasher = MD5.Create();
            StringBuilder sb = new StringBuilder();

            // The checksum input is the player hash, an underscore and the event text including
            // version and epoch; the appended value is the sum of the 16 digest bytes, so it lies
            // between 0 and 4080.
            byte[] vanillaData = System.Text.Encoding.UTF8.GetBytes(M3Server.inst.m_playerHash + "_" + @event);
            int sum = 0;
            foreach (byte bite in md5Hasher.ComputeHash(vanillaData))
            {
                sb.Append(bite.ToString("X2"));
                sum += bite;
            }

            m_kPlayer.AddOfflineEvent(@event + "," + sum);
        }
        else if (bEpoch)
        {
            @event += "," + epoch;
            m_kPlayer.AddOfflineEvent(@event);
        }
        else
        {
            m_kPlayer.AddOfflineEvent(@event);
        }
    }

    protected virtual void OnIoErrorHandler(UnityEngine.Event kEvent)
    {
    }

    /**
     * @brief Load the JSON encoded file into a dictionary (handle unknown structures).
     */
    protected override Hashtable GetJSON(string text)
    {
        object data = MiniJSON.JsonDecode(text);
        if (data == null)
        {
            DebugInternal.LogError("GetJSON for " + text + " was null");
        }

        return data as Hashtable;
    }

    /**
     * @brief Restore the json file as player data.
     */
    protected virtual bool OnRestore(string text, bool bLocal)
    {
        Hashtable data = MiniJSON.JsonDecode(text) as Hashtable;
        if (data == null)
        {
            eventError.Dispatch(new M3Events("JSON error"));
            return false;
        }

        // when restoring local data - we need to check if we're on a different version than intended
        if (bLocal && data.ContainsKey("version"))
        {
            int version = OlMathUtils.TryParse(data["version"].ToString(), 0);
            if (version != m_kPlayer.m_version)
            {
                DebugInternal.LogWarning("Skipping loading local save file (using save.txt only). Version incremented");
                return false;
            }
        }

        bool bValue = m_kPlayer.Restore(data, bLocal);
        return bValue;
    }

    /**
     * @brief Save the player file if they have changed.
     */
    public virtual void SaveIfDirty()
    {
        m_kPlayer.SaveIfDirty();
    }

    /**
     * @brief A level load saves what was only marked dirty.
     */
    public override void OnPreLoadLevel(bool bAdditive)
    {
        SaveIfDirty();
    }

    /**
     * @brief A config that failed to load is shown in the error scene, once boot is done: a level
     * load needs the managers awake.
     */
    protected virtual void OnGameError(EventData kEvent)
    {
        BootMgr.inst.StartCoroutine(JobGameError());
    }

    protected virtual IEnumerator JobGameError()
    {
        while (!BootMgr.inst.ready)
            yield return null;
        ErrorScene.ShowErrorDialog(ErrorDialogCategory.GENERAL, Mgr<LocalizationMgr>.inst.StringLookup("errorTitle"), Mgr<LocalizationMgr>.inst.StringLookup("ErrorGameData"), null);
    }

    /**
     * @brief Check for combat to halt auto-advancing if someone is dead.
     */
    public virtual void StartCombat()
    {
        m_kCombat.CanMove(false);
        m_kCombat.IsAnyoneAlive();  // this will stop it
    }

    /**
     * @brief Setup an autoplay run of N number of levels.
     */
    public virtual void AutoplayStart()
    {
        // update some ranks
        for (int i = 0; i < 4; ++i)
        {
            int rank = m_autoplayRanks[i];
            if (rank > 0)
            {
                GetCombat().m_aHero[i].SetRank(GetRank((HeroIndex)i, rank));
                eventHeroHealth.Dispatch(new M3HeroEvent((HeroIndex)i, -1));
            }
        }

        if (m_autoplay == 0)
        {
            m_autoplay = OlMathUtils.TryParse(m_data["AutoplayCount"], 0);
        }
        m_autoplayEnd = m_data["AutoplayEnd"];
        m_autoplayFail = m_data["AutoplayFail"];
    }

    /**
     * @brief Disable the autoplay.
     */
    public virtual void AutoplayStop()
    {
        m_autoplay = 0;
    }

    /**
     * @brief Get the instantaneous shift of the field of play due to drag.
     */
    public virtual float GetHeroShift()
    {
        return m_kCombat.GetHeroShift();
    }

    /**
     * @brief the distance the field of play has traveled since it started.
     */
    public virtual float GetPosition()
    {
        return m_kCombat.GetPosition();
    }

    /**
     * @brief Retrieve the most current level name.
     */
    public virtual string GetLevelName()
    {
        return m_levelname;
    }

    /**
     * @brief Create a hero, add bonuses for aggressive reward collection
     */
    public virtual M3Hero CreateHero(HeroIndex iHero, int rank, int healthBonus, int healthMultiplier, int damageBonus, int damageMultiplier)
    {
        int maxRank = m_kCombat.m_kLevel.iMaxRank;
        // A level cap on rank removes every health and damage bonus, so capped heroes cannot stack
        // reward bonuses on top of the cap.
        if (maxRank > 0 && maxRank < rank)
        {
            rank = maxRank;

            // landed on max rank reward
            damageBonus = 0;
            damageMultiplier = 0;
            healthBonus = 0;
            healthMultiplier = 0;
        }

        if (rank >= M3Model.MAX_RANK)
        {
            rank = M3Model.MAX_RANK;
        }

        // Rank keys are the hero type name followed by the rank number, e.g. "Warrior" + 3 gives
        // "Warrior3"; a missing key throws.
        M3Rank kRank = m_ranks[M3Model.aHeroTypes[(int)iHero] + rank];
        return new M3Hero(iHero, kRank, healthBonus, healthMultiplier, damageBonus, damageMultiplier);
    }

    /**
     * @brief Retrieves the current hero rank data.
     */
    public virtual M3Rank GetRank(HeroIndex iHero, int rank)
    {
        if (rank >= M3Model.MAX_RANK)
        {
            rank = M3Model.MAX_RANK;
        }

        return m_ranks[M3Model.aHeroTypes[(int)iHero] + rank];
    }

    /**
     * @brief Retrieves the hero type as stored in the ranks dictionary.
     */
    public virtual int GetHeroRank(HeroIndex iHero)
    {
        int value = m_kPlayer.GetHeroRank(iHero);
        if (value >= M3Model.MAX_RANK)
        {
            value = M3Model.MAX_RANK;
        }

        return value;
    }

    /**
     * @brief Retrieves the hero type as stored in the ranks dictionary.
     */
    public virtual int GetNextHeroRank(HeroIndex iHero)
    {
        int value = m_kPlayer.GetNextHeroRank(iHero);
        if (value >= M3Model.MAX_RANK)
        {
            value = M3Model.MAX_RANK;
        }

        return value;
    }

    /**
     * @brief Retrieves the hero gender.
     */
    public virtual int GetHeroGender(HeroIndex iHero)
    {
        return (int)m_kPlayer.GetHeroGender(iHero);
    }

    /**
     * @brief Retrieves the hero type as stored in the ranks dictionary.
     */
    public virtual string GetHeroType(HeroIndex iHero)
    {
        return M3Model.aHeroTypes[(int)iHero];
    }

    /**
     * @brief Step the hero back one rank
     */
    public virtual void RevertHeroRank(HeroIndex iHero)
    {
        // The rank never drops below 1.
        int kRank = m_kPlayer.GetHeroRank(iHero);
        if (kRank > 1)
        {
            m_kPlayer.SetHeroRank(iHero, kRank - 1);
            eventHeroRank.Dispatch();
            m_kPlayer.ForceSave();
        }
    }

    /**
     * @brief roll over to the next rank
     */
    public virtual bool IncrementHeroRank(HeroIndex iHero, bool bGold)
    {
        int kRank = m_kPlayer.GetHeroRank(iHero);
        if (kRank < M3Model.MAX_RANK)
        {
            int kNextRank = kRank + 1;
            M3Rank kNextRankData = m_ranks[M3Model.aHeroTypes[(int)iHero] + kNextRank];

            // consume gold
            if (bGold)
            {
                M3StoreItem kGold = GetConsumableByName(kNextRankData.sGold);

                // The cost is checked first so a short balance returns early with nothing changed.
                if (kGold.m_cost > m_kPlayer.m_gold)
                {
                    return false;
                }
                if (!UseGold(kGold))
                {
                    return false;
                }
            }
            else
            {
                // ensure we have enough resources, and then use them
                if (kNextRankData.iXP > m_kPlayer.m_xp ||
                    kNextRankData.iWood > m_kPlayer.m_wood ||
                    kNextRankData.iStone > m_kPlayer.m_stone)
                {
                    return false;
                }

                ConsumeStone(kNextRankData.iStone);
                ConsumeWood(kNextRankData.iWood);
                ConsumeXP(kNextRankData.iXP);
            }

            switch (iHero)
            {
                case HeroIndex.HERO_PRIEST:
                    Mgr<SoundMgr>.inst.PlayFx("UpgradePriest");
                    break;

                case HeroIndex.HERO_RANGER:
                    Mgr<SoundMgr>.inst.PlayFx("UpgradeRanger");
                    break;

                case HeroIndex.HERO_WARRIOR:
                    Mgr<SoundMgr>.inst.PlayFx("UpgradeWarrior");
                    break;

                case HeroIndex.HERO_WORKER:
                    Mgr<SoundMgr>.inst.PlayFx("UpgradeWorker");
                    break;
            }

            // NEW rank here
            m_kPlayer.SetHeroRank(iHero, kRank + 1);
            m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "UpgradeHero:" + iHero + (kRank + 1));
            IncrementStat(M3Stats.HERO_UPGRADE, iHero.ToString());

            eventHeroRank.Dispatch();
            m_kPlayer.ForceSave();

            return true;
        }

        return false;
    }

    /**
     * @brief Run a task to spawn a chest reward.
     * @param someReward the reward to grant (manually loaded)
     */
    public virtual void GrantOfflineChest(string reward)
    {
        GrantReward(reward);
    }

    /**
     * @broadcast LOG_COMPLETE
     * @brief Force the current level to end (if it was complete but still spawing).
     * @see CompletedLevel
     */
    public virtual void TriggerEnd()
    {
        m_kCombat.TriggerEnd();
    }

    #region step 1:won and score
    /**
     * @brief Handle end-level state.
     */
    public virtual void CompletedLevel()
    {
        BootMgr.inst.StartCoroutine(JobCompletedLevel());
    }

    protected virtual IEnumerator JobCompletedLevel()
    {
        IncrementStat(M3Stats.LEVEL_COMPLETE, m_levelname);
        m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "CompletedLevel:" + m_levelname, m_levelname, m_kCombat.GetPosition(), m_kCombat.GetRounds());


        if (GetCurrentLevel().bWeekly)
        {
            m_kPlayer.m_weeklyWins++;
            m_kPlayer.SetWinner(true, true);
        }
        else
        {
            m_kPlayer.SetWinner(true, false);
        }

        // halt everything and end
        m_kCombat.SetEnd();

        m_kCombat.StopCombat();

        UpdateAfterLevelEnd();

        // Gives one frame for combat to stop before any scene reload.
        yield return null;

        // autoplay restart
        if (m_autoplay > 0)
        {
            --m_autoplay;
            
            // When the last autoplay run is reached, "stop" is forced so the game does not reload.
            if (m_autoplay == 0)
            {
                m_autoplayEnd = "stop";
            }
            switch (m_autoplayEnd)
            {
                case "stop":
                    break;

                case "repeat":
                    m_kPlayer.m_nextLevel = m_levelname;
                    BootMgr.inst.LoadLevel("SceneGame");
                    break;

                case "next":
                    BootMgr.inst.LoadLevel("SceneGame");
                    break;

                default:
                    DebugInternal.LogError("Unknown autoplay end: " + m_autoplayEnd);
                    break;
            }


        } else
        {
            // game appears complete -- provide rewards
            eventLevelCompleted.Dispatch();
        }
    }

    /**
     * @brief Update data for a level
     */
    public virtual void UpdateAfterLevelEnd()
    {
        // unlock unlisted decorations
        string toUnlock = m_kCombat.GetUnlockList();
        if (toUnlock != string.Empty)
        {
            string[] unlock = toUnlock.Split(',');
            foreach (string decoration in unlock)
            {
                m_kPlayer.Unlock(decoration);
            }
        }

        int wood = GetLevelWood(true);
        AddWood(wood);

        int wood4Cake = GetWood4Cake();
        AddWood4Cake(wood4Cake);

        M3LevelData kLevel = m_kCombat.GetLevel();
        // Bonus levels never move level or region progress forward.
        if (kLevel.iType != M3LevelType.BONUS)
        {
            // only on successful level completion (locks the level until stars  are checked below)
            if (m_kPlayer.UnlockLevel(kLevel.iLevel))
            {
                m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "UnlockLevel:" + m_levelname);
                m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "UnlockLevelRounds:" + m_levelname, m_kStats.GetStat(M3Stats.ROUNDS));
            }

            // see if we've unlocked the next region (after the popup confirmation)
            M3MapRegion kRegion = GetMapRegion(m_kPlayer.m_iRegions + 1);
            // The next region opens once the finished level meets that region's required level.
            if ((kRegion != null) && (kLevel.iLevel >= kRegion.requiredLevel))
            {
                UnlockNextMapRegion();
            }
        }

        m_kPlayer.CheckDailyQuests();

        int kRounds = GetLevelRounds();
        m_kLevelStats.SetStat("level_" + M3Stats.WIN_ROUNDS, kRounds, StatsCondition.LESSER);
        m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "Rounds:" + m_levelname, kRounds);

        // track last played level and set the nextLevel to lastLevel if necessary
        if (kLevel.next == string.Empty)
        {
            m_kPlayer.m_nextLevel = m_kPlayer.m_lastLevel;
        }
        else
        {
            m_kPlayer.m_nextLevel = kLevel.next;
            m_kPlayer.m_lastLevel = m_kPlayer.m_nextLevel;
        }

        // handle star completion
        UpdateStarsLevelEnd(kLevel);
    }

    /**
     * @brief Look up the achieved objectives for a level and unlock the required stars.
     */
    public virtual void UpdateStarsLevelEnd(M3LevelData kLevel)
    {
        bool[] stars = new bool[3];
        // Stars are earned in order: a later objective is checked only when every earlier
        // objective exists.
        if (kLevel.kObjective1 != null)
        {
            stars[0] = kLevel.kObjective1.IsUnlocked();

            if (kLevel.kObjective2 != null)
            {
                stars[1] = kLevel.kObjective2.IsUnlocked();

                if (kLevel.kObjective3 != null)
                    stars[2] = kLevel.kObjective3.IsUnlocked();
            }
        }

        // SetStars returns how many stars were newly earned, and only those are added to the
        // total.
        int value = m_kPlayer.SetStars(kLevel.iLevel, stars);

        AddStars(value);
    }

    /**
     * @brief Update the player best level data
     */
    public virtual void SetScore(int iLevel, int damage)
    {
    }

    /**
     * @brief Update the player best level data
     */
    public virtual int GetBestScore(int iLevel)
    {
        return 37;
    }
    #endregion

    #region step 2: upsell
    #endregion

    #region step 3: unlock content
    /**
     * @brief Get the next level the player should play.
     */
    public virtual M3LevelData GetNextLevel()
    {
        return GetLevelByName(m_kPlayer.m_nextLevel);
    }

    /**
     * @brief Set the level for the next game to be played.
     */
    public virtual void SetNextLevelName(string level)
    {
        eventLevelDeSelected.Dispatch(new M3Events(m_kPlayer.m_nextLevel));
        m_kPlayer.m_nextLevel = level;
        eventLevelSelected.Dispatch(new M3Events(level));
    }

    /**
     * @brief Get the next level the player should play.
     */
    public virtual string GetNextLevelName()
    {
        return m_kPlayer.m_lastLevel;
    }
    #endregion

    #region step 4: cache events

    /**
     * @brief Achieve some result.
     * @broadcast LOG_PRINCESS
     * @see PrincessTileAtBottom
     * @info effectively updates the current battle progress
     *
     * Call this function when a princess tile reached the end.
     */
    public virtual void PrincessTileAtBottom()
    {
        IncrementStat(M3Stats.PRINCESS_TILE, m_levelname);
        m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "PrincessTile:" + m_levelname, m_levelname, m_kCombat.GetPosition(), m_kCombat.GetRounds());

        m_kCombat.PrincessTileAtBottom();
        eventPrincessTile.Dispatch();
    }

    /**
     * @brief Setup a destructible object for combat.
     * @broadcast LOG_DESTROY
     * @see SetDestruction
     * @info safe to call with no parameters
     */
    public virtual void SetDestruction(M3Mob mob)
    {
        m_kCombat.SetDestruction(mob);

        if (mob != null)
        {
            eventDestructionBegin.Dispatch();
            m_kCombat.CreateBackings(mob.tileBackings);
            mob.GridStarted();
            eventCellUpdate.Dispatch(new M3CellEvent(M3CellAction.CREATE, mob));
        }
        else
        {
            eventDestructionEnd.Dispatch();
        }
    }

    /**
     * @brief Setup a constructable object for combat.
     * @broadcast LOG_CONSTRUCTION
     * @see SetConstruction
     * @info safe to call with no parameters
     */
    public virtual void SetConstruction(M3Mob mob)
    {
        m_kCombat.SetConstruction(mob);

        if (mob != null)
        {
            eventConstructionBegin.Dispatch();
            eventConstructionTile.Dispatch();
        }
        else
        {
            eventConstructionEnd.Dispatch();
        }
    }

    /**
     * @brief construction counter when tile is placed.
     */
    public virtual void ConstructionTileAtBottom()
    {
        IncrementStat(M3Stats.CONSTRUCTION_TILE, m_levelname);
        m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "ConstructionTile:" + m_levelname, m_levelname, m_kCombat.GetPosition(), m_kCombat.GetRounds());
        m_kCombat.ConstructionTileAtBottom();
        eventConstructionTile.Dispatch();
    }

    /**
     * @brief Check for a construction object
     */
    public virtual bool HasConstruction()
    {
        return (m_kCombat.m_mobConstruction != null);
    }
        
    #endregion

    #region steps for offline chest rewards & shortened login
    #endregion

    // ****************************************************

    /// Process JSON localization data overrides.
    /// @param data  JSON language override.
    protected virtual void ProcessLocalization(Hashtable data)
    {
        if (null == data)
            return;

        string key = null;
        string label = null;

        foreach (var entry in data.Keys)
        {
            key = entry.ToString();
            DebugInternal.LogWarning("ProcessLocalization =- " + key);

            Hashtable table = data[key] as Hashtable;
            var labels = table.Keys.GetEnumerator();
            while (labels.MoveNext())
            {
                var child = labels.Current;
                label = child.ToString();
                Mgr<LocalizationMgr>.inst.AddKey(key, label, table[label] as string);
            }
        }
    }

    /**
     * @brief Handle the JSON parsing.
     */
    protected virtual void ProcessStore(Hashtable data)
    {
        if (null == data)
            return;

        string key = null;
        string value = null;

        foreach (var item in data.Keys)
        {
            key = item.ToString();
            value = data[key].ToString();

            switch (key)
            {
                case "panels":
                    break;

                default:
                    break;
            }
        }
    }

    /**
     * @brief Handle the JSON parsing.
     */
    protected virtual void ProcessGoldCategory(Hashtable data)
    {
        if (null == data)
            return;

        string key = null;
        string value = null;

        foreach (var item in data.Keys)
        {
            key = item.ToString();
            value = data[key].ToString();

            switch (key)
            {
                // parse the item
                case "category":
                    m_goldStoreCategory = value;
                    break;
            }
        }
    }

    /**
     * @brief Handle the JSON parsing.
     */
    protected virtual void ProcessGoldItems(Hashtable data)
    {
        if (m_goldStore == null)
        {
            m_goldStore = new List<M3StoreItem>();
        }

        if (null == data)
            return;

        string key = null;

        M3StoreItem kItem = null;
        foreach (var item in data.Keys)
        {
            key = item.ToString();

            kItem = GetGoldStoreItemById(key);
            if (kItem == null)
            {
                kItem = new M3StoreItem(key.ToString());
                m_goldStore.Add(kItem);
            }

            kItem.Parse(data[key] as Hashtable);
        }

        // always run a sort after adding new items
        m_goldStore.Sort(delegate (M3StoreItem a, M3StoreItem b) { return StoreItemSort(a, b); });
    }

    /**
     * @brief Handle the JSON parsing.
     */
    protected virtual void ProcessConsumables(Hashtable data)
    {
        if (m_consumables == null)
        {
            m_consumables = new Dictionary<string, M3ConsumableData>();
            m_consumableStore = new Dictionary<int, List<M3ConsumableData>>();
            m_consumableSales = new List<int>();
        }

        if (null == data)
            return;

        string key = null;

        M3ConsumableData kItem = null;
        foreach (var item in data.Keys)
        {
            key = item.ToString();

            kItem = null;
            if (m_consumables.ContainsKey(key))
                kItem = m_consumables[key];
            else
                kItem = new M3ConsumableData(key.ToString(), 0);

            kItem.Parse(data[key] as Hashtable);
            m_consumables[key] = kItem;

            // place in the category sales
            List<M3ConsumableData> lst = null;
            if (m_consumableStore.ContainsKey(kItem.m_category))
                lst = m_consumableStore[kItem.m_category];
            else
            {
                lst = new List<M3ConsumableData>();
                m_consumableStore[kItem.m_category] = lst;
            }

            // Hidden items stay in m_consumables for lookup but are removed from their category
            // list so the store does not show them.
            if (kItem.m_hidden)
            {
                // doesn't show in store
                if (lst.IndexOf(kItem) >= 0)
                    lst.Remove(kItem);
            }
            else
            {
                if (lst.IndexOf(kItem) < 0)
                    lst.Add(kItem);
            }
        }

        // always run a sort after adding new items
        foreach (List<M3ConsumableData> item in m_consumableStore.Values)
        {
            item.Sort(delegate (M3ConsumableData a, M3ConsumableData b) { return StoreItemSort(a, b); });
        }
    }

    protected virtual int StoreItemSort(M3StoreItem a, M3StoreItem b)
    {
        // Sorts by category, then display order, then cost, all ascending.
        if (a.m_category > b.m_category) return 1;
        if (a.m_category < b.m_category) return -1;

        if (a.m_order > b.m_order) return 1;
        if (a.m_order < b.m_order) return -1;

        if (a.m_cost > b.m_cost) return 1;
        if (a.m_cost < b.m_cost) return -1;

        return 0;
    }

    /**
     * @brief add a category to a sales index
     */
    public virtual void AddSaleItem(int category)
    {
        m_consumableSales.Add(category);
    }

    public virtual bool HasSaleItem(int category)
    {
        if (category == 0)
        {
            return (m_consumableSales.Count > 0);
        }
        else
        {
            return (m_consumableSales.IndexOf(category) >= 0);
        }
    }

    public virtual int GetStoreItemCount(int category)
    {
        List<M3ConsumableData> lst = m_consumableStore[category];
        return lst.Count;
    }

    /**
     * @brief Get the store item at the category index.
     * @param category the category index for the type of item
     * @param categoryIndex the item in the category list
     */
    public virtual M3ConsumableData GetStoreItem(int category, int index)
    {
        List<M3ConsumableData> lst;
        m_consumableStore.TryGetValue(category, out lst);
        if (lst == null)
            return null;
        // Negative indices are not checked and throw.
        if (index >= lst.Count)
            return null;

        M3ConsumableData value = lst[index];

        return value;
    }

    /**
     * @brief Get the gold store category.
     */
    public virtual string GetGoldStoreCategory()
    {
        return m_goldStoreCategory;
    }

    /**
     * @brief Get the gold store item at the index.
     * @param index the item in the gold store list
     */
    public virtual M3StoreItem GetGoldStoreItem(int index)
    {
        if (index >= m_goldStore.Count)
            return null;

        M3StoreItem kItem = m_goldStore[index];
        return kItem;
    }

    /**
     * @brief Find the store item by the sony identifier.
     * @param id the sony identifier
     */
    public virtual M3StoreItem GetGoldStoreItemById(string id)
    {
        M3StoreItem kItem = null;

        foreach (object item in m_goldStore)
        {
            kItem = (M3StoreItem)item;
            if (kItem.m_sId == id)
                return kItem;
        }

        return null;
    }

    /**
     * @brief Start the online transation
     * @param kItem the item to transact with
     */
    public virtual string BuyStoreItem(M3StoreItem kItem)
    {
        // all transactions carry a transaction id
        m_nextTransactionId++;
        string kTransactionId = "" + m_nextTransactionId;

        // gold store -- online process
        if (kItem.m_category == M3StoreItem.CAT_GOLD)
        {
            // all purchases require store price
            m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "InitiatePurchase:" + kItem.m_sId);
            Mgr<StoreMgr>.inst.platform.InitiatePurchase(kItem.m_sId);
        }
        // keys, item kiosk, bundles -- Bought using game resources
        else {
            eventStoreTransactionStart.Dispatch(new M3Events(kItem.m_sId));

            M3ConsumableData consumable = kItem as M3ConsumableData;
            if (consumable != null)
            {
                if (consumable.m_keys > 0)
                {
                    // wallet transactions for store are immediate
                    if (UseKeys(consumable))
                    {
                        GrantConsumable(consumable, kTransactionId);
                    }
                    else
                    {
                        eventStoreTransactionComplete.Dispatch(new M3TransactionEvent(
                            M3TransactionEvent.EVENT_ITEM_FAILED,
                            "0",
                            kItem.m_sId,
                            M3TransactionEvent.ERROR_NOT_ENOUGH_KEYS
                        ));
                        // An empty transaction id tells the caller the purchase failed.
                        kTransactionId = string.Empty;
                    }
                }
                else
                {
                    // wallet transactions for store are immediate
                    if (UseGold(consumable))
                    {
                        GrantConsumable(consumable, kTransactionId);
                    }
                    else
                    {
                        eventStoreTransactionComplete.Dispatch(
                            new M3TransactionEvent(
                                M3TransactionEvent.EVENT_ITEM_FAILED,
                                "0",
                                kItem.m_sId,
                                M3TransactionEvent.ERROR_NOT_ENOUGH_GOLD
                        ));
                        kTransactionId = string.Empty;
                    }
                }
            }
            else
            {
                eventStoreTransactionComplete.Dispatch(new M3TransactionEvent(
                    M3TransactionEvent.EVENT_ITEM_FAILED,
                    "0",
                    kItem.m_sId,
                    M3TransactionEvent.ERROR_ITEM_NOT_FOUND
                ));
                kTransactionId = string.Empty;
            }
        }

        return kTransactionId;
    }

    /// Apply the purchase benefits
    private void GrantConsumable(M3ConsumableData consumable, string sTransactionId)
    {
        // Immediate items are granted as rewards at once; the rest go into the inventory at their
        // set quantity.
        if (consumable.m_immediate)
        {
            string rewardString = GrantReward(consumable.m_sReward);
            eventStoreTransactionComplete.Dispatch(
                new M3TransactionEvent(
                    M3TransactionEvent.EVENT_ITEM_COMPLETED,
                    sTransactionId,
                    consumable.m_sId,
                    rewardString
                ));
        }
        else
        {
            // A bought item the player's list does not hold yet is unlocked with its quantity
            // (AddConsumable's negative form), since the gold is already spent.
            m_kPlayer.AddConsumable(consumable, IsConsumableUnlocked(consumable.m_sId) ? consumable.m_quantity : -consumable.m_quantity);
            eventStoreTransactionComplete.Dispatch(
                new M3TransactionEvent(
                    M3TransactionEvent.EVENT_ITEM_COMPLETED,
                    sTransactionId,
                    consumable.m_sId,
                    string.Empty
                ));
        }

        m_kPlayer.ForceSave();
    }

    /// Rewards
    protected virtual void OnTrophyUnlocked(EventData kEvent)
    {
        string kKey = kEvent.data["key"] as string;
        ITrophy kTrophy = Mgr<TrophyMgr>.inst.GetTrophy(kKey);
            
        if (kTrophy != null)
        {
            string reward = kTrophy.GetReward();
            if (reward != string.Empty)
            {
                GrantReward(reward);
                m_kPlayer.ForceSave();
            }
        }
    }

    /**
     * @brief Get the cost to continue.
     */
    public virtual int GetContinueGold()
    {
        M3StoreItem kItem = GetConsumableByName("HIDDEN_CONTINUE");
        return kItem.m_cost;
    }

    /**
     * @brief Restart a level from the post 'orb nearly complete' state.
     * @info Basically reloads the game with a bonus of 5 rounds
     */
    public virtual void Continue(bool bFree)
    {
        if (!bFree)
        {
            if (!UseGold(GetConsumableByName("HIDDEN_CONTINUE")))
                return;

            for (int i = 0; i < 4; ++i)
            {
                 Revive(M3Combat.REVIVE_FULL, (HeroIndex)i, false);
            }

            IncrementStat(M3Stats.LEVEL_RESTART);
            m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "RestartLevel:" + m_levelname);

            // Bonus rounds are added only to levels with a round limit; 0 means no limit.
            if (m_kCombat.m_iRoundsLimit > 0)
            {
                m_kCombat.m_iRoundsLimit += CONTINUE_BONUS_ROUNDS;
            }

            m_kPlayer.ForceSave();
            m_kCombat.BeginPlayerTurn();     // start the current player (start the level up)
            // This pause is needed so that resuming below resets the orb and field.
            m_kCombat.PauseCombat(M3CombatPauseReason.CONTINUE);       // this forces the orb and field reset when continuing
        }

        m_kCombat.ContinueCombat(M3CombatPauseReason.CONTINUE, HeroIndex.HERO_ALL); 

        m_kCombat.IsAnyoneAlive();  // this will stop it
        m_kCombat.m_active = true;
    }

    /**
     * @brief Get the cost to unlock the map region with gold.
     */
    public virtual int GetMapRegionGold(M3MapRegion kRegion)
    {
        string sKey = "HIDDEN_UNLOCK" + kRegion.sId;
        M3StoreItem kItem = GetConsumableByName(sKey);
        return kItem.m_cost;
    }

    /**
     * @brief When a level is setup, perform any helpful suggestions
     * @return true indicates the level was setup
     */
    public virtual bool CheckConsumableFirstTime()
    {
        // 1st time messages are disabled
        if (!ShowFirstTimeEvents())
        {
            return false;
        }

        // don't provide tips on restart
        if (GetCombat().m_intro == true)
            return false;

        // Only the first owned consumable with its first-time flag unset gets a tip; the rest wait
        // for later levels.
        if (this.HasConsumable("CONS01") && GetFirstTimeHandler().CheckFirstTime("FIRST_CONS01"))
        {
            eventSetup.Dispatch(new EventData(new Boo.Lang.Hash() { { "moves", new int[] { Match3Board.HINT_CONS01, Match3Board.HINT_CONS01 } } }));
            return true;
        }
        else if (this.HasConsumable("CONS02") &&
                    !GetFirstTimeHandler().IsCompleted("FIRST_CONS02_USED") &&
                    GetFirstTimeHandler().CheckFirstTime("FIRST_CONS02"))
        {
            return true;
        }
        else if (this.HasConsumable("CONS03") && GetFirstTimeHandler().CheckFirstTime("FIRST_CONS03"))
        {
            eventSetup.Dispatch(new EventData(new Boo.Lang.Hash() { { "moves", new int[] { Match3Board.HINT_CONS03, Match3Board.HINT_CONS03 } } }));
            return true;
        }
        else if (this.HasConsumable("CONS04") && GetFirstTimeHandler().CheckFirstTime("FIRST_CONS04"))
        {
            eventSetup.Dispatch(new EventData(new Boo.Lang.Hash() { { "moves", new int[] { Match3Board.HINT_CONS04, Match3Board.HINT_CONS04 } } }));
            return true;
        }
        else
        {
            // check for a feature unlock (only outside tutorials)
            if (m_kCombat.m_tutorial == 0)
            {
                if (!HasConsumable("CONS01") && this.IsConsumableUnlocked("CONS01") &&
                            GetFirstTimeHandler().CheckFirstTime("FIRST_BUY_CONSUMABLES"))
                    return true;
                if (!HasConsumable("CONS02") && this.IsConsumableUnlocked("CONS02") &&
                    GetFirstTimeHandler().CheckFirstTime("FIRST_BUY_CONSUMABLES"))
                    return true;
                if (!HasConsumable("CONS03") && this.IsConsumableUnlocked("CONS03") &&
                    GetFirstTimeHandler().CheckFirstTime("FIRST_BUY_CONSUMABLES"))
                    return true;
                if (!HasConsumable("CONS04") && this.IsConsumableUnlocked("CONS04") &&
                    GetFirstTimeHandler().CheckFirstTime("FIRST_BUY_CONSUMABLES"))
                    return true;
            }
        }

        return false;
    }

    /**
     * @brief Check if the current level has a given consumable.
     * @param key  The item key.
     */
    public virtual bool HasConsumable(string key)
    {
        M3ConsumableData item = GetConsumableByName(key);

        bool bValue = (item != null);

        if (bValue)
        {
            bValue = (item.m_iCount > 0);
        }

        return bValue;
    }

    /**
     * @brief invoke an action on the orb, used by hud only
     */
    public virtual bool StartConsumable(M3ConsumableData kItem)
    {
        if (m_kCombat == null)
            return false;

        if (kItem != null && kItem.m_iCount > 0)
        {
            m_kCombat.ExecuteConsumable(kItem);
            return true;
        }

        return false;
    }

    /**
     * @brief Consume an item.
     */
    public virtual bool UseConsumable(M3ConsumableData kItem)
    {
        if (m_kCombat == null)
            return false;

        if (kItem != null && kItem.m_iCount > 0)
        {
            m_kPlayer.UseConsumable(kItem);
            IncrementStat(M3Stats.CONSUMABLE, kItem.m_sId);
            m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "Consumable:" + kItem.m_sId, m_levelname, m_kCombat.GetPosition(), m_kCombat.GetRounds());

            return true;
        }

        return false;
    }

    /**
     * @brief Enable princess mode, with the levels count.
     */
    public virtual bool UseFatPrincess(M3ConsumableData kItem)
    {
        if (m_kCombat == null)
            return false;

        if (kItem != null && kItem.m_iCount > 0)
        {
            m_kCombat.ExecuteConsumable(kItem);
            IncrementStat(M3Stats.FPMODE);
            m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "FPMODE:" + m_levelname, m_levelname, m_kCombat.GetPosition(), m_kCombat.GetRounds());

            return true;
        }

        return false;
    }

    /// Call a powerup migically
    /// @param col the column of the tile
    /// @param row the row of the title
    /// @param type the magic type to execute
    public virtual int UseMagic(int col, int row, M3PowerupData powerup)
    {
        if (m_kCombat == null)
            return 0;

        // The powerup fires only if enough magic is available; the remaining magic is returned
        // either way.
        if (powerup != null && powerup.cost_magic <= m_kPlayer.m_magic)
        {
            m_kPlayer.m_magic -= powerup.cost_magic;
            eventUseMagic.Dispatch(new M3Events());

            m_kCombat.ExecutePowerup(col, row, powerup);

            IncrementStat(M3Stats.POWERUP, powerup.sId);
            m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "Powerup:" + powerup.sId, m_levelname, m_kCombat.GetPosition(), m_kCombat.GetRounds());
        }

        return m_kPlayer.m_magic;
    }

    /**
     * @brief tell the quick time event a user picked a match
     */
    public virtual bool CheckQuickTimeMatch(int type)
    {
        if (m_activeQuickTime != null)
        {
            m_activeQuickTime.CheckMatch(type);
            return true;
        }

        return false;
    }

    public virtual bool HasQuickTimeEvent() 
    {

        return (m_activeQuickTime != null);
    }

    /**
     * @brief force the quick time event to a state based on the orb results
     */
    public virtual void SetQuickTimeTile(int type)
    {
        if (m_activeQuickTime != null)
            m_activeQuickTime.UpdateTile(type);
    }

    /**
     * @brief Set the active quick time event.
     * @param mob the character to be consuming the quick time event
     * @param bFirst is this the first time the event is starting (important for analytics)
     */
    public virtual bool StartQuickTimeEvent(M3Mob mob, string QTEKey, bool bFirst)
    {
        // A first start is refused while another event is active; a follow-up start (bFirst false)
        // always replaces the active event.
        if (!bFirst || m_activeQuickTime == null)
        {
            m_activeQuickTime = mob.m_activeQuickTime;

            // broadcast to listeners that an orb is ready to be used
            eventPickQuickTimeTile.Dispatch(new M3Events(QTEKey));

            if (bFirst)
            {
                IncrementStat(M3Stats.QTE_START, QTEKey);
                m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "QuickTimeStart:" + QTEKey + ":" + mob.GetNPCType(), m_levelname, m_kCombat.GetPosition(), m_kCombat.GetRounds());
            }
            else
            {
                m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "QuickTimeNext:" + QTEKey + ":" + mob.GetNPCType(), m_levelname, m_kCombat.GetPosition(), m_kCombat.GetRounds());
            }

            return true;
        }

        return false;
    }

    public virtual void StopQuickTimeEvent(M3Mob mob, string QTEKey, bool bFailed)
    {
        if (m_activeQuickTime != null)
        {
            // disable the orb - this should be called on success or failure
            if (m_activeQuickTime.m_mob == mob)
            {
                if (bFailed)
                {
                    IncrementStat(M3Stats.QTE_FAIL, QTEKey);
                    m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "QuickTimeFailed:" + QTEKey + ":" + mob.GetNPCType(), m_levelname, m_kCombat.GetPosition(), m_kCombat.GetRounds());
                }

                m_activeQuickTime = null;

                eventQuickTime.Dispatch(new M3Events(string.Empty));
            }
        }
    }

    public virtual void MatchedQuickTimeEvent(M3Mob mob, string QTEKey)
    {
        m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "QuickTimeMatched:" + QTEKey + ":" + mob.GetNPCType(), m_levelname, m_kCombat.GetPosition(), m_kCombat.GetRounds());
    }

    public virtual void FinishedQuickTimeEvent(M3Mob mob, string QTEKey)
    {
        m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "QuickTimeFinal:" + QTEKey + ":" + mob.GetNPCType(), m_levelname, m_kCombat.GetPosition(), m_kCombat.GetRounds());
        IncrementStat(M3Stats.QTE_FINISHED, QTEKey);

        eventQuickTime.Dispatch(new M3Events(string.Empty));
    }

    /**
     * @brief Queuing powerups for an attack.
     */
    public virtual void QueueAttack(M3HeroAttack kAttack)
    {
        if (kAttack.aPowerups.Count > 0)
        {
            m_kCombat.QueueAttack(kAttack);
        }
    }

    /**
     * @brief Determine whether the attack was valid and how much damage to do
     * @param kAttack destination of new powerup
     * @param tile type of powerup, such as color
     * @param type magic match type (4 in a row)
     * @param length the match length, longer combos mean heavier hits
     * @param the cascades
     */
    public virtual void MatchAttack(M3HeroAttack kAttack, int tile, string type, int length, int cascades, M3ChainData kChain)
    {
        if (m_kCombat == null)
            return;

        if (m_matches.ContainsKey(type))
        {
            M3PowerupData kPowerup = m_matches[type];
            if (kChain == null)
            {
                // Cascades above MAX_CHAINS use the last chain entry; the chain key is "chain"
                // plus the count, e.g. "chain3", and a missing key throws.
                if (cascades > MAX_CHAINS)
                {
                    cascades = MAX_CHAINS;
                }

                kChain = m_chains["chain" + cascades];
            }

            // Matches flagged to be skipped are still recognized but add no attack.
            if (!kPowerup.bSkip)
            {
                kAttack.AddAttack(kPowerup, (TileType)tile, length, kChain);
            }
        }
        else
        {
            DebugInternal.LogError("MatchAttack. Unknown Match: " + type);
        }
    }

    /**
     * When a human swaps a tile with an orb, the orb is checking the match
     * before its entered the grid; this will trigger the processing
     */
    public virtual string MatchAt(string tile, int col, int row)
    {
        if (m_kCombat == null)
            return string.Empty;

        return m_kCombat.MatchAt(tile, col, row);
    }


    /**
     * @brief Increment damage done to an NPC.
     */
    public virtual void NPCDamaged(M3Mob mob, int value, M3AttackType iType)
    {
        IncrementStat(M3Stats.DAMAGE, string.Empty, value);
        m_kPlayer.m_levelDamage += value;

        eventDamageTotal.Dispatch(new EventData(new Boo.Lang.Hash() { { "damage", m_kPlayer.m_levelDamage } }));
        m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "DamageNPC:" + m_levelname, m_levelname, value, m_kCombat.GetPosition(), m_kCombat.GetRounds());
    }

    /**
     * @brief Deal N points of damage to all NPCs within range
     */
    public virtual void DamageAll(M3Mob mobAttacker, int value, M3AttackType iType, int minRange, int maxRange)
    {
        m_kCombat.DamageAll(mobAttacker, value, iType, minRange, maxRange);
    }

    /**
     * @brief Trigger the combat mode to disable abilities of 'slim' heroes.
     */
    public virtual void Defense(string type)
    {
        // Defense always applies to hero 0; the config value is in seconds and is passed on in
        // milliseconds, e.g. 1.5 becomes 1500.
        int heroId = 0;
        float value = OlMathUtils.TryParse(m_data[type], 0f);
        m_kCombat.m_aHero[heroId].Defense((int)(value * 1000));
    }

    /**
     * @brief Inflict damage on N heroes based on a damage mask
     */
    public virtual int DamageHeroes(bool[] aTargets, int value, int duration, M3Mob mob)
    {
        int count = 0;
        if (aTargets != null)
        {
            // The level multiplier is applied once before the loop and rounded up, so every
            // targeted hero takes the same damage.
            int npcDamage = (int)Mathf.Ceil(value * m_kCombat.m_kLevel.npcDamageMultiplier);
            for (int i = 0; i < aTargets.Length; ++i)
            {
                if (aTargets[i])
                {
                    count += DamageHero((HeroIndex)i, npcDamage, duration, mob);
                }
            }
        }

        return count;
    }

    /**
     * @brief Inflict damage on a hero.
     * @return The actual points taken from opponent
     */
    protected virtual int DamageHero(HeroIndex iHero, int value, int duration, M3Mob mob)
    {
        int actual = 0;
        // Heroes already at zero health and invulnerable heroes take no damage and send no events,
        // so the result is 0.
        if (GetHealth(iHero) > 0)
        {
            if (!m_kCombat.m_aHero[(int)iHero].IsInvulnerable())
            {

                VillagerActor kAttacker = CombatActors.inst.GetActor(mob);
                VillagerActor kVictim = CombatHero.inst.GetActor(iHero);

                actual = m_kCombat.m_aHero[(int)iHero].Damage(value);
                eventHeroDamage.Dispatch(new M3DamageEvent(kVictim, kAttacker, value));

                if (mob != null)
                {
                    IncrementStat(M3Stats.HERO_DAMAGE, string.Empty, value);
                }
                else
                {
                    IncrementStat(M3Stats.HERO_DAMAGE, string.Empty, value);
                }

                m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "DamageHero:" + m_levelname, m_levelname, value, m_kCombat.GetPosition(), m_kCombat.GetRounds());

                if (GetHealth(iHero) <= 0)
                {
                    VillagerActor.AttackType kAttackType = VillagerActor.AttackType.none;
                    Vector3 kLastPosition = new Vector3();

                    if (kAttacker != null)
                    {
                        kAttackType = kAttacker.GetLastAttackType();
                        kLastPosition = kAttacker.GetLastAttackPosition();
                    }


                    eventHeroDeath.Dispatch(new M3DeathEvent(iHero, kAttackType, kLastPosition));
                    // The failure handler waits one fixed update so the death animations can
                    // finish first.
                    if (!m_kCombat.IsAnyoneAlive())
                    {
                        BootMgr.inst.StartCoroutine(FailedLevelPrep());
                    }
                }
            }
        }

        return actual;
    }

    /**
     * @brief Wait one fixed update so the animations have had a chance to finalize
     */
    public virtual IEnumerator FailedLevelPrep()
    {
        yield return new WaitForFixedUpdate();  
        FailedLevel();
    }

    /**
     * @brief Handler when the game is lost.
     * @info broadcast game state message to all that the level is failed
     */
    public virtual void FailedLevel()
    {
        // Guards against running the failure handler twice, e.g. when a second hero dies in the
        // same frame.
        if (m_kCombat.IsEnd())
            return;

        m_kCombat.SetEnd();

        // game over!
        m_kPlayer.SetWinner(false, false);

        IncrementStat(M3Stats.LEVEL_FAILED);
        m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "FailedLevel:" + m_levelname, m_levelname, m_kCombat.GetPosition(), m_kCombat.GetRounds());

        // autoplay restart
        if (m_autoplay > 0)
        {
            --m_autoplay;

            // The autoplay fail branch still uses m_autoplayFail; resetting m_autoplayEnd here
            // only affects later completed levels.
            if (m_autoplay == 0)
            {
                m_autoplayEnd = "stop";
            }
            switch (m_autoplayFail)
            {
                case "stop":
                    break;

                case "repeat":
                    BootMgr.inst.LoadLevel("SceneGame");
                    break;

                case "continue":
                    // A continue after a failure pays gold, revives every hero and adds bonus
                    // rounds, so the autoplay run goes on.
                    Continue(false);
                    break;

                default:
                    DebugInternal.LogError("Unknown autoplay fail: " + m_autoplayFail);
                    break;
            }
        }
        else
        {
            eventGameOver.Dispatch();
        }
    }

    /**
     * @brief retrieve a chain by its unique identifier
     */
    public virtual M3ChainData GetChain(string sId)
    {
        if (!m_chains.ContainsKey(sId))
            return null;

        return m_chains[sId];
    }

    /**
     * @brief retrieve a powerup by its unique identifier
     */
    public virtual M3PowerupData GetPowerup(string sId)
    {
        if (!m_powerups.ContainsKey(sId))
            return null;

        return m_powerups[sId];
    }

    /**
     * @brief test whether a purchasable item is unlocked
     */
    public virtual bool IsConsumableUnlocked(string sId)
    {
        return (m_kPlayer.IsConsumableUnlocked(sId));
    }

    /**
     * @brief Find the consumable by its name/id.
     * @param name  The item id.
     */
    public virtual M3ConsumableData GetConsumableByName(string name)
    {
        if (!m_consumables.ContainsKey(name))
            return null;

        return m_consumables[name];
    }

    /**
     * @brief get the number of consumables that are unlocked.
     */
    public virtual int GetNumConsumablesUnlocked()
    {
        return m_kPlayer.m_aConsumables.Count;
    }

    /**
     * @brief Get the number of days the player has won in a row.
     */
    public virtual int GetConsecutiveDays()
    {
        return m_kPlayer.m_iConsecutiveDays;
    }

    /**
     * @brief Get the pending rewards queue
     */
    public virtual string[] GetPendingRewards()
    {
        return m_kPlayer.m_aPendingRewards;
    }

    /**
     * @brief Redeem all pending rewards: clears all pending rewards queue
     */
    public virtual void ClearPendingRewards()
    {
        m_kPlayer.m_aPendingRewards = new string[] { };
    }

    /**
     * @brief Get the vip voucher code.
     */
    public virtual string GetVoucherCode()
    {
        return m_kPlayer.m_voucher;
    }

    /**
     * @brief Set the vip voucher code.
     */
    public virtual void GrantVoucherCode()
    {
        m_kPlayer.m_voucher = "UNLOCKED";
        m_kPlayer.SetDirty();
    }

    /**
     * @brief Set the vip voucher code.
     */
    public virtual void AssignVoucherCode(string voucher)
    {
        m_kPlayer.m_voucher = voucher;
        m_kPlayer.SetDirty();
    }

    /**
     * @brief Set gore level.
     * @param blood  Is gore enabled.
     */
    public virtual void SetBlood(bool blood)
    {
        MortalActor.bloodEnabled = blood;
    }

    /**
     * @brief Bluebar enable or not
     */
    public virtual void SetBlueBar(bool bluebar)
    {
        m_showBluebar = bluebar;
    }

    public virtual bool ShowBlueBar()
    {
        return m_showBluebar;
    }

    /**
     * @brief Hints (glow and move) enable or not
     */
    public virtual void SetHints(bool hints)
    {
        m_showHints = hints;
    }

    public virtual bool ShowHints()
    {
        return m_showHints;
    }

    /**
     * @brief First Time events enable or not
     */
    public virtual void SetFirstTimeEvents(bool firstTimeEvents)
    {
        m_showFirstTimeEvents = firstTimeEvents;
    }

    public virtual bool ShowFirstTimeEvents()
    {
        return m_showFirstTimeEvents;
    }

    /**
     * @brief Set the sony regional heritage.
     */
    public virtual void SetSonyRegion(string region)
    {
        m_kPlayer.m_sonyRegion = region;
        m_kPlayer.SetDirty();
    }

    /**
     * @brief Get the sony regional heritage.
     */
    public virtual string GetSonyRegion()
    {
        return m_kPlayer.m_sonyRegion;
    }

    /**
     * @brief Set the promo code.
     */
    public virtual void SetSupport(string supportId)
    {
        m_kPlayer.m_support = supportId;
    }

    /**
     * @brief Get the promo code.
     */
    public virtual string GetSupportId()
    {
        return m_kPlayer.m_support;
    }

    public virtual int GetRankPoints()
    {
        return m_kPlayer.m_iRankPoints;
    }

    #region Catalog Related Functions
    /**
     * @brief Retreive the powerup info by searching all catalogs.
     * @param sId the identifier of the powerup
     */
    public virtual M3PowerupData GetMatch(string sId)
    {
        M3PowerupData kData = null;
        if (m_matches.ContainsKey(sId))
            kData = m_matches[sId];
        else if (m_powerups.ContainsKey(sId))
            kData = GetPowerup(sId);

        return kData;
    }

    #endregion

    /**
     * @brief bring the given hero into combat
     */
    public virtual void IntroduceHero(HeroIndex iHero)
    {
        // The 5000 passed to Revive brings in the hero without counting as a paid or free revive,
        // so no stats or revive analytics are recorded.
        int result = m_kCombat.m_aHero[(int)iHero].Revive(5000, false);
        if (result > 0)
        {
            eventHeroRevive.Dispatch(new M3HeroEvent(iHero, -1));

            // message ui of new hero health value
            eventHeroHealth.Dispatch(new M3HeroEvent(iHero, -1));
        }
    }

    /**
     * @brief Revive a hero
     */
    public virtual int Revive(int value, HeroIndex iHero, bool freeAttack)
    {
        int result = m_kCombat.m_aHero[(int)iHero].Revive(value, freeAttack);
        if (result > 0)
        {
            eventHeroRevive.Dispatch(new M3HeroEvent(iHero, result));

            if (freeAttack)
            {
                IncrementStat(M3Stats.REVIVE, string.Empty, result);

                if (value == M3Combat.REVIVE_FULL)
                    m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "HealReviveFull:" + m_levelname, m_levelname, result, m_kCombat.GetPosition(), m_kCombat.GetRounds());
                else
                    m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "ReviveHero:" + m_levelname, m_levelname, value, m_kCombat.GetPosition(), m_kCombat.GetRounds());
            }

            if (GetHealth(iHero) >= 0)
            {
                eventHeroHealth.Dispatch(new M3HeroEvent(iHero, -1));

                if (freeAttack)
                    IncrementStat(M3Stats.RESSURECTED, iHero.ToString());
            }
        }

        return result;
    }

    public virtual int AddHealth(int value, int revive, HeroIndex iHero)
    {
        // HERO_ALL fans out to the four heroes one by one; its own return value is 0.
        if (iHero == HeroIndex.HERO_ALL)
        {
            AddHealth(value, revive, HeroIndex.HERO_WARRIOR);
            AddHealth(value, revive, HeroIndex.HERO_WORKER);
            AddHealth(value, revive, HeroIndex.HERO_RANGER);
            AddHealth(value, revive, HeroIndex.HERO_PRIEST);
        }
        else if (Revive(revive, iHero, true) == 0)
        {
            int result = m_kCombat.m_aHero[(int)iHero].Heal(value);
            eventHeroHealth.Dispatch(new M3HeroEvent(iHero, result));

            if (result > 0)
            {
                IncrementStat(M3Stats.HEALTH, string.Empty, result);

                if (value == M3Combat.HEAL_FULL)
                    m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "HealHeroFull:" + m_levelname, m_levelname, result, m_kCombat.GetPosition(), m_kCombat.GetRounds());
                else
                    m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "HealHero:" + m_levelname, m_levelname, value, m_kCombat.GetPosition(), m_kCombat.GetRounds());
            }
            return result;
        }

        return 0;
    }

    public virtual int GetHealth(HeroIndex iHero)
    {
        // Indices 4 and above (including HERO_ALL) have no hero slot, so health reads as 0.
        return (m_kCombat == null) || ((int)iHero >= 4) ? 0 : m_kCombat.m_aHero[(int)iHero].m_health;
    }

    public virtual int GetMaxHealth(HeroIndex iHero)
    {
        // Returns 1 rather than 0 when there is no hero, so callers dividing by max health never
        // divide by zero.
        return (m_kCombat == null) || ((int)iHero >= 4) ? 1 : m_kCombat.m_aHero[(int)iHero].m_maxHealth;
    }

    public virtual bool IsHeroStunned(HeroIndex iHero)
    {
        if (m_kCombat == null)
            return false;

        if ((int)iHero >= 4)
            return false;

        if (m_kCombat.m_aHero[(int)iHero].m_stunned == 0)
            return false;

        return true;
    }

    /// Add some experience points.
    /// @param value Value to add.
    /// @return        Total XP.
    public virtual int AddXP(int value)
    {
        m_kPlayer.m_xp += value;
        m_kPlayer.m_levelXP += value;

        eventXP.Dispatch();
        IncrementStat(M3Stats.XP, string.Empty, value);

        return m_kPlayer.m_xp;
    }

    /// Use XP for any reason.
    /// @return        True:consumed.
    public virtual bool ConsumeXP(int value)
    {
        if (value > 0 && m_kPlayer.m_xp >= value)
        {
            // The value has already been checked against the balance, so this clamp never changes
            // the result; 0 and negative amounts return false.
            m_kPlayer.m_xp = Mathf.Max(0, m_kPlayer.m_xp - value);

            eventXP.Dispatch();
            return true;
        }

        return false;
    }

    public virtual float GetXP()
    {
        return m_kPlayer.m_xp;
    }

    public virtual int GetLevelXP()
    {
        return m_kPlayer.m_levelXP;
    }

    public virtual int GetLevelRounds()
    {
        return (m_kCombat) == null ? 0 : m_kCombat.GetRounds();
    }

    public virtual bool CanShareFeed(string sKey)
    {
        ISocialPlatform kPlatform = Mgr<SocialMgr>.inst.facebook;
        if (kPlatform == null)
            return false;

        if (!kPlatform.authenticated)
            return false;

        if (sKey == "F_VOUCHER")
        {

        }

        return (m_feeds.ContainsKey(sKey) && (m_feeds[sKey].shareable));
    }

    /**
     * @brief Share online.
     */
    public virtual bool ShareFeed(string sKey, Hashtable data)
    {
        if (M3Server.inst.IsConnected())
        {
            ISocialPlatform kPlatform = Mgr<SocialMgr>.inst.facebook;
            if (kPlatform != null)
            {
                if (m_feeds.ContainsKey(sKey))
                {
                    ISocialFeed feed = m_feeds[sKey];
                    ISocialFeed kBase = m_feeds["FEED_BASE"];
                    ISocialFeed merge = feed.Clone(kBase, data);
                    kPlatform.Feed(merge);

                    return true;
                }
            }
        }

        return false;
    }

    /**
     * @brief Reset the moves for first time quests.
     */
    public virtual void ResetTutorial()
    {
        M3Model.instance.GetFirstTimeHandler().ClearAll();
    }

    /// Reset the magic meter.
    public virtual void ResetMagic()
    {
        m_kPlayer.m_magic = 0;
    }

    /// Add the mana amount.
    /// @param value  Mana to add.
    /// @return         Total mana in player pocket.
    public virtual int AddMagic(int value)
    {
        m_kPlayer.m_magic += value;

        return m_kPlayer.m_magic;
    }

    /**
     * @brief Total pocket magic.
     */
    public virtual int GetMagic()
    {
        return m_kPlayer.m_magic;
    }

    /// Add max magic amount.
    /// @param value  Level magic power.
    /// @return         Total magic.
    public virtual int AddMaxMagic(int value)
    {
        // Raising max magic fills the pocket by the same amount.
        m_kPlayer.m_maxMagic += value;

        m_kPlayer.m_magic += value;
        m_kPlayer.SetDirty();

        eventUseMagic.Dispatch(new M3Events());
        eventMaxMagic.Dispatch();

        return m_kPlayer.m_maxMagic;
    }

    /**
     * @brief Max magic meter.
     */
    public virtual int GetMaxMagic()
    {
        return m_kPlayer.m_maxMagic;
    }

    /**
     * @brief Add to the free princess mode attacks.
     * @param value  Count to add.
     * @return         Total count.
     */
    public virtual int AddFPAttack(int value)
    {
        m_kPlayer.m_fpAttacks += value;
        m_kPlayer.SetDirty();

        return m_kPlayer.m_fpAttacks;
    }

    /**
     * @brief Check first time player bonus.
     */
    public virtual bool IsFirstTimeForCurrentLevel()
    {
        return m_kPlayer.m_currentLevelFirst;
    }

    /**
     * @brief Current stars earned.
     */
    public virtual bool[] GetCurrentLevelStars()
    {
        if(GetCurrentLevel().bWeekly)
        {
            return GetPlayerStars(0);
        } else
        {
            return m_kPlayer.m_currentStars;
        }
    }

    /**
     * @brief Level stars earned.
     */
    public virtual bool[] GetPlayerStars(int level)
    {
        if(level == 0)
        {
            int stars = m_kPlayer.m_weeklyWins;
            bool[] value = new bool[3];
            // Weekly stars come from the win count: one win gives the first star, three the
            // second, five the third.
            if(stars > 0) value[0] = true;
            if(stars >= 3) value[1] = true;
            if (stars >= 5) value[2] = true;

            return value;
        } else
        {
            return m_kPlayer.GetLevelStars(level);
        }
    }

    /**
     * @brief Test stars count.
     */
    public virtual int GetTotalStars()
    {
        return m_kPlayer.m_totalStars;
    }

    /// Add some stars.
    /// @param value Value to add.
    /// @return        Total stars.
    public virtual int AddStars(int value)
    {
        // queue up various stats
        m_kPlayer.m_totalStars += value;

        eventStars.Dispatch();
        IncrementStat(M3Stats.STARS, string.Empty, value);
        m_kPlayer.SetDirty();

        return m_kPlayer.m_totalStars;
    }

    /**
     * @brief Increment the number of daily wins toward the next bridge.
     */
    public virtual int AddDaily( int value)
    {
        M3MapRegion kRegion = GetMapRegion(m_kPlayer.m_iRegions + 1);
        if (kRegion != null)
        {
            if (IsMapRegionUnlocked(kRegion) == M3LevelStatus.NEED_FRIENDS)
            {
                M3BridgeTeam bt = GetBridgeTeam(kRegion);
                if (bt != null)
                {
                    bt.iDaily++;
                    m_kPlayer.ForceSave();
                    return bt.iDaily;
                }
            }
        }

        return 0;
    }

    /**
    * @brief Get the cake production multiplier (a ramp, early-faster, late slower).
    */
    public virtual float GetCakeMultiplier()
    {
        return (m_kCombat == null) ? 1f : m_kCombat.GetCakeMultiplier();
    }

    /// Add some starting cake.
    public virtual int AddStartingCake(int value)
    {
        m_kPlayer.m_startingCake += value;
        m_kPlayer.SetDirty();

        return m_kPlayer.m_startingCake;
    }

    /**
     * @brief Check on the starting cake.
     */
    public virtual int GetStartingCake()
    {
        return m_kPlayer.m_startingCake;
    }

    public virtual int GetRequiredCake()
    {
        // Without active combat the fixed requirement is 25.
        if (m_kCombat == null)
            return 25;

        // In tutorial 2, before its flag is set, the first princess mode needs only 3 cake;
        // AddCake sets the flag after the first unlock so normal costs apply from then on.
        if (m_kCombat.m_tutorial == 2)
        {
            if (m_kCombat.m_tutorialFlags == 0)
            {
                return 3;
            }
        }

        M3LevelData kLevel = m_kCombat.GetLevel();
        return kLevel.GetRequiredCake(m_kPlayer.m_levelFP, m_kPlayer.m_levelBonusCake);

    }

    /// Add some cake.
    /// @param value Value to add.
    /// @return        Total cake.
    public virtual int AddCake(int value)
    {
        // how much cake was earned by collecting tiles
        if (value > 0)
        {
            m_kPlayer.m_levelCake += value;
            IncrementStat(M3Stats.CAKE, string.Empty, value);

            int target = GetRequiredCake();
            // Loops in case one large cake gain passes the target more than once; the target is
            // read again after each use because the tutorial branch changes it.
            while (m_kPlayer.m_levelCake >= target)
            {
                m_kCombat.UnlockFPMode();

                // note: combat pushed forward to the tutorial flag
                if ((m_kCombat.m_tutorial == 2) &&
                    (m_kCombat.m_tutorialFlags == 0))
                {
                    m_kCombat.m_tutorialFlags = 1;
                }
                else
                {
                    IncrementStat(M3Stats.FPMODE_UNLOCK);
                    m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "FPMODE_UNLOCK:" + m_levelname, m_levelname, m_kCombat.GetPosition(), m_kCombat.GetRounds());
                }

                UseCake(target);
                target = GetRequiredCake();
            }

            eventCake.Dispatch();
        }

        return m_kPlayer.m_levelCake;
    }

    /// Get cake picked up in the comabat field.
    /// @return        Total cake.
    public virtual int GetWood4Cake()
    {
        return m_kPlayer.m_levelCake;
    }

    /// Get cake picked up in the comabat field (used for orb)
    /// @return        Total cake.
    public virtual int GetLevelCake()
    {
        return m_kPlayer.m_levelCake;
    }

    /**
     * @brief used by the orb for princess mode.
     */
    public virtual int UseCake(int value)
    {
        m_kPlayer.m_levelCake = Mathf.Max(0, m_kPlayer.m_levelCake - value);
        IncrementStat(M3Stats.USE_CAKE, string.Empty, value);

        eventCake.Dispatch();

        return m_kPlayer.m_levelCake;
    }

    /**
     * @brief Subtract from the wood accumulated in the level.
     */
    public virtual int UseWood(int value)
    {
        m_kPlayer.m_levelWood = Mathf.Max(0, m_kPlayer.m_levelWood - value);
        eventWood.Dispatch();

        return m_kPlayer.m_levelWood;
    }

    /**
     * @brief Get the wood production multiplier (a ramp, early-faster, late slower).
     */
    public virtual float GetWoodMultiplier()
    {
        return (m_kCombat == null) ? 1f : m_kCombat.GetWoodMultiplier();
    }

    /**
     * @brief Add some failure penalty reward.
     */
    public virtual int AddFailureWood(int value)
    {
        if (value > 0)
        {
            m_kPlayer.m_wood += value;
            IncrementStat(M3Stats.WOOD, string.Empty, value);
            m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "FailureWood:" + m_levelname, value);
        }

        return m_kPlayer.m_wood;
    }

    /// Add some diamonds for 4 cake.
    /// @param value Value to add.
    /// @return        Total wood.
    public virtual int AddWood4Cake(int value)
    {
        if (value > 0)
        {
            m_kPlayer.m_wood += value;
            IncrementStat(M3Stats.WOOD, string.Empty, value);
            m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "Wood4Cake:" + m_levelname, value);
        }

        return m_kPlayer.m_wood;
    }

    /// Add some diamonds from a reward.
    /// @param value Value to add.
    /// @return        Total wood.
    public virtual int AddWoodFromReward(int value)
    {
        if (value > 0)
        {
            m_kPlayer.m_wood += value;
            IncrementStat(M3Stats.WOOD, string.Empty, value);
            m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "WoodReward:" + m_levelname, value);
            M3Server.inst.IncrementDiamonds(value);
        }

        return m_kPlayer.m_wood;
    }

    /// Add some diamonds directly.
    /// @param value Value to add.
    /// @return        Total wood.
    public virtual int AddWood(int value)
    {
        if (value > 0)
        {
            m_kPlayer.m_wood += value;
            IncrementStat(M3Stats.WOOD, string.Empty, value);
            m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "TransferWood:" + m_levelname, value);

            eventWood.Dispatch();
        }
        return m_kPlayer.m_wood;
    }

    /// Add some diamonds collected in a level.
    /// @param value Value to add.
    /// @return        Total level wood.
    public virtual int AddLevelWood(int value)
    {
        if (value > 0)
        {
            m_kPlayer.m_levelWood += value;

            eventWood.Dispatch(new EventData(new Boo.Lang.Hash() { { "wood", value } }));
            IncrementStat("collectDiamonds", string.Empty, value);
            m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "Diamonds:" + m_levelname, value);
        }

        return m_kPlayer.m_levelWood;
    }

    /// Use wood for any reason.
    /// @param value Value to use.
    /// @return        True, enough wood.
    public virtual bool ConsumeWood(int value)
    {
        if (value > 0 && m_kPlayer.m_wood >= value)
        {
            m_kPlayer.m_wood = Mathf.Max(0, m_kPlayer.m_wood - value);
            eventWood.Dispatch();

            IncrementStat(M3Stats.USE_WOOD, string.Empty, value);
            m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "UseDiamonds", value);
            return true;
        }

        return false;
    }

    /// Access current wood.
    public virtual float GetWood()
    {
        return m_kPlayer.m_wood;
    }

    /**
     * @brief Get wood in level.
     */
    public virtual int GetLevelWood(bool andBonus)
    {
        if (!andBonus)
        {
            return m_kPlayer.m_levelWood;
        }

        return m_kPlayer.m_levelWood + GetLevelBonusWood();
    }

    /// Adjust wood per award.
    /// @return        Extra wood.
    public virtual int GetLevelBonusWood()
    {
        // Bonus percent applied to level wood and rounded: 37 wood at 20% gives 7.4, rounded to 7.
        return (int)System.Math.Round( m_kPlayer.m_levelWood * m_kPlayer.m_levelBonusDiamond / 100.0f);
    }

    public virtual string GetLevelBonusWoodPercent()
    {
        return m_kPlayer.m_levelBonusDiamond + "%";
    }

    /**
     * @brief Get the value of both penalties.
     * @param bFree 
     */
    public virtual float GetLevelWoodPenalty(bool bFree)
    {
        return bFree ? m_woodPenaltyQuit : m_woodPenaltyLoss;
    }

    /// Adjust wood per award.
    /// @return        Extra wood.
    public virtual int GetLevelRewardWood()
    {
        return m_kPlayer.m_levelRewardWood;
    }

    /// Damage done in the level.
    public virtual int GetLevelDamage()
    {
        return m_kPlayer.m_levelDamage;
    }

    /// Get the stone multiplier (a ramp, early-faster, late slower).
    /// @return        Stone multiplier.
    public virtual float GetStoneMultiplier()
    {
        return (m_kCombat == null) ? 1f : m_kCombat.GetStoneMultiplier();
    }

    /// Add some stone.
    /// @param value Value to add.
    /// @return        Total stone.
    public virtual int AddStone(int value)
    {
        if (value > 0)
        {
            m_kPlayer.m_stone += value;
            IncrementStat(M3Stats.STONE, string.Empty, value);
        }

        return m_kPlayer.m_stone;
    }

    /// Add some stone in the level.
    /// @param value Value to add.
    /// @return        Total stone.
    public virtual int AddLevelStone(int value)
    {
        if (value > 0)
        {
            m_kPlayer.m_levelStone += value;

            eventStone.Dispatch();

            IncrementStat(M3Stats.STONE, string.Empty, value);
        }

        // Returns the player's total stone, not the level stone that was just increased.
        return m_kPlayer.m_stone;
    }

    /// Use stone for any reason.
    /// @return        True:enough stone.
    public virtual bool ConsumeStone(int value)
    {
        if (value > 0 && m_kPlayer.m_stone >= value)
        {

            m_kPlayer.m_stone = Mathf.Max(0, m_kPlayer.m_stone - value);
            eventStone.Dispatch();



            return true;
        }

        return false;
    }

    /// Access current stone.
    public virtual float GetStone()
    {
        return m_kPlayer.m_stone;
    }

    /**
     * @brief Get stone obtained in level.
     */
    public virtual int GetLevelStone()
    {
        return m_kPlayer.m_levelStone;
    }

    /**
     * @brief Subtract from the level stone.
     */
    public virtual int UseStone(int value)
    {
        m_kPlayer.m_levelStone = Mathf.Max(0, m_kPlayer.m_levelStone - value);
        IncrementStat(M3Stats.USE_STONE, string.Empty, value);

        eventStone.Dispatch();

        // Returns the total stone even though the level stone is what decreases.
        return m_kPlayer.m_stone;
    }

    /// Adjust keys in wallet.
    /// @param value Value to add.
    /// @return        Key wallet.
    public virtual int AddKeys(int value)
    {
        m_kPlayer.m_keys += value;
        eventKeys.Dispatch();

        IncrementStat(M3Stats.KEYS, string.Empty, value);
        m_kPlayer.SetDirty();
        return m_kPlayer.m_keys;
    }

    /// Fetch key amount
    /// @return Key count.
    public virtual int GetKeys()
    {
        return m_kPlayer.m_keys;
    }

    /// Use key for any reason.
    /// @param consumable the item paid with keys
    /// @return        True: enough keys.
    public virtual bool UseKeys(M3StoreItem consumable)
    {
        if (consumable != null && m_kPlayer.m_keys >= consumable.m_keys)
        {
            m_kPlayer.m_keys -= consumable.m_keys;
            m_kPlayer.SetDirty();
            eventKeys.Dispatch();

            IncrementStat(M3Stats.USE_KEYS, string.Empty, consumable.m_keys);
            m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "UseKey:" + consumable.m_sId);

            return true;
        }

        return false;
    }

    /// Adjust gold amount.
    /// @param value Qty to add.
    /// @return        Total gold.
    public virtual int AddGold(int value)
    {
        m_kPlayer.m_gold += value;
        m_kPlayer.SetDirty();
        eventGold.Dispatch();

        IncrementStat(M3Stats.GOLD, string.Empty, value);
        return m_kPlayer.m_gold;
    }

    /// Fetch gold amount.
    /// @return Gold amount.
    public virtual int GetGold()
    {
        return m_kPlayer.m_gold;
    }

    /// Use gold for misc reasons.
    public virtual bool UseGold(M3StoreItem consumable)
    {
        if (consumable != null && m_kPlayer.m_gold >= consumable.m_cost)
        {
            m_kPlayer.m_gold -= consumable.m_cost;
            m_kPlayer.Purchase(consumable);
            m_kPlayer.SetDirty();

            eventGold.Dispatch();

            IncrementStat(M3Stats.USE_GOLD, string.Empty, consumable.m_cost);
            m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "BuyItem:" + consumable.m_sId);
            m_analytics.SubmitPurchase(consumable.m_sId, "GOLD", consumable.m_cost);

            return true;
        }

        return false;
    }

    /**
     * @brief get the number of times a user purchased a specified item.
     */
    public virtual int GetNumberPurchased(M3StoreItem kItem)
    {
        return m_kPlayer.GetNumberPurchased(kItem.m_sId);
    }


    public virtual int GetNextStamina()
    {
        // STAMINA_AT_MAX (-1) tells callers no timer is running.
        if (m_kPlayer.m_stamina >= m_kPlayer.m_maxStamina)
            return M3Model.STAMINA_AT_MAX;

        // Device time is shifted by the server delta so that changing the local clock does not
        // change the stamina timer.
        DateTime lastRefresh = DateTime.UtcNow.AddSeconds(M3Server.deltaSeconds);
        TimeSpan ts = lastRefresh - m_kPlayer.m_staminaTime;

        if (ts.TotalSeconds >= M3Model.STAMINA_REPLENISH)
        {
            // Whole intervals elapsed; 1500 seconds at 600 per interval grants 2 hearts.
            int value = (int)(ts.TotalSeconds / M3Model.STAMINA_REPLENISH);
            if (m_kPlayer.m_stamina == m_kPlayer.m_maxStamina)
                m_kPlayer.m_staminaTime = System.DateTime.MaxValue;
            else
            {
                // The refresh time moves forward only by whole intervals, so the leftover seconds
                // carry into the next count instead of being lost.
                int seconds = value * M3Model.STAMINA_REPLENISH;
                m_kPlayer.m_staminaTime = m_kPlayer.m_staminaTime.AddSeconds(seconds);
            }

            AddStamina(value);

            m_kPlayer.ForceSave();
        }
        
        // Seconds left until the next heart. With a 600 second interval and 1500 seconds elapsed,
        // two hearts were granted above and 600 - 1500 % 600 = 300 is returned.
        return (int)(M3Model.STAMINA_REPLENISH - ts.TotalSeconds % M3Model.STAMINA_REPLENISH);
    }

    /// Add a timed stamina increment
    /// @param value  Number of hearts to provide.
    /// @return         Total hearts.
    public virtual int AddStamina(int value)
    {
        // -1 means refill to the full maximum.
        if (value == -1)
            value = m_kPlayer.m_maxStamina;

        // max is the room left below the cap and is what gets counted in stats; the stored value
        // is clamped separately, so a grant of 5 with 2 free slots adds 2 and records 2.
        int max = Mathf.Min(value, m_kPlayer.m_maxStamina - m_kPlayer.m_stamina);

        if (max > 0)
        {
            // Clamped to the maximum, so a grant larger than the free room fills stamina exactly
            // to the cap.
            m_kPlayer.m_stamina = Mathf.Min(m_kPlayer.m_stamina + value, m_kPlayer.m_maxStamina);
            m_kPlayer.SetDirty();
            eventStamina.Dispatch();

            IncrementStat(M3Stats.STAMINA, string.Empty, max);
        }

        return m_kPlayer.m_stamina;
    }

    public virtual bool ConsumeStamina(int value)
    {
        if (value > 0 && m_kPlayer.m_stamina >= value)
        {
            m_kPlayer.ConsumeStamina(value);

            eventStamina.Dispatch();
            return true;
        }

        return false;
    }

    public virtual bool HasStamina(int value)
    {
        return m_kPlayer.HasStamina(value);
    }

    public virtual bool HasInfiniteStamina()
    {
        return m_kPlayer.HasInfiniteStamina();
    }

    public virtual int GetStamina()
    {
        return m_kPlayer.m_stamina;
    }

    public virtual int AddMaxStamina(int value)
    {
        m_kPlayer.m_maxStamina += value;
        // Raising the maximum also grants the same number of hearts, so the current gap is
        // unchanged.
        m_kPlayer.m_stamina += value;
        eventStamina.Dispatch();

        eventMaxStamina.Dispatch();

        return m_kPlayer.m_maxStamina;
    }

    /**
    * @brief Grant free stamina for debugging.
    */
    public virtual int AddFreeStamina(int value)
    {
        // A negative value sets both the free stamina and the maximum to -1, and the next line
        // then sets stamina to -1 as well.
        if (value < 0)
        {
            m_kPlayer.m_staminaFree = -1;
            m_kPlayer.m_maxStamina = -1;
        } else
        {
            m_kPlayer.AddFreeStamina(value);
        }
        m_kPlayer.m_stamina = m_kPlayer.m_maxStamina;

        m_kPlayer.SetDirty();

        eventStamina.Dispatch();
        eventMaxStamina.Dispatch();

        return m_kPlayer.m_maxStamina;
    }

    public virtual int GetMaxStamina()
    {
        return m_kPlayer.m_maxStamina;
    }

    /**
     * @brief Get the unlocked state of a friend bridge (from level progress) and various other things
     */
    public virtual M3BridgeTeam GetBridgeTeam(M3LevelData kLevel)
    {
        M3BridgeTeam bt = m_kPlayer.GetBridgeTeam(kLevel.sId);
        if (bt.status == M3BridgeTeamStatus.NEW)
        {
            bt.iRequiredFriends = kLevel.requiredFriends;
            bt.iBridgeIndex = kLevel.bridgeIndex;
        }

        bt.Update();
        return bt;
    }

    /**
     * @brief Get the unlocked state of a friend bridge (from level progress) and various other things
     */
    public virtual M3BridgeTeam GetBridgeTeam(M3MapRegion kRegion)
    {
        M3BridgeTeam bt = m_kPlayer.GetBridgeTeam(kRegion.sId);
        if (bt.status == M3BridgeTeamStatus.NEW)
        {
            bt.iRequiredFriends = kRegion.requiredFriends;
            bt.iRequiredDaily = kRegion.requiredDaily;
            bt.iRegion = kRegion.iRegion;
            bt.iBridgeIndex = kRegion.bridgeIndex;
            bt.iRequiredStars = kRegion.requiredStars;
        }

        bt.Update();
        return bt;
    }

    /// Check if unlocked.
    /// @param kRegion the map region.
    /// @return        the unlock status.
    public virtual M3LevelStatus IsMapRegionUnlocked(M3MapRegion kRegion)
    {
        if (kRegion == null)
            return M3LevelStatus.LOCKED;

        if (m_kPlayer.IsMapRegionUnlocked(kRegion.iRegion))
            return M3LevelStatus.OPEN;

        // Checks run in a fixed order, so a region needing both wood and friends reports NEED_WOOD
        // first.
        if (m_kPlayer.m_iLevels < kRegion.requiredLevel)
            return M3LevelStatus.LOCKED;

        if (kRegion.requiredWood > 0)
            return M3LevelStatus.NEED_WOOD;
        if (kRegion.requiredStone > 0)
            return M3LevelStatus.NEED_STONE;

        if ((kRegion.requiredFriends > 0) && !m_kPlayer.IsBridgeUnlocked(kRegion.bridgeIndex))
            return M3LevelStatus.NEED_FRIENDS;

        if ((kRegion.requiredDaily > 0) && !m_kPlayer.IsBridgeUnlocked(kRegion.bridgeIndex))
            return M3LevelStatus.NEED_DAILY;

        if ((kRegion.requiredStars > 0) && !m_kPlayer.IsBridgeUnlocked(kRegion.bridgeIndex))
            return M3LevelStatus.NEED_STARS;

        return M3LevelStatus.OPEN;
    }

    /**
     * @brief Check how many levels have been unlocked (2 etc) so unlock additional things like bridges
     */
    public virtual int GetUnlockedLevels()
    {
        return m_kPlayer.m_iLevels;
    }

    /**
     * @brief Check whether a level can be started.
     * @param kLevel  The level.
     * @return         The level status.
     */
    public virtual M3LevelStatus CanStartLevel(M3LevelData kLevel)
    {
        M3MapRegion kRegion = GetMapRegionForLevel(kLevel.iLevel);
        if (kRegion == null)
        {
            return M3LevelStatus.LOCKED;
        }

        // Regions beyond the player's progress report NEED_REGION rather than a simple lock.
        if (kRegion.iRegion > m_kPlayer.m_iRegions)
        {
            return M3LevelStatus.NEED_REGION;
        }

        if (!m_kPlayer.IsBridgeUnlocked(kRegion.bridgeIndex))
        {
            return M3LevelStatus.NEED_REGION_BRIDGE;
        }

        // do not play levels above the player's level
        if (!m_kPlayer.IsLevelUnlocked(kLevel.requiredLevel))
        {
            return M3LevelStatus.NEED_LEVEL;
        }

        if (kLevel.requiredItem != string.Empty)
        {
            if (!m_kPlayer.HasItem(kLevel.requiredItem))
                return M3LevelStatus.NEED_ITEM;
        }
        if (m_kPlayer.m_wood < kLevel.requiredWood)
        {
            return M3LevelStatus.NEED_WOOD;
        }
        if (m_kPlayer.m_stone < kLevel.requiredStone)
        {
            return M3LevelStatus.NEED_STONE;
        }
        if (!m_kPlayer.HasStamina(kLevel.requiredStamina))
        {
            return M3LevelStatus.NEED_STAMINA;
        }

        return (kLevel.requiredFriends > 0 && !m_kPlayer.IsBridgeUnlocked(kLevel.bridgeIndex)) ? M3LevelStatus.NEED_FRIENDS : M3LevelStatus.OPEN;
    }

    /**
     * @brief Delete all battle data.
     */
    public virtual void ClearCombat()
    {
        m_kLevelStats.ClearStats();

        if (m_kCombat != null)
        {
            M3LevelData kData = m_kCombat.GetLevel();
            if (kData != null)
            {
                // Objectives are removed from the trophy manager so they stop tracking outside
                // their level.
                if (kData.kObjective1 != null)
                    Mgr<TrophyMgr>.inst.Remove(kData.kObjective1);

                if (kData.kObjective2 != null)
                    Mgr<TrophyMgr>.inst.Remove(kData.kObjective2);

                if (kData.kObjective3 != null)
                    Mgr<TrophyMgr>.inst.Remove(kData.kObjective3);
            }

            m_kCombat.Deinit();
            m_kCombat = null;
        }
    }

    /**
     * @brief Starts the current target level.
     * @return False: error for bad info.
     */
    public virtual bool StartLevel()
    {
        // A known next level starts fresh. Otherwise the current level name means a restart, which
        // keeps only the HERO_DAMAGE level stat.
        if (m_levels.ContainsKey(m_kPlayer.m_nextLevel))
        {
            m_levelname = m_kPlayer.m_nextLevel;

            m_battleIndex = 0;
            ClearCombat();

            IncrementStat(M3Stats.LEVEL_START, m_levelname);
            m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "StartLevel:" + m_levelname);
        }
        else if (m_levels.ContainsKey(m_levelname))
        {
            // Only this one level stat is carried over on a restart.
            int timeInSeconds = m_kLevelStats.GetStat(M3Stats.HERO_DAMAGE);
            m_kLevelStats.ClearStats();
            m_kLevelStats.IncrementStat(M3Stats.HERO_DAMAGE, timeInSeconds);

            IncrementStat(M3Stats.LEVEL_RESTART, m_levelname);
            m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "RestartLevel:" + m_levelname);
        }
        else
        {
            return false;
        }

        M3LevelData kLevel = m_levels[m_levelname];

        // take the level cost when the level is started
        if(m_kPlayer.m_nextLevel == string.Empty)
        {
            M3StoreItem kItem = GetConsumableByName("HIDDEN_CONTINUE");
            if (!UseGold(kItem))
            {
                return false;
            }
        }
        else
        {
            ConsumeStamina(kLevel.requiredStamina);
            ConsumeWood(kLevel.requiredWood);
            ConsumeStone(kLevel.requiredStone);

            // load new trophy stats
            if (kLevel.kObjective1 != null)
                Mgr<TrophyMgr>.inst.Add(kLevel.kObjective1);
            if (kLevel.kObjective2 != null)
                Mgr<TrophyMgr>.inst.Add(kLevel.kObjective2);
            if (kLevel.kObjective3 != null)
                Mgr<TrophyMgr>.inst.Add(kLevel.kObjective3);

            // Objectives are added to the trophy manager before the level reset, so the reset
            // covers this level's objectives.
            Mgr<TrophyMgr>.inst.ResetLevel();
            m_kPlayer.StartLevel(kLevel);
        }
        

        // create the combat state
        m_kCombat = new M3Combat(this, kLevel);
        m_kCombat.Speed(COMBAT_SPEED);

        // handle level specific actions
        m_kPlayer.SetLevel(kLevel);

        // clear the power ups on each level
        m_activeQuickTime = null;

        m_kPlayer.ForceSave();

        // notify that a new level is started
        eventPreStart.Dispatch();

        // create the first battle
        m_kCombat.CreateCombat(m_battleIndex, 0f);

        // broadcast that the combat view can be shown
        eventStart.Dispatch();

        return true;
    }

    /**
     * @brief Starts the current next battle.
     * @return False: error for bad info.
     */
    public virtual bool StartNextBattle()
    {
        m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "CompleteBattle:" + m_levelname, m_levelname, m_kCombat.GetPosition(), m_kCombat.GetRounds());

        ++m_battleIndex;
        M3LevelData kLevel = m_levels[m_levelname];
        // The indexer throws on a missing key, so the null check only covers a stored null.
        if (kLevel == null)
        {
            return false;
        }

        // create the next combat state
        return m_kCombat.NextBattle(m_battleIndex);
    }

    /**
     * @brief Repeat the battle.
     * @return False: error for bad info.
     */
    public virtual bool RepeatBattle()
    {
        m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "CompleteBattle:" + m_levelname, m_levelname, m_kCombat.GetPosition(), m_kCombat.GetRounds());

        M3LevelData kLevel = m_levels[m_levelname];
        if (kLevel == null)
        {
            return false;
        }

        // create the next combat state
        return m_kCombat.NextBattle(m_battleIndex);
    }

    public virtual M3Analytics GetAnalytics()
    {
        if (m_analytics == null)
        {
            m_analytics = new M3Analytics(Version.FULL, "LoginError", M3Model.GenerateSession(16));
            m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "Login.Missing");
        }

        return m_analytics;
    }

    /**
     * @brief Provide a direct link to the combat instance.
     */
    public virtual M3Combat GetCombat()
    {
        return m_kCombat;
    }

    /**
     * @brief Retrieve the number of NPC attacks this turn.
     */
    public virtual int GetNPCAttacksThisTurn()
    {
        return m_kCombat.GetNPCAttacksThisTurn();
    }

    /**
     * @brief Retrieve a reward based on ID.
     */
    public virtual M3RewardData GetReward(string key)
    {
        if (m_rewards.ContainsKey(key))
        {
            M3RewardData data = m_rewards[key];
            if(data.sonyRegion != string.Empty)
            {

            }
            return m_rewards[key];
        }

        return null;
    }


    /**
     * @brief Retrieve a reference to the level.
     */
    public virtual M3LevelData GetCurrentLevel()
    {
        return (m_kCombat == null) ? null : m_kCombat.m_kLevel;
    }

    /**
     * @brief Retrieve a reference to the level.
     */
    public virtual M3LevelData GetLastLevelStarted()
    {
        string level = m_kPlayer.GetLastLevel();
        return GetLevelByName(level);
    }

    /**
     * @brief Retrieve the level by the id when nothing is loaded.
     */
    public virtual M3LevelData GetLevelById(int iLevel)
    {
        if (!m_levelsById.ContainsKey(iLevel))
            return null;

        M3LevelData value = m_levelsById[iLevel];
        return value;
    }

    /**
     * @brief Retrieve the level by the name when nothing is loaded.
     */
    public virtual M3LevelData GetLevelByName(string key)
    {
        // Unknown names fall back to "LEVEL_1"; if that level is missing too, the lookup throws.
        if (!m_levels.ContainsKey(key))
            return m_levels["LEVEL_1"];

        M3LevelData value = m_levels[key];
        return value;
    }

    /**
     * @brief Get the data describing a battle.
     */
    public virtual M3BattleData GetBattleByName(string key)
    {
        return m_battles[key];
    }

    /// Get the data describing a sample sequence of monsters.
    public virtual M3SequenceData GetSequenceByName(string key)
    {
        return m_sequences[key];
    }

    /**
     * @brief Validate config settings.
     */
    protected override void PreProcessConfig(Hashtable data)
    {

    }


    /**
     * @brief Validate config settings.
     */
    protected override void PostProcessConfig(Hashtable data)
    {
        string stamps = Mgr<ArchiveMgr>.inst.platform.GetString(0, "delta", string.Empty);
        if (stamps.Length > 0)
        {
            // Stored delta settings are decrypted and applied on top of the loaded config, before
            // the player is restored.
            string json = DordaZoCrypto.Decrypt(stamps, M3Server.DELTA_KEY);

            Hashtable local = MiniJSON.JsonDecode(json) as Hashtable;
            if (local != null)
            {
                ProcessConfig(local);
            }
        }

        string releaseTxt = Mgr<ArchiveMgr>.inst.platform.GetString(0, "release", string.Empty);
        if (releaseTxt.Length > 0)
        {
            SetContentLevel(releaseTxt);
        }

        RestorePlayer();
    }

    #region specialized code
    /// Special logic for ensuring that settings.json is over-written.
    public static void MergeHash(Hashtable one, Hashtable two)
    {
        DictionaryEntry kEntry;
        Hashtable kHash;

        var entries = two.GetEnumerator();
        while (entries.MoveNext())
        {
            kEntry = (DictionaryEntry)entries.Current;
            kHash = kEntry.Value as Hashtable;

            if (null != kHash)
            {
                // Nested tables merge key by key; a nested table in two that has no match in one
                // throws, since it is cast from null.
                MergeHash((Hashtable)one[kEntry.Key], kHash);
            }
            else
            {
                one[kEntry.Key] = kEntry.Value;
            }
        }
    }

    /**
     * @brief Local hook (for subclasses) to parse the game specific JSON.
     */
    protected override void ProcessGameSpecific(Hashtable data)
    {
        ProcessDebug(data["debug"] as Hashtable);
        ProcessItems(data["items"] as Hashtable);
        ProcessRewards(data["rewards"] as Hashtable);
        ProcessLevelObjectives(data["objectives"] as Hashtable);
        ProcessPowerups(data["powerups"] as Hashtable);
        ProcessChains(data["chains"] as Hashtable);
        ProcessMatches(data["matches"] as Hashtable);
        ProcessRank(data["rank"] as Hashtable);
        ProcessCollections(data["collections"] as Hashtable);
        ProcessAttacks(data["attacks"] as Hashtable);
        ProcessDefenses(data["defense"] as Hashtable);
        ProcessSpawns(data["spawns"] as Hashtable);
        ProcessQuickTime(data["quickTimeEvents"] as Hashtable);
        ProcessCells(data["cells"] as Hashtable);
        ProcessTypes(data["types"] as Hashtable);
        ProcessBlocks(data["blocks"] as Hashtable);
        ProcessSequences(data["sequences"] as Hashtable);
        ProcessBattles(data["battles"] as Hashtable);
        ProcessMap(data["maps"] as Hashtable);
        ProcessLevels(data["levels"] as Hashtable);
        ProcessFeeds(data["feeds"] as Hashtable);
        ProcessNotifications(data["notifications"] as Hashtable);
        ProcessStore(data["store"] as Hashtable);
        ProcessGoldItems(data["store_gold"] as Hashtable);
        ProcessConsumables(data["store_items"] as Hashtable);
        ProcessLocalization(data["localization"] as Hashtable);
    }

    /**
     * @brief Check for a debugging feature.
     */
    public virtual bool IsDebugFeature(string feature)
    {
        return false;
    }

    /**
     * @brief Fetch a string item that is supplied in the game XML.
     */
    public virtual string GetData(string sKey, string defaultValue)
    {
        return !m_data.ContainsKey(sKey) ? defaultValue : m_data[sKey];
    }

    /**
     * @brief Fetch an integer item that is supplied in the game XML.
     */
    public virtual int GetData(string sKey, int defaultValue)
    {
        return !m_data.ContainsKey(sKey) ? defaultValue : OlMathUtils.TryParse(m_data[sKey], defaultValue);
    }

    /**
     * @brief Fetch a float item that is supplied in the game XML.
     */
    public virtual float GetData(string sKey, float defaultValue)
    {
        return !m_data.ContainsKey(sKey) ? defaultValue : OlMathUtils.TryParse(m_data[sKey], defaultValue);
    }

    /**
     * @brief Fetch a boolean item that is supplied in the game XML.
     */
    public virtual bool GetData(string sKey, bool defaultValue)
    {
        return !m_data.ContainsKey(sKey) ? defaultValue : OlMathUtils.TryParse(m_data[sKey], defaultValue);
    }

    /// @internal Handle the JSON parsing.
    protected virtual void ProcessDebug(Hashtable data)
    {
        if (null == m_debug)
            m_debug = new Dictionary<string, string>();

        if (null == data)
            return;

        string key = null;
        string value = null;
        foreach (var item in data.Keys)
        {
            key = item.ToString();
            value = data[key].ToString();
            m_debug[key] = value;
        }
    }

    /// @internal Handle the JSON parsing.
    protected override void ProcessContent(Hashtable data)
    {
        if (null == m_content)
            m_content = new Dictionary<string, int>();

        if (null == data)
            return;

        string key = null;
        string value = null;
        foreach (var item in data.Keys)
        {
            key = item.ToString();
            value = data[key].ToString();
            // Content keys are lower-cased here and in lookups, so flags ignore case.
            m_content[key.ToLower()] = OlMathUtils.TryParse(value, 0);
        }

        if (m_data.ContainsKey("release"))
        {
            SetContentLevel(m_data["release"]);
        } else
        {
            m_iContentLevel = CONTENT_LEVEL;
        }
    }

    /// @internal Handle the JSON parsing.
    public virtual void SetContentLevel(string sValue)
    {
        sValue = sValue.ToLower();
        if (m_content.ContainsKey(sValue))
        {
            m_iContentLevel = m_content[sValue];
        } else
        {
            DebugInternal.LogError("Invalid release: " + sValue);
        }

        SetMaxRank();
    }

    public virtual void SetMaxRank()
    {
        // Max rank for each content level 0 to 4; a level outside that range leaves MAX_RANK
        // unchanged.
        int[] aRanks = new int[] { 10, 12, 14, 16, 16 };
        if ((m_iContentLevel >= 0) && (m_iContentLevel < 5))
        {
            M3Model.MAX_RANK = aRanks[m_iContentLevel];
        }
    }

    /// @internal Handle the JSON parsing.
    protected override void ProcessData(Hashtable data)
    {
        if (null == m_data)
            m_data = new Dictionary<string, string>();

        if (null == data)
            return;

        string key = null;
        string value = null;

        foreach (var item in data.Keys)
        {
            key = item.ToString();
            value = data[key].ToString();

            switch (key)
            {
                case "dataStart":
                    break;

                case "dataVersion":
                    m_dataVersion = value;
                    break;

                case "startingMagic":
                    m_startingMagic = OlMathUtils.TryParse(value, m_startingMagic);
                    break;

                case "startingGold":
                    m_startingGold = OlMathUtils.TryParse(value, m_startingGold);
                    break;

                case "startingStamina":
                    m_startingStamina = OlMathUtils.TryParse(value, m_startingStamina);
                    break;

                case "distancePerTick":
                    DISTANCE_PER_MSEC = OlMathUtils.TryParse(value, DISTANCE_PER_MSEC, 0.001f);
                    break;

                case "farDistancePerTick":
                    FAR_DISTANCE_PER_MSEC = OlMathUtils.TryParse(value, FAR_DISTANCE_PER_MSEC, 0.001f);
                    break;

                case "distanceDisplay":
                    DISTANCE_MULTIPLIER = OlMathUtils.TryParse(value, DISTANCE_MULTIPLIER, 0.001f);
                    break;

                case "NPCSlotWidth":
                    CombatActor.SLOT_WIDTH = OlMathUtils.TryParse(value, CombatActor.SLOT_WIDTH);
                    break;

                case "NPCSlotOffset":
                    CombatActor.SLOT_OFFSET = OlMathUtils.TryParse(value, CombatActor.SLOT_OFFSET);
                    break;

                case "staminaInterval":
                    STAMINA_REPLENISH = OlMathUtils.TryParse(value, STAMINA_REPLENISH, 1f * 60);
                    break;

                case "AutoplayStats":
                    m_autoplayStats = value.Split(',');
                    break;

                case "AutoplayRanks":
                    m_autoplayRanks = GameModel.ParseIntArray(value, 4, 1);
                    break;

                case "LossWoodPenalty":
                    // The setting holds the share lost, so the share kept is one minus it, never
                    // below zero: a setting of 0.15 keeps 0.85. The fallback passes 1 - current so
                    // an unparsable value leaves the share as it was.
                    m_woodPenaltyLoss = Mathf.Max(0f, 1f - OlMathUtils.TryParse(value, 1f - m_woodPenaltyLoss));
                    break;

                case "QuitWoodPenalty":
                    // Same inversion as the loss penalty: the setting is the share lost, and the
                    // stored value is the share kept on quitting.
                    m_woodPenaltyQuit = Mathf.Max(0f, 1f - OlMathUtils.TryParse(value, 1f - m_woodPenaltyQuit));
                    break;

                case "ContinueBonusRounds":
                    CONTINUE_BONUS_ROUNDS = OlMathUtils.TryParse(value, CONTINUE_BONUS_ROUNDS);
                    break;

                case "COMBAT_SPEED":
                    COMBAT_SPEED = OlMathUtils.TryParse(value, COMBAT_SPEED);
                    break;

                default:
                    m_data[key] = value;
                    break;
            }
        }
    }

    /// @internal Handle the JSON parsing.
    protected virtual void ProcessItems(Hashtable data)
    {
        if (null == m_items)
            m_items = new Dictionary<string, M3ItemData>();

        if (null == data)
            return;

        string key = null;
        M3ItemData kItem = null;
        foreach (var item in data.Keys)
        {
            key = item.ToString();

            kItem = null;
            if (m_items.ContainsKey(key))
                kItem = m_items[key];
            else
                kItem = new M3ItemData(key);

            kItem.Parse(data[key] as Hashtable);
            m_items[key] = kItem;
        }
    }

    /// @internal Handle the JSON parsing.
    protected virtual void ProcessCollections(Hashtable data)
    {
        if (null == m_collections)
            m_collections = new Dictionary<string, M3CollectionData>();

        if (null == data)
            return;

        string key = null;
        M3CollectionData kItem = null;
        foreach (var item in data.Keys)
        {
            key = item.ToString();

            kItem = null;
            if (m_collections.ContainsKey(key))
                kItem = m_collections[key];
            else
                kItem = new M3CollectionData(key);

            kItem.Parse(data[key] as Hashtable);
            m_collections[key] = kItem;
        }
    }

    /// @internal Handle the JSON parsing.
    protected virtual void ProcessRewards(Hashtable data)
    {
        if (null == m_rewards)
            m_rewards = new Dictionary<string, M3RewardData>();

        if (null == data)
            return;

        string key = null;
        M3RewardData kItem = null;
        foreach (var item in data.Keys)
        {
            key = item.ToString();

            kItem = null;
            if (m_rewards.ContainsKey(key))
                kItem = m_rewards[key];
            else
                kItem = new M3RewardData(key);

            kItem.Parse(data[key] as Hashtable);
            m_rewards[key] = kItem;
        }
    }



    /// @internal Handle the JSON parsing.
    protected virtual void ProcessTypes(Hashtable data)
    {
        if (null == m_types)
            m_types = new Dictionary<string, M3TypeData>();

        if (null == data)
            return;

        string key = null;
        M3TypeData kItem = null;
        foreach (var item in data.Keys)
        {
            key = item.ToString();

            kItem = null;
            if (m_types.ContainsKey(key))
                kItem = m_types[key];
            else
                kItem = new M3TypeData(key);

            kItem.Parse(data[key] as Hashtable);
            m_types[key] = kItem;
        }
    }

    /// @internal Handle the JSON parsing.
    protected virtual void ProcessSpawns(Hashtable data)
    {
        if (null == m_spawns)
            m_spawns = new Dictionary<string, M3SpawnData>();

        if (null == data)
            return;

        string key = null;
        M3SpawnData kItem = null;
        foreach (var item in data.Keys)
        {
            key = item.ToString();

            kItem = null;
            if (m_spawns.ContainsKey(key))
                kItem = m_spawns[key];
            else
                kItem = new M3SpawnData(key);

            kItem.Parse(data[key] as Hashtable);
            m_spawns[key] = kItem;
        }
    }

    /// @internal Handle the JSON parsing.
    protected virtual void ProcessFeeds(Hashtable data)
    {
        if (null == m_feeds)
            m_feeds = new Dictionary<string, ISocialFeed>();

        if (null == data)
            return;

        string key = null;
        SocialFeedFacebook kItem = null;
        foreach (var item in data.Keys)
        {
            key = item.ToString();

            kItem = null;
            if (m_feeds.ContainsKey(key))
                kItem = (SocialFeedFacebook)m_feeds[key];
            else
                kItem = new SocialFeedFacebook(key);

            kItem.Parse(data[key] as Hashtable);
            m_feeds[key] = kItem;
        }
    }

    /// @internal Handle the JSON parsing.
    protected virtual void ProcessNotifications(Hashtable data)
    {
        if (null == m_notifications)
            m_notifications = new Dictionary<string, M3Notification>();

        if (null == data)
            return;

        // create all the delegate links
        M3Notification.Initialize();

        string key = null;
        M3Notification kItem = null;
        foreach (var item in data.Keys)
        {
            key = item.ToString();

            kItem = null;
            if (m_notifications.ContainsKey(key))
                kItem = m_notifications[key];
            else
                kItem = new M3Notification(key);

            kItem.Parse(data[key] as Hashtable);
            m_notifications[key] = kItem;
        }

        // Initialize cancelled every schedule, so each notification is scheduled again, once.
        foreach (M3Notification kNotification in m_notifications.Values)
            kNotification.Schedule();
    }

    /// @internal Handle the JSON parsing.
    protected virtual void ProcessQuickTime(Hashtable data)
    {
        if (null == m_quickTimeEvents)
            m_quickTimeEvents = new Dictionary<string, M3QuickTimeData>();

        if (null == data)
            return;

        string key = null;
        M3QuickTimeData kItem = null;
        foreach (var item in data.Keys)
        {
            key = item.ToString();

            kItem = null;
            if (m_quickTimeEvents.ContainsKey(key))
                kItem = m_quickTimeEvents[key];
            else
                kItem = new M3QuickTimeData(key);

            kItem.Parse(data[key] as Hashtable);
            m_quickTimeEvents[key] = kItem;
        }
    }

    /// @internal Handle the JSON parsing.
    protected virtual void ProcessCells(Hashtable data)
    {
        if (null == m_cells)
            m_cells = new Dictionary<string, M3CellData>();

        if (null == data)
            return;

        string key = null;
        M3CellData kItem = null;
        foreach (var item in data.Keys)
        {
            key = item.ToString();

            kItem = null;
            if (m_cells.ContainsKey(key))
                kItem = m_cells[key];
            else
                kItem = new M3CellData(key);

            kItem.Parse(data[key] as Hashtable);
            m_cells[key] = kItem;
        }
    }

    /// @internal Handle the JSON parsing.
    protected virtual void ProcessAttacks(Hashtable data)
    {
        if (null == m_attacks)
            m_attacks = new Dictionary<string, M3AttackData>();

        if (null == data)
            return;

        string key = null;
        M3AttackData kItem = null;
        foreach (var item in data.Keys)
        {
            key = item.ToString();

            kItem = null;
            if (m_attacks.ContainsKey(key))
                kItem = m_attacks[key];
            else
                kItem = new M3AttackData(key);

            kItem.Parse(data[key] as Hashtable);
            m_attacks[key] = kItem;
        }
    }

    /// @internal Handle the JSON parsing.
    protected virtual void ProcessDefenses(Hashtable data)
    {
        if (null == m_defenses)
            m_defenses = new Dictionary<string, M3DefenseData>();

        if (null == data)
            return;

        string key = null;
        M3DefenseData kItem = null;
        foreach (var item in data.Keys)
        {
            key = item.ToString();

            kItem = null;
            if (m_defenses.ContainsKey(key))
                kItem = m_defenses[key];
            else
                kItem = new M3DefenseData(key);

            kItem.Parse(data[key] as Hashtable);
            m_defenses[key] = kItem;
        }
    }

    /// @internal Handle the JSON parsing.
    protected virtual void ProcessBlocks(Hashtable data)
    {
        if (null == m_blocks)
            m_blocks = new Dictionary<string, M3BlockData>();

        if (null == data)
            return;

        string key = null;
        M3BlockData kItem = null;
        foreach (var item in data.Keys)
        {
            key = item.ToString();

            kItem = null;
            if (m_blocks.ContainsKey(key))
                kItem = m_blocks[key];
            else
                kItem = new M3BlockData(key);

            kItem.Parse(data[key] as Hashtable);

            // Blocks with an unknown type are logged and skipped, so they are never added.
            if (m_types.ContainsKey(kItem.type))
            {
                M3TypeData kType = m_types[kItem.type];
                kItem.SetNPCType(kType);

                m_blocks[key] = kItem;
            }
            else
            {
                DebugInternal.LogError("missing type: " + kItem.type);
            }
        }
    }

    /// @internal Handle the JSON parsing.
    protected virtual void ProcessSequences(Hashtable data)
    {
        if (null == m_sequences)
            m_sequences = new Dictionary<string, M3SequenceData>();

        if (null == data)
            return;

        string key = null;
        string value = null;
        M3SequenceData kItem = null;
        foreach (var item in data.Keys)
        {
            key = item.ToString();
            value = data[key].ToString();

            kItem = null;
            if (m_sequences.ContainsKey(key))
                kItem = m_sequences[key];
            else
                kItem = new M3SequenceData(key);

            kItem.Parse(value);
            m_sequences[key] = kItem;
        }
    }

    /// @internal Handle the JSON parsing.
    protected virtual void ProcessBattles(Hashtable data)
    {
        if (null == m_battles)
            m_battles = new Dictionary<string, M3BattleData>();

        if (null == data)
            return;

        string key = null;
        M3BattleData kItem = null;

        foreach (var item in data.Keys)
        {
            key = item.ToString();

            kItem = null;
            if (m_battles.ContainsKey(key))
                kItem = m_battles[key];
            else
                kItem = new M3BattleData(key);

            kItem.Parse(data[key] as Hashtable);
            m_battles[key] = kItem;
        }
    }

    /**
     * @brief Check for a content flag.
     */
    public virtual bool IsContentAllowed(string content)
    {
        content = content.ToLower();
        if (!m_content.ContainsKey(content))
        {
            DebugInternal.LogWarning("Unknown content flag: " + content);
            return false;
        }

        int value = m_content[content];

        // A content flag is allowed when its release level is at or below the current one; unknown
        // flags are always denied.
        return (value <= m_iContentLevel);
    }


    /// @internal Handle the JSON parsing.
    public virtual void ProcessRank(Hashtable data)
    {
        if (null == m_ranks)
        {
            m_ranks = new Dictionary<string, M3Rank>();
            // MAX_RANK is zeroed only when the rank table is first created; SetMaxRank at the end
            // of this method sets it again only for content levels 0 to 4.
            M3Model.MAX_RANK = 0;
        }

        if (null == data)
            return;

        string key = null;
        M3Rank kItem = null;
        foreach (var item in data.Keys)
        {
            key = item.ToString();

            kItem = null;
            if (m_ranks.ContainsKey(key))
                kItem = m_ranks[key];
            else
                kItem = new M3Rank(key);

            kItem.Parse(data[key] as Hashtable);
            m_ranks[key] = kItem;
        }

        SetMaxRank();
    }

    public virtual int GetBonusLevelsCompleted()
    {
        int value = 0;
        for (int i = 0; i < m_bonusLevels.Count; i++)
        {
            M3LevelData data = m_bonusLevels[i];
            bool[] stars = GetPlayerStars(data.iLevel);
            if (stars[0])
            {
                value++;
            }
        }

        return value;
    }

    /**
     * @brief Process the level json.
     */
    public virtual void ProcessLevels(Hashtable data)
    {
        if (null == m_levels)
        {
            m_levels = new Dictionary<string, M3LevelData>();
            m_levelsById = new Dictionary<int, M3LevelData>();
            m_bonusLevels = new List<M3LevelData>();
        }

        if (null == data)
            return;

        // Tracks bridge indices already used by friend-gated levels; indices must be below 32 or
        // an exception is thrown.
        bool[] aBridgeIndex = new bool[32];     // for duplicate checks

        string key = null;
        M3LevelData kItem = null;
        M3MapRegion mr;
        foreach (var item in data.Keys)
        {
            key = item.ToString();

            kItem = null;
            if (m_levels.ContainsKey(key))
                kItem = m_levels[key];
            else
                kItem = new M3LevelData(key);

            kItem.Parse(data[key] as Hashtable);

            mr = GetMapRegionForLevel(kItem.iLevel);
            if (mr != null)
                kItem.UpdateRegionData(mr);

            m_levels[key] = kItem;
            m_levelsById[kItem.iLevel] = kItem;

            if (kItem.iType == M3LevelType.BONUS && !m_bonusLevels.Contains(kItem))
            {
                m_bonusLevels.Add(kItem);
            }

            // check for duplicate index
            if (kItem.requiredFriends > 0)
            {
                if (aBridgeIndex[kItem.bridgeIndex])
                {
                    DebugInternal.LogError("Duplicate BridgeIndex: " + kItem.bridgeIndex);
                }
                aBridgeIndex[kItem.bridgeIndex] = true;
            }
        }
    }


    /// @internal Handle the JSON parsing.
    protected virtual void ProcessPowerups(Hashtable data)
    {
        if (null == m_powerups)
            m_powerups = new Dictionary<string, M3PowerupData>();

        if (null == data)
            return;

        string key = null;
        M3PowerupData kItem = null;
        foreach (var item in data.Keys)
        {
            key = item.ToString();

            kItem = null;
            if (m_powerups.ContainsKey(key))
                kItem = m_powerups[key];
            else
                kItem = new M3PowerupData(key);

            kItem.Parse(data[key] as Hashtable);
            m_powerups[key] = kItem;
        }
    }

    /// @internal Handle the JSON parsing.
    protected virtual void ProcessChains(Hashtable data)
    {
        if (null == m_chains)
            m_chains = new Dictionary<string, M3ChainData>();

        if (null == data)
            return;

        string key = null;
        M3ChainData kItem = null;
        foreach (var item in data.Keys)
        {
            key = item.ToString();

            kItem = null;
            if (m_chains.ContainsKey(key))
                kItem = m_chains[key];
            else
                kItem = new M3ChainData(key);

            kItem.Parse(data[key] as Hashtable);
            m_chains[key] = kItem;
        }
    }

    /// @internal Handle the JSON parsing.
    protected virtual void ProcessMatches(Hashtable data)
    {
        if (null == m_matches)
            m_matches = new Dictionary<string, M3PowerupData>();

        if (null == data)
            return;

        string key = null;
        M3PowerupData kItem = null;
        foreach (var item in data.Keys)
        {
            key = item.ToString();

            kItem = null;
            if (m_matches.ContainsKey(key))
                kItem = m_matches[key];
            else
                kItem = new M3PowerupData(key);

            kItem.Parse(data[key] as Hashtable);
            m_matches[key] = kItem;
        }
    }

    /// @internal Handle the JSON parsing.
    protected override void ProcessTrophies(Hashtable data)
    {
        if (null == m_kTrophyList)
            m_kTrophyList = new Dictionary<string, M3TrophyData>();

        if (null == data)
            return;

        string key = null;
        M3TrophyData kItem;
        foreach (var item in data.Keys)
        {
            key = item.ToString();

            kItem = null;
            if (m_kTrophyList.ContainsKey(key))
                kItem = m_kTrophyList[key];
            else
                kItem = new M3TrophyData(key, true, TrophyCategory.ACHIEVEMENT);

            kItem.Parse(data[key] as Hashtable);
            Mgr<TrophyMgr>.inst.Add(kItem);

            m_kTrophyList[key] = kItem;
        }
    }

    protected override void ProcessFirstTime(Hashtable data)
    {
        if (null == data)
            return;

        string key = null;
        M3FirstTimeData kItem;
        foreach (var item in data.Keys)
        {
            key = item.ToString();

            kItem = m_kFirstTime.Get(key) as M3FirstTimeData;

            if (kItem == null)
                kItem = new M3FirstTimeData(key);

            kItem.Parse(data[key] as Hashtable);
            m_kFirstTime.Add(kItem);
        }
    }

    /// @internal Working list of daily quests
    public virtual string[] GetDailyQuestList()
    {
        return m_kPlayer.m_aDailyQuests;
    }

    /**
     * @brief add a trophy to the active quest list
     */
    public virtual void AddDailyQuest(ITrophy kTrophy)
    {
        List<string> aQuests = new List<string>(m_kPlayer.m_aDailyQuests);
        aQuests.Add(kTrophy.GetId());
        m_kPlayer.m_aDailyQuests = aQuests.ToArray();
    }

    /// @internal A daily quest holder
    public virtual M3TrophyData GetDailyQuest(string sKey)
    {
        return m_kDailyList.ContainsKey(sKey) ? m_kDailyList[sKey] : null;
    }

    /// @internal Handle the JSON parsing.
    protected override void ProcessDaily(Hashtable data)
    {
        if (null == m_kDailyList)
        {
            m_kDailyList = new Dictionary<string, M3TrophyData>();
            m_kDailyNames = new List<string>();
        }

        if (null == data)
            return;

        string key = null;
        M3TrophyData kItem;
        foreach (var item in data.Keys)
        {
            key = item.ToString();

            kItem = null;
            if (m_kDailyList.ContainsKey(key))
                kItem = m_kDailyList[key];
            else
                kItem = new M3TrophyData(key, false, TrophyCategory.DAILY_CHALLENGE);

            kItem.Parse(data[key] as Hashtable);

            if (!kItem.bHidden)
            {
                if (m_kDailyNames.IndexOf(key) < 0)
                    m_kDailyNames.Add(key);
            }

            m_kDailyList[key] = kItem;
        }
    }

    public virtual M3TrophyData GetObjective(string sKey)
    {
        return m_kLevelObjectiveList[sKey];
    }

    /// @internal Handle the JSON parsing.
    protected virtual void ProcessLevelObjectives(Hashtable data)
    {
        if (null == m_kLevelObjectiveList)
            m_kLevelObjectiveList = new Dictionary<string, M3TrophyData>();

        if (null == data)
            return;

        string key = null;
        M3TrophyData kItem;
        foreach (var item in data.Keys)
        {
            key = item.ToString();

            kItem = null;
            if (m_kLevelObjectiveList.ContainsKey(key))
                kItem = m_kLevelObjectiveList[key];
            else
                kItem = new M3TrophyData(key, false, TrophyCategory.LEVEL_OBJECTIVE);

            kItem.Parse(data[key as string] as Hashtable);

            m_kLevelObjectiveList[key as string] = kItem;
        }
    }

    /// @internal Handle the JSON parsing.
    protected virtual void ProcessMap(Hashtable data)
    {
        if (null == m_kMap)
            m_kMap = new M3Map();

        if (null == data)
            return;

        string key = null;

        M3MapRegion kItem;
        foreach (var item in data.Keys)
        {
            key = item.ToString();

            kItem = m_kMap.GetRegionById(key);
            if (kItem == null)
                kItem = new M3MapRegion(m_kMap, key.ToString());

            kItem.Parse(data[key] as Hashtable);
            m_kMap.AddRegion(kItem);
        }

        // Needed after adding regions so each region's last level is set from its neighbors.
        m_kMap.FixLastLevels();             // ensure off-by-one region count
    }

    /**
     * @brief Get the map to iterate over.
     */
    public virtual M3Map GetMap()
    {
        return m_kMap;
    }

    /**
     * @brief Mark the given bridge as unlocked (once accepted)
     */
    public virtual void UnlockBridge(M3BridgeTeam bt)
    {
        if (bt != null)
        {
            bt.Build();

            m_kPlayer.UnlockBridge(bt.iBridgeIndex);

            eventStamina.Dispatch();
            m_kPlayer.ForceSave();

            Mgr<SoundMgr>.inst.PlayFx("BridgeBuilt");

            // 1st time popups
            if (bt.iRegion > 0)
            {
                M3Model.instance.GetFirstTimeHandler().CheckFirstTime("FIRST_MAP" + bt.iRegion.ToString());
            }
        }
    }

    /**
     * @brief Get the gold cost of an extra friend on a bridge
     */
    public virtual int GetBridgeExtraFriendGold()
    {
        M3StoreItem kItem = GetConsumableByName("HIDDEN_EXTRAFRIEND");
        return kItem.m_cost;
    }

    /**
     * @brief Pay gold in place of missing friends on a bridge
     */
    public virtual bool BridgeGold(M3BridgeTeam bt, int count)
    {
        if (bt != null)
        {
            // Slots still open once paid and accepted friends are counted; a count of 0 or more
            // than what is left pays all remaining slots.
            int request = bt.iRequiredFriends - (bt.iPaid + bt.aAccepted.Count);

            int gold = count;
            if (count == 0 || count > request)
            {
                gold = request;
            }

            M3StoreItem kItem = GetConsumableByName("HIDDEN_EXTRAFRIEND");

            // Total cost is checked up front so the loop does not spend gold on only part of the
            // slots.
            if ((kItem.m_cost * gold) <= m_kPlayer.m_gold)
            {
                for (int i = 0; i < gold; ++i)
                {
                    if (UseGold(kItem))
                    {
                        bt.iPaid++;
                    } else {
                        return false;
                    }
                }
                
                if (bt.iPaid + bt.aAccepted.Count >= bt.iRequiredFriends)
                    bt.status = M3BridgeTeamStatus.COMPLETED;
                m_kPlayer.ForceSave();
                return true;
            }
        }

        return false;
    }

    /**
     * @brief unlock the next map region
     */
    public virtual bool UnlockNextMapRegion()
    {
        M3MapRegion kRegion = GetMapRegion(m_kPlayer.m_iRegions + 1);
        if (kRegion != null)
        {
            m_kPlayer.UnlockMapRegion(m_kPlayer.m_iRegions + 1);
            return true;
        }

        return false;
    }

    /// Provide access to data framework.
    public virtual M3MapRegion GetMapRegionForLevel(int level)
    {
        return m_kMap.GetRegionForLevel(level);
    }

    /// Provide access to data framework.
    public virtual M3MapRegion GetMapRegion(int region)
    {
        return m_kMap.GetRegion(region);
    }

    /// Provide access to data framework.
    public virtual M3MapRegion GetMapRegionById(string sKey)
    {
        return m_kMap.GetRegionById(sKey);
    }

    /** @internal Provide access to data framework. */
    public virtual M3SpawnData GetSpawn(string sId)
    {
        if (!m_spawns.ContainsKey(sId))
            return null;

        return m_spawns[sId];
    }

    /** @internal Provide access to data framework. */
    public virtual M3QuickTimeData GetQuickTimeEvent(string sId)
    {
        M3QuickTimeData kData = null;
        if (m_quickTimeEvents.ContainsKey(sId))
            kData = m_quickTimeEvents[sId];

        return kData;
    }

    /**
     * @brief Return the tile type of the active quick time event.
     */
    public virtual int GetQuickTimeType()
    {
        // Throws when no quick-time event is active; use HasQuickTimeEvent before calling.
        return m_activeQuickTime.m_tile;
    }

    /** @internal Provide access to data framework. */
    public virtual M3CellData GetCell(string sId)
    {
        if (m_cells.ContainsKey(sId))
            return m_cells[sId];

        DebugInternal.LogError("GetCell: " + sId);
        return null;
    }

    /** @internal Provide access to data framework. */
    public virtual M3AttackData GetAttack(string attackId)
    {
        if (attackId == null)
            return null;

        if (!m_attacks.ContainsKey(attackId))
            return null;

        return m_attacks[attackId];
    }

    /** @internal Provide access to data framework. */
    public virtual M3DefenseData GetDefense(string defenseId)
    {
        if (defenseId == null)
            return null;

        if (!m_defenses.ContainsKey(defenseId))
            return null;

        return m_defenses[defenseId];
    }

    /**
     * @brief Debug the save data by clearing the inventory.
     */
    public virtual void DebugClearItems()
    {
        m_kPlayer.DebugClearItems();
    }

    /* Add an Item to the player's inventory.
     * @param itemId the item to add.
     */
    public virtual void DebugAddItem(string itemId)
    {
        m_kPlayer.AddItem(itemId);
    }

    public virtual Dictionary<string, M3ItemData> DebugGetItems()
    {
        return m_items;
    }

    public virtual M3ItemData GetItem(string itemId)
    {
        if (!m_items.ContainsKey(itemId))
            return null;

        return m_items[itemId];
    }

    /**
     * @brief Empty the reward list before filling it again.
     */
    public virtual void ClearRewardList()
    {
        m_rewardGranted = new List<M3Reward>();
    }

    public virtual void AddToRewardList(RewardType type, int count)
    {
        m_rewardGranted.Add(new M3Reward(type, count, string.Empty));
    }

    public virtual void AddItemToRewardList(RewardType type, int count, string item)
    {
        m_rewardGranted.Add(new M3Reward(type, count, item));
    }

    /**
     * @brief Provide a list of the most last rewards granted.
     */
    public virtual List<M3Reward> GetRewardList()
    {
        return m_rewardGranted;
    }

    /**
     * @brief Activate the given reward and all its linked rewards.
     */
    public virtual string GrantReward(string rewardId)
    {
        // The result joins the reward ids with ";" (e.g. "R1;CONS02;R2"). An alternate reward
        // replaces the whole result and skips the secondary and child rewards.
        string rewardString = rewardId;
        M3RewardData kReward = GetReward(rewardId);
        if (kReward != null)
        {
            string rItemValue = kReward.GetItem();

            // if the user already has the item, change rewards
            if (rItemValue != string.Empty)
            {
                // An owned unique item switches to the alternate reward; with no alternate, the
                // rest of the reward is still granted.
                if (m_kPlayer.HasItem(rItemValue))
                {
                    string altReward = kReward.GetAlternateReward();
                    if (altReward != string.Empty)
                    {
                        return GrantReward(altReward);
                    }
                }
                else
                {
                    m_kPlayer.AddItem(rItemValue);
                    AddItemToRewardList(RewardType.ITEM, 1, rItemValue);
                }
            }

            kReward.Grant(this);

            // immediately adjust the player level reward wood value
            if (kReward.wood > 0)
            {
                m_kPlayer.m_levelRewardWood += kReward.wood;
            }

            string rConsumable = kReward.GetConsumable();
            if (rConsumable != string.Empty)
            {
                M3ConsumableData kItem = GetConsumableByName(rConsumable);
                if (kItem != null)
                {
                    // When the consumable cannot be added the alternate replaces the reward; with
                    // no alternate the rest is still granted and an error is logged.
                    if (m_kPlayer.AddConsumable(kItem, kReward.GetConsumableCount()))
                    {
                        rewardString += ";" + rConsumable;
                        AddItemToRewardList(RewardType.CONSUMABLE, kReward.GetConsumableCount(), rConsumable);
                    }
                    else
                    {
                        string altReward = kReward.GetAlternateReward();
                        if (altReward != string.Empty)
                        {
                            return GrantReward(altReward);
                        }
                        else
                        {
                            DebugInternal.LogError("Reward needs an alternate: " + rewardId);
                        }
                    }
                }
                else
                {
                    DebugInternal.LogError("Unknown consumable reward in : " + rewardId);
                }
            }

            string sSecondaryReward = kReward.GetSecondaryReward();
            if (sSecondaryReward != string.Empty)
            {
                rewardString += ";" + GrantReward(sSecondaryReward);
            }

            string sChildReward = kReward.GetChildReward();
            if (sChildReward != string.Empty)
            {
                rewardString += ";" + GrantReward(sChildReward);
            }
        }

        return rewardString;
    }

    /**
     * @brief Look over the collections that are not yet complete.
     * @param items the newly added items in the catalog
     */
    public virtual void CheckCollections(HashSet<string> items)
    {
        string id = null;
        M3CollectionData kData = null;
        foreach (var item in m_collections.Keys)
        {
            id = item as string;

            if (!m_kPlayer.IsCollectionComplete(id))
            {
                kData = m_collections[id] as M3CollectionData;
                if (kData != null && kData.IsComplete(items))
                {
                    m_kPlayer.CompleteCollection(id);
                    if (kData.GetReward() != null)
                        GrantReward(kData.GetReward());
                }
            }
        }
    }

    /// Hero touch behavior (non-specific)
    public virtual void HeroClicked(HeroIndex kHeroIndex)
    {
        eventHeroClicked.Dispatch(new M3HeroEvent(kHeroIndex));
    }

    /// Enemy touch behavior (non-specific)
    public virtual void EnemyClicked(M3Mob kMob)
    {
        eventEnemyClicked.Dispatch(new M3EnemyEvent(kMob));
    }

    /**
     * @brief User has activated or deactivated the banner
     */
    public virtual void CombatBannerTouched(bool bTouch)
    {
        eventCombatBannerTouched.Dispatch(new EventData(new Boo.Lang.Hash() { { "touch", bTouch } }));
    }
    #endregion
}
