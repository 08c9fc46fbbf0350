using System;
using System.Collections;
using UnityEngine;
using Xunit;

/// <summary>
/// A booted game playing a shipped level without its scene: the battle objects the combat code looks up
/// (CombatActors with enemy, gate and bridge prefabs, the prefabs it asks BootMgr for, the battle
/// lights and grounds), and CombatHero with no hero rigs, so the model finds no hero actors.
/// </summary>
public abstract class CombatJobTestsWorld : GameTest
{
    // A heal for the party, which no shipped consumable gives.
    protected const string Heal = @"{
""powerups"": {""P_HEAL"": {""special"":""heal"",""hero"":""All""}},
""store_items"": {""CONS_HEAL"": {""powerup"":""P_HEAL"",""category"":""powerup"",""cost"":10,""quantity"":1}}
}";

    protected Transform prefabs;
    protected M3Model model { get { return M3Model.instance; } }
    protected M3Combat combat { get { return M3Model.instance.GetCombat(); } }

    protected static GameObject Obj(Transform parent, string path, params Type[] components) { return CombatTest.Obj(parent, path, components); }

    /// <summary>A model prefab at path: its clips, its bones and the actor's components.</summary>
    protected Transform Model(string path, params Type[] model)
    {
        GameObject go = Obj(prefabs, path, typeof(Animation));
        foreach (string clip in new[] { "idle1", "idle2", "celebration", "attack_upper", "attack_lower", "attack_powerup", "attack2", "attack3", "run", "jog", "spawn", "open", "close" })
            go.GetComponent<Animation>().AddClip(new AnimationClip { name = clip, length = 0.5f }, clip);
        Obj(go.transform, "bone_chest");
        Obj(go.transform, "bone_pelvis");
        foreach (Type type in model) go.AddComponent(type);
        return go.transform;
    }

    /// <summary>An enemy prefab: CombatEnemy at the root, the model at Actor/Model.</summary>
    Transform Enemy(string name, params Type[] model)
    {
        Obj(prefabs, name + "/Actor", typeof(Walker));
        Model(name + "/Actor/Model", model);
        prefabs.Find(name).gameObject.AddComponent<CombatEnemy>();
        return prefabs.Find(name);
    }

    /// <summary>Boots and hands over the prefabs the actors ask BootMgr for.</summary>
    protected void BootWithPrefabs(string data)
    {
        Boot();
        if (data != null) model.ProcessConfig((Hashtable)MiniJSON.JsonDecode(data));
        prefabs = Obj(null, "Prefabs").transform;
        prefabs.gameObject.SetActive(false);
        var list = new[] { Obj(prefabs, "SpotLightCone"), Obj(prefabs, "NPCHealthBar", typeof(NPCHealthBar)),
            Obj(prefabs, "BloodParticles", typeof(VillagerBlood), typeof(ParticleSystem)), Obj(prefabs, "StunWithStars", typeof(VillagerStun)),
            Obj(prefabs, "DamageLabel", typeof(DamageIndicator)), Obj(prefabs, "HealEffect", typeof(EffectsHandler)),
            Obj(prefabs, "DamageEffect", typeof(EffectsHandler)) };
        Obj(prefabs, "StunWithStars/StarOrientation/StarPivot");
        Obj(prefabs, "DamageLabel/Label", typeof(UILabel));
        foreach (string part in new[] { "HealthTxt", "TimerTxt" }) Obj(prefabs, "NPCHealthBar/Panel/" + part, typeof(UILabel));
        foreach (string part in new[] { "HeartBacker", "WatchBacker" }) Obj(prefabs, "NPCHealthBar/Panel/" + part, typeof(UISprite));
        // A second BootMgr hands its prefabs to the booted one, as a newly loaded scene's does.
        GameObject scene = Obj(null, "_BootMgr");
        scene.SetActive(false);
        scene.AddComponent<BootMgr>().prefabArray = list;
        scene.SetActive(true);
    }

    /// <summary>Boots, adds the test's data (if any) to the config, builds the battle and starts the level past the walk-in.</summary>
    protected void Play(string level, string data = null, Action sceneObjects = null)
    {
        BootWithPrefabs(data);
        Obj(null, "Battle", typeof(Battlefield), typeof(BattleZone), typeof(Battleground), typeof(Background));
        GameObject holder = Obj(null, "CombatActors");
        holder.SetActive(false);
        var actors = holder.AddComponent<CombatActors>();
        actors.actorEnemies = new CombatActors.ActorEnemies { warrior1 = Enemy("Warrior1", typeof(HumanoidActor), typeof(FactionEnemy), typeof(SkillMelee)) };
        actors.actorDestructions = new CombatActors.ActorDestructions { gate = Enemy("Gate", typeof(VillagerHealthState), typeof(GateAnimationHandler), typeof(EnemyGate)) };
        actors.actorConstructions = new CombatActors.ActorConstructions { bridge = Enemy("Bridge", typeof(VillagerHealthState), typeof(EnemyBridge)) };
        foreach (string stage in new[] { "BridgeStage0", "BridgeStage1", "BridgeStage2" }) Obj(prefabs, "Bridge/Actor/Model/" + stage);
        actors.actorChests = new CombatActors.ActorChests();
        holder.SetActive(true);
        // The party without its rigs: the model asks CombatHero for hero actors and finds none.
        GameObject party = Obj(null, "CombatHero");
        party.SetActive(false);
        CombatHero.inst = party.AddComponent<CombatHero>();
        if (sceneObjects != null) sceneObjects();
        Frames(1);
        model.SetNextLevelName(level);
        model.StartLevel();
        // What the board and the party's walk-in do at the start of a level.
        combat.StartCombat();
        combat.PauseCombat(M3CombatPauseReason.START);
        combat.ContinueCombat(M3CombatPauseReason.START, HeroIndex.HERO_NONE);
    }

    /// <summary>A scene widget as its scene holds it: each inspector field left empty gets a child object with its component.</summary>
    protected static T Widget<T>(string name, Action<T> given = null) where T : Component
    {
        GameObject go = Obj(null, name);
        go.SetActive(false);
        T widget = go.AddComponent<T>();
        if (given != null) given(widget);
        foreach (var f in typeof(T).GetFields())
            if (typeof(Component).IsAssignableFrom(f.FieldType) && f.GetValue(widget) as Component == null)
                f.SetValue(widget, f.FieldType == typeof(Transform) ? Obj(go.transform, f.Name).transform : Obj(go.transform, f.Name, f.FieldType).GetComponent(f.FieldType));
        go.SetActive(true);
        return widget;
    }

    /// <summary>Runs frames until the condition holds (or a limit), and says whether it held.</summary>
    protected static bool Until(Func<bool> condition, int frames = 600)
    {
        for (int ii = 0; ii < frames && !condition(); ++ii) Host.Step(0.1f);
        return condition();
    }
}

