using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Choosing, starting, losing and winning a level, through the booted game.
/// The map and the game scene have no scene file here, so a test builds the smallest world their
/// code looks up: the scene class with every inspector field it reads given an object of its own
/// (LevelJobTestsScene), the hub around the map page, the battle's CombatActors, and the few objects
/// found by name.
/// </summary>
public class LevelJobTests : GameTest
{
    static M3Model Model { get { return M3Model.instance; } }
    static M3PlayerData Player { get { return M3Model.instance.m_kPlayer; } }
    static string Text(string key) { return Mgr<LocalizationMgr>.inst.StringLookup(key); }

    /// <summary>The scene LoadingMgr was last asked to load.</summary>
    static string Loading()
    {
        return (string)typeof(LoadingMgr).GetField("level", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Mgr<LoadingMgr>.inst);
    }

    /// <summary>The hub with the map page, opened on the map as MasterUIScene starts.</summary>
    MapScene Map()
    {
        var hub = new GameObject("MasterUIScene");
        hub.SetActive(false);
        MasterUIScene master = hub.AddComponent<MasterUIScene>();
        MapScene map = LevelJobTestsScene.Build<MapScene>("Map", hub.transform, master);
        for (int ii = 1; ii <= 8; ++ii)
            LevelJobTestsScene.Child("DragRegions/Trolly/Region" + ii + "/txtRegionName", map.transform).AddComponent<UILabel>();
        hub.SetActive(true);
        Frames(10);
        return map;
    }

    /// <summary>The game scene as the loading screen leaves it: SceneGame, its board and HUD, the battle's actors.</summary>
    SceneGame Game()
    {
        Application.LoadLevel("SceneGame");
        Frames(2);
        new GameObject("txtFPS").AddComponent<UILabel>();
        // A prefab is an asset that outlives level loads; the scene's BootMgr hands it to the running one.
        GameObject cone = LevelJobTestsScene.Child("SpotLightCone", null);
        UnityEngine.Object.DontDestroyOnLoad(cone);
        var sceneBoot = new GameObject("_BootMgr");
        sceneBoot.SetActive(false);
        sceneBoot.AddComponent<BootMgr>().prefabArray = new[] { cone };
        sceneBoot.SetActive(true);
        // No enemy rigs and no party: the battle drops mobs without a model, as the game does, and
        // nothing walks the party in, so these tests stop short of the first player turn.
        LevelJobTestsScene.Build<CombatActors>("CombatActors", null, a =>
        {
            a.actorEnemies = new CombatActors.ActorEnemies();
            a.actorChests = new CombatActors.ActorChests();
            a.actorConstructions = new CombatActors.ActorConstructions();
            a.actorDestructions = new CombatActors.ActorDestructions();
        });
        LevelJobTestsScene.Build<ErrorDialog>("ErrorDialog", null);
        return LevelJobTestsScene.Build<SceneGame>("SceneGame", null);
    }

    /// <summary>Boots and starts the level in the game scene until the board has been built.</summary>
    SceneGame Play(string level)
    {
        Boot();
        Model.SetNextLevelName(level);
        SceneGame game = Game();
        Frames(70);
        return game;
    }

    // ---- choose a level ----

    [Fact]
    public void ChoosingAnOpenLevelOnTheMapShowsItAndPlayLoadsTheGameScene()
    {
        Boot();
        MapScene map = Map();
        Assert.Equal("LEVEL_1", Player.m_nextLevel);
        Assert.Equal(Text("MapRegionName1"), map.transform.Find("DragRegions/Trolly/Region1/txtRegionName").GetComponent<UILabel>().text);
        Assert.Equal(Text("MapRegionLocked"), map.transform.Find("DragRegions/Trolly/Region2/txtRegionName").GetComponent<UILabel>().text);

        map.OnLevel(Model.GetLevelByName("LEVEL_1"));
        Assert.True(map.LevelPopup.gameObject.activeSelf);
        Assert.True(map.LevelPopup.m_kPlayButton.gameObject.activeSelf);
        Assert.Equal("1", map.txtStaminaRequired.text);
        Assert.Equal("star_unlit", map.Star1.spriteName);
        Assert.Equal(Model.GetLevelByName("LEVEL_1").kObjective1.GetTranslatedText(), map.txtObjective1.text);

        map.OnPlay();
        Frames(10);
        Assert.False(map.LevelPopup.gameObject.activeSelf);
        Assert.Equal("SceneGame", Loading());
    }

