/*
 * Tests of the menu, hub and in-level navigation that run the scene classes without real scenes.
 * The base constructor keeps a SceneContent object alive across loads; it records each loaded
 * scene name in loaded and runs the builder that the scenes map holds for that name. Build creates
 * a component on an inactive object, gives each unset public widget field a child, then activates
 * it so the component wakes with its fields filled. Hub and Page assemble the hub and its pages in
 * the same way. Each test boots, builds what it needs, advances frames with Frames or Key, and
 * asserts.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Main menu, scene and page navigation, pause and options, support
/// pages, top bar and subnav. No scenes exist, so each test builds the objects the scene class looks
/// up (its inspector fields get plain widgets) and stands in for a scene's content when it loads.
/// </summary>
public abstract class NavigationJobTests : GameTest
{
    /// <summary>
    /// Build fills only fields whose declared type is exactly one of these, because Array.IndexOf
    /// compares types exactly. Fields of other types, such as kQuitConfirmation or m_kParent, stay
    /// null for the test to set.
    /// </summary>
    static readonly Type[] Widgets = { typeof(Transform), typeof(UILabel), typeof(UISprite), typeof(UIToggle), typeof(UISlider), typeof(UIInput), typeof(UITable), typeof(UIGrid), typeof(UIScrollView), typeof(UIPanel), typeof(UITexture) };

    /// <summary>Scenes loaded so far, full and additive, by name.</summary>
    protected readonly List<string> loaded = new List<string>();

    /// <summary>What a scene holds, built when it loads; the loading screen holds its LoadingScreen.</summary>
    protected readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();

    /// <summary>
    /// Runs before each test, since xUnit creates a new instance of the class for every test.
    /// </summary>
    protected NavigationJobTests()
    {
        // Registered by default so that every level load going through the loading scene finds a
        // LoadingScreen to drive it.
        scenes["LoadingScreen"] = () => Build<LoadingScreen>("LoadingScreen");
        var content = new GameObject("_SceneContent");
        // Without this, the first full load would destroy the recorder, and later loads would go
        // unrecorded.
        UnityEngine.Object.DontDestroyOnLoad(content);
        // Points the recorder at this test instance, so loads land in this test's loaded and
        // scenes.
        content.AddComponent<SceneContent>().test = this;
    }

    /// <summary>Boots as GameTest does; the loads of the boot itself are not counted.</summary>
    protected new GameBootMgr Boot(int maxFrames = 200)
    {
        // The boot loads scenes of its own; clearing afterwards makes expectations such as
        // {"LoadingScreen", "SceneGame"} cover only the loads the test causes.
        base.Boot(maxFrames);
        // Because this method hides the base one with new, a call made through a GameTest
        // reference runs the base Boot and skips this clear.
        loaded.Clear();
        return boot;
    }

    /// <summary>A scene object as the inspector holds it: every widget field gets a child of its own. Wakes once filled.</summary>
    protected static T Build<T>(string name, Component parent = null, bool active = true) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent != null) go.transform.parent = parent.transform;
        T c = go.AddComponent<T>();
        foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            // Fields that already hold a value are kept. Fields of any other type are skipped.
            if (Array.IndexOf(Widgets, f.FieldType) < 0 || (object)f.GetValue(c) != null) continue;
            var child = new GameObject(f.Name);
            child.transform.parent = go.transform;
            // A Transform cannot be added with AddComponent, so a Transform field gets the child's
            // own transform instead.
            f.SetValue(c, f.FieldType == typeof(Transform) ? child.transform : child.AddComponent(f.FieldType));
        }
        // With active false, the caller sets more fields first and activates the object itself, as
        // the trophies page and the top bar do.
        go.SetActive(active);
        return c;
    }

    /// <summary>The main menu as scene SceneMainMenu holds it; its play button calls OnPlay.</summary>
    protected static MainMenuScene Menu()
    {
        var menu = Build<MainMenuScene>("MainMenu");
        menu.kQuitConfirmation = Build<QuitConfirmation>("QuitConfirmation", menu);
        // The play button gets a UIButton whose EventDelegate finds OnPlay by name, so pressing
        // the button starts play the same way the scene's own wiring would.
        menu.m_kPlayButton.gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate(menu, "OnPlay"));
        return menu;
    }

    /// <summary>The URLs the game opened while running the action.</summary>
    protected static List<string> Opened(Action action)
    {
        var urls = new List<string>();
        foreach (string line in Log(action).Split('\n'))
            if (line.StartsWith("OpenURL: ")) urls.Add(line.Substring(9).Trim());
        return urls;
    }

    protected static void Key(KeyCode key, int frames = 1)
    {
        // Only a key release is fed. The extra frames that follow let closing animations and
        // delayed loads finish before the test asserts.
        Input.FeedKeyUp(key);
        Frames(frames);
    }

    /// <summary>
    /// The hub scene (MasterUIScene) with its subnav bar, and the pages the test builds below it;
    /// a plain RBWindow named in the inspector stands for a page that is not under test.
    /// </summary>
    protected MasterUIScene Hub(Action<MasterUIScene> pages)
    {
        var go = new GameObject("MasterUIScene");
        go.SetActive(false);
        var hub = go.AddComponent<MasterUIScene>();
        // m_kParent is not a widget type, so Build leaves it null, and it is set here to the hub.
        Build<Subnav>("Subnav", hub).m_kParent = hub;
        pages(hub);
        hub.gameObject.SetActive(true);
        return hub;
    }

    protected static RBWindow Page(SceneName name, Component hub)
    {
        var page = Build<RBWindow>(name.ToString(), hub, false);
        typeof(RBWindow).GetField("m_sPageName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, name);
        page.gameObject.SetActive(true);
        return page;
    }

    /// <summary>Stands in for the content of the scenes: records each load and builds what the test says the scene holds.</summary>
    class SceneContent : MonoBehaviour
    {
        public NavigationJobTests test;

        void OnLevelWasLoaded(int index)
        {
            // An additive load leaves loadedLevelName; LoadingMgr is what loads additively.
            string name = index == Application.loadedLevel ? Application.loadedLevelName
                : (string)typeof(LoadingMgr).GetField("level", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Mgr<LoadingMgr>.inst);
            // Every load is recorded. Only names with an entry in scenes also get content built.
            test.loaded.Add(name);
            Action build;
            if (test.scenes.TryGetValue(name, out build)) build();
        }
    }
}

/// <summary>The main menu.</summary>
public class NavigationJobTestsMainMenu : NavigationJobTests
{
    [Fact]
    public void OfflineTheMenuShowsItsButtonsAndPlayTakesANewPlayerStraightIntoTheFirstLevel()
    {
        Boot();
        // Boot's default player counts as a new player, so Play should lead straight to the first
        // level.
        MainMenuScene menu = Menu();
        Frames(1);
        // One frame after it is built, the menu still hides the play button. After ten more frames
        // the offline buttons are showing.
        Assert.False(menu.m_kPlayButton.gameObject.activeSelf);
        Frames(10);
        Assert.True(menu.m_kPlayButton.gameObject.activeSelf);
        Assert.True(menu.m_kCommunityButton.gameObject.activeSelf);
        Assert.True(menu.m_kOfflineGroup.gameObject.activeSelf);
        Assert.Equal("", menu.m_txtConnecting.text);

        Key(KeyCode.Return, 40);
        // Assert.False uses the Unity object's bool conversion, which turns false once the menu
        // has been destroyed by the full load.
        Assert.False(menu);
        Assert.Equal(new[] { "LoadingScreen", "SceneGame" }, loaded);
    }

    [Fact]
    public void CancelAsksBeforeQuittingOnlyQuitEndsTheAppAndCommunityOpensTheLocalizedLink()
    {
        Boot();
        MainMenuScene menu = Menu();
        Frames(11);
        Key(KeyCode.Escape);
        Assert.True(menu.kQuitConfirmation.IsVisible());
        // The second Escape closes the confirmation. It gets 6 frames so the close has time to
        // finish, and it leaves quitRequested unset.
        Key(KeyCode.Escape, 6);
        Assert.False(menu.kQuitConfirmation.IsVisible());
        Assert.False(Host.quitRequested);

        menu.kQuitConfirmation.ShowQuit();
        // Quitting happens only through OnQuit, after ShowQuit has opened the dialog.
        menu.kQuitConfirmation.OnQuit();
        Assert.True(Host.quitRequested);
        Assert.Equal(new[] { "https://example.invalid/community" }, Opened(menu.OnCommunity));
    }

    [Fact]
    public void ThePanelPagerStopsAtTheLastPanelAndADragSnapsToTheNextOne()
    {
        var pager = Build<MainMenuScreens>("MainMenuScreens");
        Frames(1);
        // There are six scroll requests, but the pager stops at panel index 4: x = -4 × 550 =
        // -2200, and the right button is hidden.
        for (int ii = 0; ii < 6; ++ii) pager.OnScrollRight();
        Frames(5);
        Assert.Equal(-4 * 550f, pager.transform.localPosition.x);
        Assert.False(pager.rightScrollButton.gameObject.activeSelf);
        Assert.True(pager.leftScrollButton.gameObject.activeSelf);

        pager.OnScrollLeft();
        Frames(5);
        // After one scroll left, the pager is on panel 3 at -1650. Moving it 60 units to -1590 and
        // ending the drag snaps it to -1100, which is panel 2.
        pager.transform.localPosition = new Vector3(-3 * 550f + 60f, 0f, 0f);
        pager.draggablePanel.onDragFinished();
        Frames(5);
        Assert.Equal(-2 * 550f, pager.transform.localPosition.x);
    }
}

/// <summary>Level loads through the loading screen, and the hub's pages.</summary>
public class NavigationJobTestsNavigation : NavigationJobTests
{
    [Fact]
    public void APlayerPastLevelOnePlaysIntoTheHubWhichOpensOnTheMapAndLiftsTheLoadingScreen()
    {
        Boot();
        // With one level done, the player counts as past level one, so Play loads MasterUIScene.
        // The scenes entry below builds the hub with a map page when that scene loads.
        M3Model.instance.m_kPlayer.m_iLevels = 1;
        MasterUIScene hub = null;
        scenes["MasterUIScene"] = () => hub = Hub(h => Page(SceneName.MAP, h));
        MainMenuScene menu = Menu();
        Frames(11);
        menu.OnPlay();
        Frames(15);
        Assert.Equal(new[] { "LoadingScreen", "MasterUIScene" }, loaded);
        // After 15 frames the loading screen is still up. After 15 more it is gone and the fade is
        // back at 0.
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<LoadingScreen>());
        Frames(15);
        Assert.Null(UnityEngine.Object.FindObjectOfType<LoadingScreen>());
        Assert.Equal(0f, Mgr<FadeMgr>.inst.fade);
        Assert.Equal(SceneName.MAP, hub.kCurrSceneName);
        Assert.True(hub.GetCurrentPage().IsOpen());
        Assert.False(hub.kNavPanel.m_bButtonsHidden);
    }

    [Fact]
    public void TheHubOpensOnTheAskedPageOnceAndCancelGoesBackThroughThePageStack()
    {
        Boot();
        MasterUIScene.kStartScene = SceneName.ACHIEVEMENTS;
        MasterUIScene.bShowSubnav = false;
        TrophiesScene trophies = null;
        MasterUIScene hub = Hub(h =>
        {
            Page(SceneName.MAP, h);
            Build<OptionsScene>("Options", h);
            // Trophies is built inactive so that trophyPrefab is set before the page wakes and
            // fills trophyGrid.
            trophies = Build<TrophiesScene>("Trophies", h, false);
            trophies.trophyPrefab = Build<TrophyDisplay>("TrophyPrefab", null, false).transform;
            trophies.gameObject.SetActive(true);
        });
        Frames(2);
        Assert.Equal(SceneName.ACHIEVEMENTS, hub.kCurrSceneName);
        Assert.True(trophies.trophyGrid.transform.childCount > 0);
        Assert.True(hub.kNavPanel.m_bButtonsHidden);
        Assert.Equal(SceneName.MAP, MasterUIScene.kStartScene);
        Assert.True(MasterUIScene.bShowSubnav);

        // The page stack is left with achievements pushed and options showing. The three Escapes
        // then step back through achievements, options and map, as asserted.
        trophies.PushPage();
        hub.GoToScene(SceneName.OPTIONS);
        Assert.False(trophies.gameObject.activeSelf);
        Key(KeyCode.Escape);
        Assert.Equal(SceneName.ACHIEVEMENTS, hub.kCurrSceneName);
        Key(KeyCode.Escape);
        Assert.Equal(SceneName.OPTIONS, hub.kCurrSceneName);
        Key(KeyCode.Escape);
        Assert.Equal(SceneName.MAP, hub.kCurrSceneName);
    }
}

/// <summary>The hub's options page and the pause menu of a level.</summary>
public class NavigationJobTestsPauseAndOptions : NavigationJobTests
{
    [Fact]
    public void TheOptionsPageWritesEachSettingWhereTheNextStartReadsIt()
    {
        Boot();
        OptionsScene options = null;
        MasterUIScene hub = Hub(h =>
        {
            Page(SceneName.MAP, h);
            options = Build<OptionsScene>("Options", h);
            // Each slider and toggle is wired by reflection: field k<name>Slider or k<name>Toggle
            // gets handler On<name>Change. For example, kSoundSlider calls OnSoundChange.
            foreach (string control in new[] { "Sound", "Music" })
                ((UISlider)typeof(OptionsScene).GetField("k" + control + "Slider").GetValue(options)).onChange.Add(new EventDelegate(options, "On" + control + "Change"));
            foreach (string control in new[] { "Blood", "BlueBar", "Hints", "FirstTime" })
                ((UIToggle)typeof(OptionsScene).GetField("k" + control + "Toggle").GetValue(options)).onChange.Add(new EventDelegate(options, "On" + control + "Change"));
        });
        // Twelve frames pass first, so the options click is not too soon for the subnav.
        Frames(12);
        hub.kNavPanel.OnNavOptions();
        Frames(2);
        Assert.Equal(SceneName.OPTIONS, hub.kCurrSceneName);
        Assert.True(options.kBloodToggle.value && options.kHintsToggle.value);

        options.kSoundSlider.value = 0.25f;
        options.kMusicSlider.value = 0.5f;
        options.kBloodToggle.value = false;
        options.kHintsToggle.value = false;
        // The hints setting takes effect in the model at once, before the page closes.
        Assert.False(M3Model.instance.ShowHints());
        hub.GoToScene(SceneName.MAP);

        // Blood is set back to true before the reboot, so the false seen afterwards can only come
        // from the saved setting.
        MortalActor.bloodEnabled = true;
        Host.Reset();
        Boot();
        Assert.False(MortalActor.bloodEnabled);
        Assert.False(M3Model.instance.ShowHints());
        Assert.True(M3Model.instance.ShowBlueBar() && M3Model.instance.ShowFirstTimeEvents());
        Assert.Equal(0.25f, Mgr<SoundMgr>.inst.GetVolume(SoundMgr.Category.sound));
        Assert.Equal(0.5f, Mgr<SoundMgr>.inst.GetVolume(SoundMgr.Category.music));
        // Blood is restored because it is static and would otherwise carry into other tests.
        MortalActor.bloodEnabled = true;
    }

    [Fact]
    public void PauseStopsCombatAndTimeUntilResumeAndOptionsReturnToThePauseMenu()
    {
        Boot();
        Assert.True(M3Model.instance.StartLevel());
        M3Combat combat = M3Model.instance.GetCombat();
        combat.StartCombat();
        // The pause starts in SceneGame; its Start builds the whole level HUD, so the scene object
        // stays asleep and holds only what the pause path looks up.
        var go = new GameObject("SceneGame");
        go.SetActive(false);
        var game = go.AddComponent<SceneGame>();
        game.m_kBoard = go.AddComponent<Match3Board>();
        game.m_kPauseMenu = Build<PauseMenu>("PauseMenu");
        game.m_kOptionsMenu = Build<OptionsMenu>("OptionsMenu");
        game.m_kPauseButton = new GameObject("ButtonPause").transform;
        game.bCanPause = true;
        game.GameInProgress();
        // As SceneGame.OnBoardReady does: escape pauses.
        Mgr<InputMgr>.inst.PushDialog(InputDialog.GAME, CallableWrapper.From(game.PauseButton));
        Frames(1);
        // The game speed is captured before pausing, because resuming should restore this value
        // rather than 1.
        float running = Time.timeScale;

        Key(KeyCode.Escape);
        Assert.True(game.m_kPauseMenu.gameObject.activeSelf);
        Assert.Equal(M3Model.instance.GetCurrentLevel().GetName(), game.m_kPauseMenu.txtLevel.text);
        Assert.Equal(0f, Time.timeScale);
        Assert.False(combat.m_active);
        Assert.False(game.m_kPauseButton.gameObject.activeSelf);

        // Escape from the options menu returns to the pause menu, and time stays stopped. Only the
        // next Escape resumes.
        game.OnOptions();
        Assert.False(game.m_kPauseMenu.gameObject.activeSelf);
        Assert.True(game.m_kOptionsMenu.gameObject.activeSelf);
        Key(KeyCode.Escape);
        Assert.False(game.m_kOptionsMenu.gameObject.activeSelf);
        Assert.True(game.m_kPauseMenu.gameObject.activeSelf);
        Assert.Equal(0f, Time.timeScale);

        Key(KeyCode.Escape);
        Assert.False(game.m_kPauseMenu.gameObject.activeSelf);
        Assert.Equal(running, Time.timeScale);
        Assert.True(combat.m_active);
        Assert.True(game.m_kPauseButton.gameObject.activeSelf);
    }
}

/// <summary>The credits, EULA, support and debug pages of the hub, the error dialog, the developer login scene.</summary>
public class NavigationJobTestsSupportPages : NavigationJobTests
{
    /// <summary>
    /// Set by HubWith so each test can press the options page's buttons.
    /// </summary>
    OptionsScene options;

    MasterUIScene HubWith<T>(out T page) where T : RBWindow
    {
        // A lambda cannot assign an out parameter, so the page is kept in a local and copied into
        // page once Hub returns.
        T built = null;
        MasterUIScene hub = Hub(h =>
        {
            Page(SceneName.MAP, h);
            options = Build<OptionsScene>("Options", h);
            built = Build<T>(typeof(T).Name, h);
        });
        // Two frames let the hub open its start page before the test continues.
        Frames(2);
        page = built;
        return hub;
    }

    [Fact]
    public void CreditsListTheShippedCreditsRowByRowUnderTheirCategoriesAndCancelReturnsToOptions()
    {
        Boot();
        HubWith(out CreditsScene credits);
        // The templates the credits page copies for each row are built inactive and with no
        // parent.
        credits.kHeader1 = Build<UILabel>("Header1", null, false).transform;
        credits.kHeader2 = Build<UILabel>("Header2", null, false).transform;
        credits.kText = Build<UILabel>("Text", null, false).transform;
        options.OnCredits();
        Frames(14);

        CreditsScene page = (CreditsScene)MasterUIScene.inst.GetCurrentPage();
        Assert.Equal("Credits", page.m_tTitle.text);
        var rows = new List<string>();
        foreach (Transform row in page.kScrollList.transform) rows.Add(row.GetComponent<UILabel>().text + "@" + row.localPosition.y + "x" + row.localScale.x);
        // Each row is written as text@y x scale. Rows are 40 units apart from y = 0, so the ninth
        // row sits at -8 × 40 = -320. Category headers have scale 1 and entries have scale 0.8.
        Assert.Equal(new[] { "Parts of this project@0x1", "Framework@-40x1", "The framework of managers and events@-80x0.8", "Game@-120x1", "The match-3 battle game@-160x0.8",
            "Stand-ins@-200x1", "The engine stand-in@-240x0.8", "The console player@-280x0.8", "The game server stand-in@-320x0.8" }, rows);
        Key(KeyCode.Escape);
        Assert.Equal(SceneName.OPTIONS, MasterUIScene.inst.kCurrSceneName);
    }

    [Fact]
    public void EulaOpensTheTermsOnEveryVisitAndSupportShowsTheTicketOrTheOfflineText()
    {
        Boot();
        MasterUIScene hub = HubWith(out SupportScene support);
        hub.GoToScene(SceneName.OPTIONS);
        Build<EULAScene>("EULAScene", hub);
        // Each visit to the EULA page opens exactly one URL, including the second visit after
        // going back to options.
        Assert.Single(Opened(options.OnEULA));
        hub.GoToScene(SceneName.OPTIONS);
        Assert.Single(Opened(options.OnEULA));

        options.OnSupport();
        Frames(1);
        Assert.Equal("Support needs a connection.", support.kTicketNum.text);
        Assert.Equal(Version.FULL, support.m_versionTxt.text);
        Assert.Equal(new[] { "https://example.invalid/support" }, Opened(support.GoToSite));
        M3Model.instance.SetSupport("T-42");
        hub.GoToScene(SceneName.OPTIONS);
        options.OnSupport();
        Assert.Equal("T-42", support.kTicketNum.text);
    }

    [Fact]
    public void DebugTogglesAreKeptWhenTheHubGoesAndTheTimeSliderSetsTheGameSpeed()
    {
        Boot();
        MasterUIScene hub = HubWith(out DebugScene debug);
        debug.kTimeScaleSlider.onChange.Add(new EventDelegate(debug, "OnTimeScaleChange"));
        options.OnDebug();
        // The slider shows the speed minus 1, so setting it to 0.5 gives a timeScale of 1.5. The
        // comparison uses 4 decimal places because of float rounding.
        Assert.Equal(Mgr<PerformanceMgr>.inst.timeScale - 1f, debug.kTimeScaleSlider.value, 4);
        debug.kTimeScaleSlider.value = 0.5f;
        Assert.Equal(1.5f, Mgr<PerformanceMgr>.inst.timeScale);
        debug.fpsCheckbox.value = true;
        Key(KeyCode.Escape);
        Assert.Equal(SceneName.OPTIONS, hub.kCurrSceneName);

        // The hub is destroyed and rebuilt. The FPS checkbox stays on afterwards, so its state is
        // kept outside the page; the server checkbox comes back off.
        UnityEngine.Object.Destroy(hub.gameObject);
        Frames(1);
        HubWith(out DebugScene again);
        Assert.True(again.fpsCheckbox.value);
        Assert.False(again.serverCheckbox.value);
    }

    [Fact]
    public void AnErrorWithoutCallbackGoesBackToTheMainMenuAndHideIfClosesOnlyItsOwnCategory()
    {
        Boot();
        var dialog = Build<ErrorDialog>("ErrorDialog");
        Frames(1);
        Assert.False(dialog.IsOpen());
        // With a null callback, dismissing the dialog loads SceneMainMenu, and the dialog is
        // destroyed along with the old scene.
        dialog.ShowErrorDialog(ErrorDialogCategory.STORE, "", "Lost", null);
        Assert.Equal("Error", dialog.txtTitle.text);
        Assert.Equal("Lost", dialog.txtMain.text);
        Key(KeyCode.Escape, 2);
        Assert.Equal(new[] { "SceneMainMenu" }, loaded);
        Assert.False(dialog);

        dialog = Build<ErrorDialog>("ErrorDialog");
        Frames(1);
        dialog.ShowErrorDialog(ErrorDialogCategory.LOGIN, "Title", "Lost");
        // HideIf closes the dialog only when the category matches. Closing it this way loads no
        // scene, so loaded still holds only the first load.
        dialog.HideIf(ErrorDialogCategory.SERVER);
        Assert.True(dialog.IsOpen());
        dialog.HideIf(ErrorDialogCategory.LOGIN);
        Frames(2);
        Assert.False(dialog.IsOpen());
        Assert.Single(loaded);
    }

    [Fact]
    public void DeveloperLoginKeepsTheNameAsThePlayerIdRefusesCommasAndGoesToTheMainMenu()
    {
        Boot();
        // The login scene holds only its LoginScene.
        var login = Build<LoginScene>("LoginScene");
        Frames(1);
        // The name field starts out filled with the current player id.
        Assert.Equal(M3Model.instance.m_kPlayer.m_playerId, login.txtName.value);

        // A name with a comma is refused: the field is replaced with a message and nothing is
        // saved. A valid name is stored in the Player archive slot under "player", and then the
        // main menu loads.
        login.txtName.value = "dev,1";
        login.OnLogin();
        Assert.Equal("no commas", login.txtName.value);
        login.txtName.value = "dev1";
        login.OnLogin();
        Frames(2);
        Assert.Equal("dev1", Mgr<ArchiveMgr>.inst.platform.GetString((int)ArchiveMgr.Slots.Player, "player", ""));
        Assert.Equal(new[] { "SceneMainMenu" }, loaded);
    }
}

/// <summary>The hub's top bar (UIPlayerStuff) and subnav bar.</summary>
public class NavigationJobTestsTopBar : NavigationJobTests
{
    [Fact]
    public void TheTopBarShowsTheModelCountersFollowsTheirEventsAndShowsOffline()
    {
        Boot();
        UIPlayerStuff bar = null;
        MasterUIScene hub = Hub(h =>
        {
            Page(SceneName.MAP, h);
            Page(SceneName.SOCIAL, h);
            // The top bar is built inactive so that kScene is set before the bar wakes and reads
            // the hub.
            bar = Build<UIPlayerStuff>("UIPlayerStuff", h, false);
            bar.kScene = h;
            bar.gameObject.SetActive(true);
            Build<LogoutConfirmation>("LogoutConfirmation", h).kPlayerStuff = bar;
        });
        Frames(2);
        M3Model model = M3Model.instance;
        Assert.Equal(model.GetGold().ToString(), bar.txtGold.text);
        // The diamonds label shows the wood count. The stamina label is checked only for its
        // leading number, because the label can hold more after it.
        Assert.Equal(model.GetWood().ToString(), bar.txtDiamonds.text);
        Assert.Equal(model.GetTotalStars().ToString(), bar.txtStars.text);
        Assert.StartsWith(model.GetStamina().ToString(), bar.txtStamina.text);
        Assert.True(bar.kOffline.gameObject.activeSelf);
        Assert.False(bar.kLoggedOut.gameObject.activeSelf);
        // The gold label updates from the model's event, with no frame in between.
        model.AddGold(25);
        Assert.Equal(model.GetGold().ToString(), bar.txtGold.text);

        bar.LoseAStamina();
        Assert.True(bar.txtStaminaPoint.gameObject.activeSelf);
        // The lost-stamina marker shows at once and is hidden again within 25 frames.
        Frames(25);
        Assert.False(bar.txtStaminaPoint.gameObject.activeSelf);

        bar.ShowLogoutConfirm();
        Assert.True(hub.kLogoutConfirmation.IsVisible());
        Key(KeyCode.Escape, 3);
        Assert.False(hub.kLogoutConfirmation.IsVisible());

        // With the subnav turned off, buying diamonds goes to the social page and shows the subnav
        // buttons again.
        hub.TurnOffSubnav();
        bar.OnBuyDiamonds();
        Assert.Equal(SceneName.SOCIAL, hub.kCurrSceneName);
        Assert.False(hub.kNavPanel.m_bButtonsHidden);
    }

    [Fact]
    public void SubnavGoesToItsPageDroppingThePageStackButIgnoresClicksWithinASecond()
    {
        Boot();
        // A stamina sale item makes the subnav show its sale icon.
        M3Model.instance.AddSaleItem(M3StoreItem.CAT_STAMINA);
        RBWindow map = null;
        MasterUIScene hub = Hub(h =>
        {
            map = Page(SceneName.MAP, h);
            Build<OptionsScene>("Options", h);
        });
        Frames(2);
        Assert.True(hub.kNavPanel.m_kSaleIcon.gameObject.activeSelf);
        // This click comes only two frames after the hub opened, so it is ignored and the map
        // stays. After ten more frames, a click goes through.
        hub.kNavPanel.OnNavOptions();
        Frames(2);
        Assert.Equal(SceneName.MAP, hub.kCurrSceneName);

        Frames(10);
        map.PushPage();
        hub.kNavPanel.OnNavOptions();
        Frames(2);
        Assert.Equal(SceneName.OPTIONS, hub.kCurrSceneName);
        // Going through the subnav clears the page stack that map.PushPage filled, down to 0
        // pages.
        Assert.Equal(0, RBWindow.GetPageCount());
        // Home is ignored here because it comes just two frames after the options click.
        hub.kNavPanel.OnNavHome();
        Frames(2);
        Assert.Equal(SceneName.OPTIONS, hub.kCurrSceneName);
    }
}