/// <summary>Level 3's gate with its guards' quick-time event and its boss, level 4's bridge and princess tiles.</summary>
public class CombatJobTestsObstacles : CombatJobTestsWorld
{
    /// <summary>Plays level 3 until its gate holds the party with its guards out.</summary>
    void AtTheGate(string data = null)
    {
        Play("LEVEL_3", data);
        Assert.True(Until(() => combat.m_mobDestruction != null && combat.m_pendingSpawns == 0 && combat.m_state == M3CombatState.PlayerWaitMatch));
    }

    /// <summary>A move whose match the board hands over (a tile that reached the bottom row is a one-tile match).</summary>
    void Move(TileType tile, string match, int length)
    {
        combat.MakePlayerMove();
        var attack = new M3HeroAttack();
        model.MatchAttack(attack, (int)tile, match, length, 0, new M3ChainData("live"));
        model.QueueAttack(attack);
        combat.MoveComplete();
    }

    /// <summary>What the hero actors and the board do: each attack is played at once, and a construction or princess powerup counts its tile.</summary>
    void PartyAndBoard()
    {
        model.eventAttack += new DordaZo.EventDelegate(e => model.eventHeroAttackNext.Dispatch());
        model.eventPowerup += new DordaZo.EventDelegate(e =>
        {
            string special = ((M3PowerupEvent)e).m_kPowerup.special;
            if (special == "construction") model.ConstructionTileAtBottom();
            if (special == "princess") model.PrincessTileAtBottom();
        });
    }