    [Fact]
    public void TheMapStartsNoLevelBeyondTheOpenRegionsOrTheStaminaAndLookingOpensNoRegion()
    {
        Boot();
        MapScene map = Map();
        Player.UnlockLevel(1);
        map.UpdateRegionNames();
        Assert.Equal(1, Player.m_iRegions);

        map.OnLevel(Model.GetLevelByName("LEVEL_2"));
        Assert.Equal(M3LevelStatus.NEED_REGION, Model.CanStartLevel(Model.GetLevelByName("LEVEL_2")));
        Assert.False(map.LevelPopup.m_kPlayButton.gameObject.activeSelf);
        map.OnPlay();

        Model.ConsumeStamina(Model.GetStamina());
        map.OnLevel(Model.GetLevelByName("LEVEL_1"));
        Assert.True(map.LevelPopup.m_kStaminaGroup.gameObject.activeSelf);
        map.OnPlay();
        Assert.True(map.noStaminaDialog.gameObject.activeSelf);
        Frames(10);
        Assert.Null(Loading());
    }

    // ---- start a level ----

    [Fact]
    public void StartingALevelSpendsItsStaminaSavesAndStartsCombatOnceTheWholeBoardIsBuilt()
    {
        Boot();
        Model.SetNextLevelName("LEVEL_1");
        SceneGame game = Game();
        int tilesAtReady = -1;
        game.m_kBoard.eventBoardReady += new DordaZo.EventDelegate(e =>
        {
            tilesAtReady = 0;
            foreach (Transform t in game.m_kBoard.transform) if (t.GetComponent<Match3Tile>() != null) ++tilesAtReady;
        });
        Frames(70);

        Assert.Equal(49, tilesAtReady);
        Assert.True(Model.GetCombat().IsActive());
        Assert.Equal("LEVEL_1", Model.GetLevelName());
        Assert.Equal(9, Model.GetStamina());
        Assert.Equal(Model.GetMaxHealth(HeroIndex.HERO_WARRIOR), Model.GetHealth(HeroIndex.HERO_WARRIOR));
        Reboot();
        Assert.Equal(9, Model.GetStamina());
    }

    [Fact]
    public void LevelOneTakesNoRentalBonusLeftFromTheLevelBefore()
    {
        Boot();
        Player.m_rentalDamage.Add(2, 0, 25);
        Model.SetNextLevelName("LEVEL_2");
        Assert.True(Model.StartLevel());
        Assert.Equal(25, Player.m_levelBonusDamage);
        Model.SetNextLevelName("LEVEL_1");
        Assert.True(Model.StartLevel());
        Assert.Equal(0, Player.m_levelBonusDamage);
    }

    // ---- lose, continue, give up, quit, restart ----

    /// <summary>Plays the rounds past the level's limit, as BeginPlayerTurn does each turn, and waits for the game-over menu.</summary>
    static void RunOutOfRounds()
    {
        M3Combat combat = Model.GetCombat();
        combat.m_iRoundsLimit = 1;
        combat.BeginPlayerTurn();
        combat.BeginPlayerTurn();
        Frames(25);
    }

    [Fact]
    public void OutOfRoundsTheContinueMenuShowsAndGivingUpKeepsHalfTheLevelWoodOnTheWayToTheMap()
    {
        SceneGame game = Play("LEVEL_1");
        Model.AddLevelWood(40);
        RunOutOfRounds();
        Assert.True(Model.GetCombat().IsEnd());
        Assert.True(game.m_kContinueMenu.gameObject.activeSelf);
        Assert.Equal(Text("continueOutOfMoves"), game.m_kContinueMenu.txtHeader.text);
        Assert.Equal("10", game.m_kContinueMenu.txtGoldCost.text);

        game.m_kContinueMenu.OnNo();
        Frames(20);
        Assert.Equal(20f, Model.GetWood());
        Assert.Equal("MasterUIScene", Loading());
        Assert.Equal(SceneName.MAP, MasterUIScene.kStartScene);
    }