    [Fact]
    public void AGateReachedSendsOutItsGuardsAndFallsWithItsGridEndingTheDestruction()
    {
        Play("LEVEL_3");
        int spawned = 0, fallen = 0, ended = 0;
        model.eventSpawnNpc += new DordaZo.EventDelegate(e => ++spawned);
        model.eventGateDestroyed += new DordaZo.EventDelegate(e => ++fallen);
        model.eventDestructionEnd += new DordaZo.EventDelegate(e => ++ended);
        Assert.True(Until(() => combat.m_mobDestruction != null && combat.m_state == M3CombatState.PlayerWaitMatch));
        M3Mob gate = combat.m_mobDestruction;
        Assert.Equal("Gate1", gate.GetNPCType());
        Assert.Equal(2, spawned);
        Assert.Equal(0, combat.m_pendingSpawns);
        Assert.Equal(M3CellCategory.TYPE_GATE, combat.GetCombatCell(2, 0).category);

        model.MatchAt("sword", 0, 0);
        model.MatchAt("sword", 1, 0);
        Assert.True(gate.GetHealth() > 0);
        model.MatchAt("sword", 2, 0);
        Assert.True(gate.GetHealth() < 0);
        Assert.Equal(1, fallen);
        Assert.Null(combat.m_mobDestruction);
        Assert.Equal(1, ended);
    }

    [Fact]
    public void ABridgeLetsTheHeroesAttackAndFallsWhenItsConstructionTilesReachTheBottom()
    {
        Play("LEVEL_4");
        int attacks = 0, ended = 0;
        model.eventConstructionEnd += new DordaZo.EventDelegate(e => ++ended);
        Assert.True(Until(() => combat.m_mobConstruction != null && combat.m_state == M3CombatState.PlayerWaitMatch));
        M3Mob bridge = combat.m_mobConstruction;
        model.eventAttack += new DordaZo.EventDelegate(e => ++attacks);
        PartyAndBoard();
        Move(TileType.TILE_SWORD, "sword3", 3);
        Assert.True(Until(() => attacks > 0 && combat.m_state == M3CombatState.PlayerWaitMatch, 100));

        Move(TileType.TILE_CONSTRUCTION, "construction1", 1);
        Assert.True(Until(() => combat.m_state == M3CombatState.PlayerWaitMatch, 100));
        Assert.Same(bridge, combat.m_mobConstruction);
        Move(TileType.TILE_CONSTRUCTION, "construction1", 1);
        Assert.True(Until(() => ended > 0, 100));
        Assert.True(bridge.GetHealth() <= 0);
        Assert.Null(combat.m_mobConstruction);
        Assert.Equal(1, ended);
    }

    [Fact]
    public void AFailedQuickTimeEventPunishesAndComesBackEasierAndASucceededOneFreesTheBoard()
    {
        // The guard's shipped event (three taps in five seconds at 10 health, 10 damage), with a reward, penalties and decay.
        AtTheGate(@"{""quickTimeEvents"": {""QTE_BRUTE"": {""reward"":""REWARD_TROPHY"",""penaltyHealth"":4,""penaltyDamage"":3,""decayHealth"":5,""decayCount"":1,""decayDuration"":2}}}");
        M3Mob brute = combat.m_activeMobs.Find(m => m.GetNPCType() == "Brute1");
        // The board answers each pick with a tile on it, here always a bow.
        model.eventPickQuickTimeTile += new DordaZo.EventDelegate(e => model.SetQuickTimeTile((int)TileType.TILE_BOW));
        int hero = model.GetHealth(HeroIndex.HERO_WARRIOR), gold = model.GetGold();

        brute.Damage(null, HeroIndex.HERO_WARRIOR, 6, M3AttackType.ATTACK_NORMAL);
        Assert.False(model.HasQuickTimeEvent());
        brute.Damage(null, HeroIndex.HERO_WARRIOR, 5, M3AttackType.ATTACK_NORMAL);
        Assert.True(model.HasQuickTimeEvent());
        Assert.True(model.CheckQuickTimeMatch((int)TileType.TILE_SWORD));
        Assert.False(model.HasQuickTimeEvent());
        Assert.Equal(13, brute.GetHealth());
        Assert.Equal(hero - 3, model.GetHealth(HeroIndex.HERO_WARRIOR));

        // After a failure the event waits for lower health and asks for fewer taps in longer time.
        brute.Damage(null, HeroIndex.HERO_WARRIOR, 3, M3AttackType.ATTACK_NORMAL);
        Assert.False(model.HasQuickTimeEvent());
        brute.Damage(null, HeroIndex.HERO_WARRIOR, 5, M3AttackType.ATTACK_NORMAL);
        Assert.True(model.HasQuickTimeEvent());
        Assert.Equal(2, brute.m_activeQuickTime.m_count);
        Assert.Equal(7000, brute.m_activeQuickTime.m_countdown);

        model.CheckQuickTimeMatch((int)TileType.TILE_BOW);
        model.CheckQuickTimeMatch((int)TileType.TILE_BOW);
        Assert.Equal(gold + 10, model.GetGold());
        Assert.True(brute.GetHealth() < 0);
        // Done: the board's taps are its own again.
        Assert.False(model.HasQuickTimeEvent());
        Assert.False(model.CheckQuickTimeMatch((int)TileType.TILE_BOW));
        Assert.Equal(gold + 10, model.GetGold());
    }

    [Fact]
    public void EnoughPrincessTilesAtTheBottomBringThePrincessAndWinThePrincessLevel()
    {
        Play("LEVEL_4");
        int won = 0;
        model.eventLevelCompleted += new DordaZo.EventDelegate(e => ++won);
        Assert.True(Until(() => combat.m_state == M3CombatState.PlayerWaitMatch));
        PartyAndBoard();
        Move(TileType.TILE_PRINCESS, "princess1", 1);
        Assert.True(Until(() => combat.m_state == M3CombatState.PlayerWaitMatch, 100));
        Assert.True(combat.AllowDeathResponses());
        Move(TileType.TILE_PRINCESS, "princess1", 1);
        Assert.True(Until(() => won > 0, 100));
        Assert.False(combat.AllowDeathResponses());
        Assert.Equal(M3CombatState.End, combat.m_state);
    }

    [Fact]
    public void TheBossBehindTheGateIsHurtOnlyAfterAMatchOnItsAreaAndTakesItsAreaWithItWhenItFalls()
    {
        AtTheGate();
        // Past the gate (its guards beaten, its grid matched), the next move walks the party to the boss.
        foreach (M3Mob guard in combat.m_activeMobs.FindAll(m => m.GetNPCType() == "Brute1"))
            guard.Damage(null, HeroIndex.HERO_WARRIOR, 20, M3AttackType.ATTACK_NORMAL);
        for (int col = 0; col < 3; ++col) model.MatchAt("sword", col, 0);
        PartyAndBoard();
        Move(TileType.TILE_CAKE, "cake3", 3);
        Assert.True(Until(() => combat.m_mobDestruction != null && combat.m_state == M3CombatState.PlayerWaitMatch));
        M3Mob boss = combat.m_mobDestruction;
        Assert.True(boss.m_boss);
        Assert.Equal(M3BossMode.ON, combat.GetBossMode());
        Assert.False(boss.Damage(null, HeroIndex.HERO_WARRIOR, 10, M3AttackType.ATTACK_NORMAL));

        // A match on the boss's area opens it to the heroes' strikes for the turn.
        combat.MakePlayerMove();
        Assert.Equal("P_BOSSAREA", model.MatchAt("sword", 1, 0));
        combat.MoveComplete();
        Assert.True(Until(() => boss.m_vulnerable > 0, 100));
        Assert.True(boss.Damage(null, HeroIndex.HERO_WARRIOR, 30, M3AttackType.ATTACK_NORMAL));
        Assert.True(boss.GetHealth() < 0);
        Assert.Null(combat.GetCombatCell(1, 0));
        Assert.Equal(M3BossMode.OFF, combat.GetBossMode());
    }
}