    [Fact]
    public void ContinuingSpendsTheContinueGoldRevivesTheHeroesAndAddsRoundsButNeverWithoutTheGold()
    {
        SceneGame game = Play("LEVEL_1");
        Model.GetCombat().m_aHero[(int)HeroIndex.HERO_WARRIOR].m_health = 0;
        RunOutOfRounds();

        game.m_kContinueMenu.OnYes();
        Assert.Equal(190, Model.GetGold());
        Assert.Equal(Model.GetMaxHealth(HeroIndex.HERO_WARRIOR), Model.GetHealth(HeroIndex.HERO_WARRIOR));
        Assert.Equal(1 + M3Model.CONTINUE_BONUS_ROUNDS, Model.GetCombat().m_iRoundsLimit);
        Assert.Equal(M3CombatState.PlayerStart, Model.GetCombat().m_state);
        Assert.False(game.m_kContinueMenu.gameObject.activeSelf);

        Player.m_gold = 5;
        game.m_kContinueMenu.ShowMenu(false, "");
        Assert.Equal(Text("continueBuyGold"), game.m_kContinueMenu.butYesText.text);
        Model.Continue(false);
        Assert.Equal(5, Model.GetGold());
        Assert.Equal(1 + M3Model.CONTINUE_BONUS_ROUNDS, Model.GetCombat().m_iRoundsLimit);
    }

    [Fact]
    public void RestartingChargesTheStaminaAgainAndQuittingKeepsTheQuitShareOfTheLevelWood()
    {
        SceneGame game = Play("LEVEL_1");
        game.RestartButton();
        for (int ii = 0; ii < 100 && Application.loadedLevelName != "LoadingScreen"; ++ii) Frames(1);
        Assert.Equal("SceneGame", Loading());
        game = Game();
        Frames(70);
        Assert.Equal(8, Model.GetStamina());
        Assert.True(Model.GetCombat().IsActive());

        Model.AddLevelWood(30);
        game.QuitButton();
        Assert.True(game.m_kQuitMenu.gameObject.activeSelf);
        game.m_kQuitMenu.OnQuit();
        Frames(20);
        Assert.Equal(15f, Model.GetWood());
        Assert.Equal("MasterUIScene", Loading());
    }

    // ---- win ----

    [Fact]
    public void WinningRecordsTheLevelOpensTheNextLevelAndRegionAndEarnsItsStars()
    {
        Boot();
        Model.SetNextLevelName("LEVEL_1");
        Assert.True(Model.StartLevel());
        Model.AddLevelWood(12);
        bool completed = false;
        Model.eventLevelCompleted += new DordaZo.EventDelegate(e => completed = true);

        Model.CompletedLevel();
        Frames(2);
        Assert.True(completed);
        Assert.Equal(1, Model.GetUnlockedLevels());
        Assert.Equal(2, Player.m_iRegions);
        Assert.Equal("LEVEL_2", Player.m_nextLevel);
        Assert.Equal(new[] { true, true, false }, Model.GetPlayerStars(1));
        Assert.Equal(12f, Model.GetWood());
        Assert.Equal(M3LevelStatus.OPEN, Model.CanStartLevel(Model.GetLevelByName("LEVEL_2")));

        Reboot();
        Assert.Equal(1, Model.GetUnlockedLevels());
        Assert.Equal(2, Player.m_iRegions);
    }

    /// <summary>Wins the level in the game scene and waits for the reward reels; the party's celebration (no actors here) is announced in its place.</summary>
    SlotDialog WinToTheReels()
    {
        SceneGame game = Play("LEVEL_1");
        Model.CompletedLevel();
        Frames(2);
        Model.eventCelebration.Dispatch();
        Frames(30);
        return game.m_kEndOfLevelDialog.m_kRewardsDialog;
    }

    [Fact]
    public void AfterAWinTheFreeReelGrantsTheOfflineChestAndShowsTheResult()
    {
        SlotDialog slots = WinToTheReels();
        Assert.True(slots.kButton1.gameObject.activeSelf);
        slots.BeginSpin1();
        Frames(80);
        // 200 to start, 10 for the first-win trophy the reels check, 5 in the offline chest.
        Assert.Equal(215, Model.GetGold());
        Assert.Equal(10f, Model.GetWood());
        Assert.True(slots.kResultDialog.gameObject.activeSelf);
        Assert.Equal(1, Model.GetUnlockedLevels());
    }

    [Fact]
    public void AFailedRewardCallStillGrantsTheFreeReelItsOfflineChest()
    {
        SlotDialog slots = WinToTheReels();
        slots.OnRewardFailure("timeout");
        Assert.Equal(215, Model.GetGold());
        Assert.Equal(10f, Model.GetWood());
    }