/// <summary>Consumables from the HUD, buying one in a level, princess mode earned with cake.</summary>
public class CombatJobTestsConsumables : CombatJobTestsWorld
{
    [Fact]
    public void AConsumablePressedOnTheHudIsUsedAndAnEmptyOneIsBoughtInTheLevelBothSaved()
    {
        Play("LEVEL_3");
        // The game scene's part in this job: its board, pause button and buy dialog (its own
        // start-up, the whole HUD, is not part of the job, so the scene object stays inactive).
        GameObject sceneObject = Obj(null, "SceneGame");
        sceneObject.SetActive(false);
        var scene = sceneObject.AddComponent<SceneGame>();
        scene.m_kBoard = Obj(sceneObject.transform, "Board", typeof(Match3Board)).GetComponent<Match3Board>();
        scene.m_kPauseButton = Obj(sceneObject.transform, "Pause").transform;
        scene.m_kBuyPowerUpDialog = Widget<BuyPowerupDialog>("BuyPowerup", d => d.m_kGameScene = scene);
        var hud = Widget<ConsumableButton>("Consumable4", b => b.gameScene = scene);
        Frames(1);
        M3ConsumableData shuffle = model.GetConsumableByName("CONS04");
        hud.Set(shuffle);
        Assert.Equal("1", hud.txtCount.text);

        hud.OnConsumable();
        Assert.Equal(0, shuffle.GetCount());
        Assert.Equal("0", hud.txtCount.text);

        hud.OnConsumable();
        BuyPowerupDialog dialog = scene.m_kBuyPowerUpDialog;
        Assert.True(dialog.gameObject.activeSelf);
        Assert.True(dialog.m_kBuyButton.gameObject.activeSelf);
        Assert.False(combat.IsActive());
        dialog.OnBuy();
        Assert.Equal(190, model.GetGold());
        Assert.Equal(3, shuffle.GetCount());
        Assert.Equal("3", dialog.m_kCount.text);
        Assert.Equal("3", hud.txtCount.text);
        dialog.CloseButton();
        Assert.False(dialog.gameObject.activeSelf);
        Assert.True(combat.IsActive());

        Reboot();
        Assert.Equal(190, model.GetGold());
        Assert.Equal(3, model.GetConsumableByName("CONS04").GetCount());
    }

    [Fact]
    public void CakeEarnsAPrincessChargeThatTheBoardSpendsAndAHealingConsumableHealsTheParty()
    {
        Play("LEVEL_3", Heal);
        var board = new System.Collections.Generic.List<string>();
        model.eventPowerup += new DordaZo.EventDelegate(e => board.Add(((M3PowerupEvent)e).m_kPowerup.special));
        M3ConsumableData charge = model.GetConsumableByName("HIDDEN_FPMODE");
        Assert.False(model.UseFatPrincess(charge));
        model.AddCake(model.GetRequiredCake() - 1);
        Assert.Equal(0, charge.GetCount());
        model.AddCake(1);
        Assert.Equal(1, charge.GetCount());
        Assert.Equal(1, model.m_kPlayer.m_levelFP);
        Assert.True(model.UseFatPrincess(charge));
        Assert.Equal(new[] { "fpmode" }, board.ToArray());
        Assert.Equal(1, charge.GetCount());

        model.DamageHeroes(new[] { true, true, true, true }, 5, 0, null);
        M3ConsumableData heal = model.GetConsumableByName("CONS_HEAL");
        model.m_kPlayer.AddConsumable(heal, -1);
        Assert.True(model.StartConsumable(heal));
        Assert.Equal(model.GetMaxHealth(HeroIndex.HERO_PRIEST), model.GetHealth(HeroIndex.HERO_PRIEST));
        Assert.Equal(0, heal.GetCount());
        Assert.False(model.StartConsumable(heal));
    }
}