    // ---- the weekly challenge ----

    [Fact]
    public void TheWeeklyButtonPlaysTheWeeksLevelInTheWeeklySlotWhoseWinCountsForTheWeekOnly()
    {
        Boot();
        Player.m_weeklyLevel = "LEVEL_2";   // as the server's player record names it
        MapScene map = Map();

        map.OnWeeklyLevel();
        Assert.Equal(Text("LEVEL_WEEKLY"), map.txtLevelName.text);
        Assert.Equal("100%", map.LevelPopup.kWeeklyText.text);
        Assert.Equal("LEVEL_2", Model.GetLevelByName("LEVEL_1").next);
        map.OnPlay();
        Frames(10);
        Assert.Equal("SceneGame", Loading());

        Assert.True(Model.StartLevel());
        Assert.Equal("LEVEL_WEEKLY", Model.GetLevelName());
        Model.CompletedLevel();
        Frames(2);
        Assert.Equal(1, Player.m_weeklyWins);
        Assert.Equal(new[] { true, false, false }, Model.GetPlayerStars(0));
        Assert.Equal("LEVEL_1", Player.m_nextLevel);
        Assert.Equal(0, Model.GetUnlockedLevels());
    }
}

/// <summary>
/// Builds a scene object as its scene would hold it: the component on an object, and every inspector
/// field (public or serialized) of a Component or GameObject type given an object of its own, a child
/// named after the field whose components are filled the same way. A field of a child whose game type is
/// already in the world gets that one (the scene the dialog points back to); prefab fields get an object under an inactive holder, as prefabs are not in
/// the scene (the tile prefabs carry their Match3Tile).
/// </summary>
public static class LevelJobTestsScene
{
    static readonly Dictionary<string, Type> prefabParts = new Dictionary<string, Type> { { "tilePrefab", typeof(Match3Tile) }, { "flyPrefab", typeof(Match3Tile) } };

    public static T Build<T>(string name, Transform parent, params Component[] known) where T : Component
    {
        return Build<T>(name, parent, null, known);
    }

    public static T Build<T>(string name, Transform parent, Action<T> setup, params Component[] known) where T : Component
    {
        GameObject go = Child(name, parent);
        go.SetActive(false);
        GameObject prefabs = Child("Prefabs", null);
        prefabs.SetActive(false);
        T c = go.AddComponent<T>();
        var made = new Dictionary<Type, Component> { { typeof(T), c } };
        foreach (Component k in known) made[k.GetType()] = k;
        if (setup != null) setup(c);
        Fill(c, go.transform, prefabs.transform, made, 0);
        go.SetActive(true);
        return c;
    }

    static void Fill(Component c, Transform parent, Transform prefabs, Dictionary<Type, Component> made, int depth)
    {
        for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if ((!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.GetCustomAttribute<NonSerializedAttribute>() != null) continue;
                if (f.GetValue(c) as UnityEngine.Object != null) continue;
                Type ft = f.FieldType;
                bool prefab = f.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
                if (ft == typeof(GameObject)) { f.SetValue(c, Child(f.Name, prefab ? prefabs : parent)); continue; }
                if (!typeof(Component).IsAssignableFrom(ft) || ft.IsAbstract) continue;
                bool own = ft.Assembly == typeof(SceneGame).Assembly;
                Component have;
                if (!prefab && own && depth > 0 && made.TryGetValue(ft, out have)) { f.SetValue(c, have); continue; }
                GameObject child = Child(f.Name, prefab ? prefabs : parent);
                var inPrefab = prefab ? new Dictionary<Type, Component>() : made;
                Type part;
                if (prefab && prefabParts.TryGetValue(f.Name, out part)) Fill(child.AddComponent(part), child.transform, prefabs, inPrefab, depth + 1);
                Component v = ft == typeof(Transform) ? child.transform : child.AddComponent(ft);
                if (own) inPrefab[ft] = v;
                if (depth < 3 && ft != typeof(Transform)) Fill(v, child.transform, prefabs, inPrefab, depth + 1);
                f.SetValue(c, v);
            }
    }

    /// <summary>The object at a slash-separated path below parent, made where missing.</summary>
    public static GameObject Child(string path, Transform parent)
    {
        return CombatTest.Obj(parent, path);
    }
}