/// <summary>The first enemy of a family met is introduced with the spotlight and its card.</summary>
public class CombatJobTestsIntroductions : CombatJobTestsWorld
{
    [Fact]
    public void TheFirstWarriorMetIsIntroducedOnceAndHoldsTheHeroesUntilItsCardIsClosed()
    {
        BaseballCard card = null;
        // The enemy card as the game scene holds it; the scene hands it each spotlit enemy.
        Play("LEVEL_1", null, () =>
        {
            card = Widget<BaseballCard>("EnemyCard");
            Obj(card.transform, "ActorPlaceholder");
            model.eventEnemySpotLightBegin += new DordaZo.EventDelegate(e => card.ShowCard(((EventEnemySpotLight)e).mob));
        });
        int introductions = 0;
        model.eventEnemyIntroductionBegin += new DordaZo.EventDelegate(e => ++introductions);
        Assert.True(Until(() => card.gameObject.activeSelf));
        Assert.Equal("Warrior", card.m_kName.text);
        Assert.Equal("Fights up close.", card.m_kDesc.text);
        Assert.True(model.GetFirstTimeHandler().IsCompleted("FIRST_Warrior"));
        Assert.Equal(0.25f, BattleZone.inst.lightEnemy.color.r);
        Frames(50);
        Assert.True(combat.m_intro);

        Input.FeedKeyUp(KeyCode.Escape);
        Assert.True(Until(() => !card.gameObject.activeSelf));
        Assert.False(combat.m_intro);
        Assert.Equal(1f, BattleZone.inst.lightEnemy.color.r);
        Assert.Equal(1, introductions);
    }
}

/// <summary>Hero upgrades on the upgrade page.</summary>
public class CombatJobTestsUpgrades : CombatJobTestsWorld
{
    /// <summary>
    /// The upgrade page as the hub holds it: the detail dialog, the four hero buttons with the
    /// dancing hero model, the confetti; the hub and its bar (not part of this job) stay inactive.
    /// </summary>
    UpgradeScene UpgradePage(int wood)
    {
        BootWithPrefabs(null);
        model.AddWood(wood);
        Transform hero = Model("HeroModel", typeof(HumanoidActor), typeof(FactionHero));
        GameObject hub = Obj(null, "Hub");
        hub.SetActive(false);
        var master = hub.AddComponent<MasterUIScene>();
        master.kNavPanel = Obj(hub.transform, "Subnav", typeof(Subnav)).GetComponent<Subnav>();
        GameObject store = Obj(hub.transform, "GoldStore", typeof(GoldStorePrefab));
        UpgradeScene page = null;
        page = Widget<UpgradeScene>("Upgrade", p =>
        {
            p.kMasterUIScene = master;
            p.m_kGoldStore = store.GetComponent<GoldStorePrefab>();
            p.m_kDetailDialog = Widget<UpgradeHero>("Detail", d => d.kScene = p);
            p.m_kWarriorButton = Widget<UpgradeSmallButton>("Warrior", b => { b.kParent = p; b.prefabWarrior = hero; });
            p.m_kRangerButton = Widget<UpgradeSmallButton>("Ranger", b => { b.kParent = p; b.iHero = HeroIndex.HERO_RANGER; b.prefabRanger = hero; });
            p.m_kWorkerButton = Widget<UpgradeSmallButton>("Worker", b => { b.kParent = p; b.iHero = HeroIndex.HERO_WORKER; b.prefabWorker = hero; });
            p.m_kPriestButton = Widget<UpgradeSmallButton>("Priest", b => { b.kParent = p; b.iHero = HeroIndex.HERO_PRIEST; b.prefabPriest = hero; });
        });
        Frames(1);
        page.OpenScene();
        return page;
    }

    [Fact]
    public void UpgradingAHeroWithWoodRaisesItsRankSpendsTheWoodAndIsSaved()
    {
        UpgradeScene page = UpgradePage(30);
        UpgradeSmallButton warrior = page.m_kWarriorButton;
        Assert.Equal("1", warrior.txtCurrLevel.text);
        Assert.Equal("20", warrior.txtDiamondCost.text);
        Assert.True(warrior.IsUpgradeableIcon.gameObject.activeSelf);

        warrior.OnButtonClick();
        UpgradeHero detail = page.m_kDetailDialog;
        Assert.True(detail.gameObject.activeSelf);
        Assert.Equal("20", detail.txtWoodCost.text);
        Assert.True(detail.btnWood.isEnabled);
        detail.OnUpgradeDiamond();
        Assert.Equal(2, model.GetHeroRank(HeroIndex.HERO_WARRIOR));
        Assert.Equal(10f, model.GetWood());
        Assert.Equal("2", warrior.txtCurrLevel.text);
        Assert.False(detail.gameObject.activeSelf);
        Assert.True(page.m_kUpgradeConfetti.gameObject.activeSelf);
        Frames(1);
        Assert.True(warrior.placeholder.GetChild(0).GetComponent<Animation>().IsPlaying("celebration"));
        Frames(50);

        Reboot();
        Assert.Equal(2, model.GetHeroRank(HeroIndex.HERO_WARRIOR));
        Assert.Equal(10f, model.GetWood());
    }

    [Fact]
    public void AnUpgradeIsRefusedWithoutTheWoodIsPaidWithGoldInsteadAndStopsAtTheTopRank()
    {
        UpgradeScene page = UpgradePage(0);
        page.m_kRangerButton.OnButtonClick();
        UpgradeHero detail = page.m_kDetailDialog;
        Assert.False(detail.btnWood.isEnabled);
        detail.OnUpgradeDiamond();
        Assert.Equal(1, model.GetHeroRank(HeroIndex.HERO_RANGER));
        Assert.Equal("20", detail.txtGoldCost.text);
        detail.OnUpgradeGold();
        Assert.Equal(2, model.GetHeroRank(HeroIndex.HERO_RANGER));
        Assert.Equal(180, model.GetGold());

        model.m_kPlayer.SetHeroRank(HeroIndex.HERO_RANGER, M3Model.MAX_RANK);
        Assert.False(model.IncrementHeroRank(HeroIndex.HERO_RANGER, true));
        Assert.Equal(180, model.GetGold());
    }
}

/// <summary>Combat over the turns, in a battle with the heroes' rigs (see CombatTest): buffs, and the attack queue display between turns.</summary>
public class CombatJobTestsTurns : CombatTest
{
    [Fact]
    public void ALevelBuffWithoutResourceArgumentsOutlastsTheTurnAndLeavesAKillsRewardCakeWhole()
    {
        // a buff for the whole level (duration -1) naming no cake, wood or stone; a warrior's kill pays cake
        Delta("\"powerups\":{\"P_RAGE\":{\"special\":\"buff\",\"hero\":\"All\",\"args\":\"damage:2\",\"duration\":-1}},"
            + "\"store_items\":{\"CONS_RAGE\":{\"powerup\":\"P_RAGE\",\"category\":\"powerup\"}},\"rewards\":{\"REWARD_KILL\":{\"cake\":2}}");
        Battle();
        M3Model model = M3Model.instance;
        M3ConsumableData rage = model.GetConsumableByName("CONS_RAGE");
        model.m_kPlayer.AddConsumable(rage, -1);
        Assert.True(model.StartConsumable(rage));
        Round("cake3");   // the next turn's start updates the buffs
        M3Mob target = combat.GetNPCTargets(HeroIndex.HERO_WARRIOR, model.GetMatch("sword3"))[0];
        target.Damage(null, HeroIndex.HERO_NONE, 8, M3AttackType.ATTACK_NORMAL);   // 12 left: the sword's 6, doubled
        int cake = model.m_kStats.GetStat("cake");

        Match("sword3");
        Frames(30);

        Assert.True(target.GetHealth() <= 0);
        Assert.Equal(cake + 2, model.m_kStats.GetStat("cake"));
    }

    [Fact]
    public void AnAttackQueuedBeforeTheAttackQueueShowsAgainStillStrikes()
    {
        Battle();
        GameObject tile = Obj(prefabs, "QueueTile", typeof(Match3Tile));
        tile.GetComponent<Match3Tile>().spriteScript = Obj(tile.transform, "Sprite", typeof(UISprite)).GetComponent<UISprite>();
        var display = Obj(null, "AttackQueue", typeof(CombatAttackQueueDisplay)).GetComponent<CombatAttackQueueDisplay>();
        display.tilePrefab = tile.transform;
        Frames(1);
        Round("cake3");   // the turn's end hides the queue
        var seen = Record();

        Match("sword3");   // in the new turn's first frame, before IQBar shows the queue
        display.OnShowQueue();
        Frames(30);

        Assert.Equal(new[] { "strike HERO_WARRIOR", "next" }, seen);
    }
}
