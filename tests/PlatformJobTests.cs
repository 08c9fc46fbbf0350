/*
 * Drives the game's platform jobs through real boots and checks what each one reports. The jobs
 * covered are localized text, plural rules and fonts per device language; queued sound effects and
 * saved volumes; gating of the rate prompt; first-time hints and tutorial bits; performance tier,
 * shader choice and the time-scale stack; analytics identity; and the Vita back ends. State that
 * must outlive a run is written to PlayerPrefs. Host.Reset and Boot, or Reboot, then rebuild the
 * managers before the checks on what came back.
 */
using System;
using System.Collections;
using Edelweiss.DecalSystem;
using UnityEngine;
using Xunit;

/// <summary>
/// What the platform jobs (localization, sound, rate prompt, first-time hints, performance, analytics,
/// console back ends) share beyond GameTest (which lays config deltas and reads the game's log): frames
/// until a condition, and the rating manager's clock.
/// </summary>
public abstract class PlatformJobTestsBase : GameTest
{
    /// <summary>Runs frames until the condition holds (at most the given number); whether it holds.</summary>
    protected static bool Until(Func<bool> condition, int frames = 600)
    {
        // The condition is checked before each 1/30 s step, so a condition that already holds
        // costs no frame, and the default 600 frames cover 20 simulated seconds. The return calls
        // the condition again, so one that becomes true on the last step is still reported as
        // true.
        for (int ii = 0; ii < frames && !condition(); ++ii) Host.Step(1f / 30f);
        return condition();
    }

    /// <summary>Seconds since 1970, as the rating manager stamps them.</summary>
    protected static int Now() { return TimeUtils.UTCDateTimeToUnixTimestamp(DateTime.UtcNow); }
}

/// <summary>
/// Checks that lookups, substitutions, plurals and fonts follow the active language, and that keys
/// from the config delta join only the table of the language they are listed under.
/// </summary>
public class PlatformJobTestsLocalization : PlatformJobTestsBase
{
    /// <summary>The language the device reports (the engine stand-in's system language is always English).</summary>
    class DeviceLanguageMgr : GameLocalizationMgr
    {
        /// <summary>
        /// Returned as is as the preferred language, so each instance initializes into the language
        /// the test names.
        /// </summary>
        public string device;
        protected override string GetPreferredLanguage() { return device; }
    }

    [Fact]
    public void TextsComeFromTheTableOfTheActiveLanguageAndTheConfigAddsTextsForThatLanguageOnly()
    {
        // Entries are laid over the config for both English and French; boot settles on English
        // here, so only the English key should be reachable.
        Delta("\"localization\":{\"English\":{\"TEST_GREETING\":\"Hello @name@\"},\"French\":{\"TEST_FRENCH\":\"Bonjour\"}}");
        Boot();
        LocalizationMgr loc = Mgr<LocalizationMgr>.inst;

        Assert.Equal(LocalizationMgr.Language.en_us, loc.language);
        Assert.Equal("English", Localization.language);
        Assert.Equal("A hero has fallen. Match heal tiles to revive.", loc.StringLookup("TIP_DEATH"));
        // The @name@ marker is filled from the hashtable entry "name", giving "Hello Ann".
        Assert.Equal("Hello Ann", loc.StringLookup("TEST_GREETING", new Hashtable { { "name", "Ann" } }));
        // TEST_FRENCH was listed only under French, so the active English table does not have it.
        Assert.False(loc.HasKey("TEST_FRENCH"));
        // English rule: a count of 1 takes the singular and 0 takes the plural, each with the
        // count in front.
        Assert.Equal("1 friend", loc.Pluralize(1, "pluralizeFriends"));
        Assert.Equal("0 friends", loc.Pluralize(0, "pluralizeFriends"));
        Assert.Equal("LuckiestGuy", loc.GetFontName(LocalizationMgr.FontType.FONT_PRIMARY).name);
        Assert.Equal("FontRoboto-Medium", loc.GetFontName(LocalizationMgr.FontType.FONT_THIRD).name);
    }

    [Fact]
    public void TheDeviceLanguageChoosesThePluralRuleAndFontsAndAnUnlistedLanguageFallsBackToEnglish()
    {
        // OnInit is called directly, without a boot; the next assertion shows that initializing
        // this instance also makes Mgr<LocalizationMgr>.inst report Russian.
        var russian = new DeviceLanguageMgr { device = "Russian" };
        russian.OnInit();
        Assert.Equal(LocalizationMgr.Language.ru, Mgr<LocalizationMgr>.inst.language);
        Assert.Equal("FontRussoOne", russian.GetFontName(LocalizationMgr.FontType.FONT_PRIMARY).name);
        // The forms are given as one bar-separated string, one|few|many; AddKey reports that the
        // key was added.
        Assert.True(russian.AddKey("Russian", "TEST_APPLES", "one|few|many"));
        // Traced: 1 and 21 end in 1 but not 11, so they take one; 2 and 22 end in 2 to 4, so they
        // take few; 5 and 25 take many; 11 and 111 end in 11, so they take many even though 111
        // ends in 1.
        Assert.Equal(new[] { "one", "few", "many", "many", "one", "few", "many", "many" },
            Array.ConvertAll(new uint[] { 1, 2, 5, 11, 21, 22, 25, 111 }, n => russian.Pluralize(n, "TEST_APPLES")));

        var french = new DeviceLanguageMgr { device = "French" };
        french.OnInit();
        // After the French manager initializes, the key that was added at runtime to the Russian
        // one is gone.
        Assert.False(russian.HasKey("TEST_APPLES"));
        // Under the French rule 0 takes the singular: "0 friend" against English "0 friends".
        Assert.Equal("0 friend", french.Pluralize(0, "pluralizeFriends"));

        var japanese = new DeviceLanguageMgr { device = "Japanese" };
        japanese.OnInit();
        // Japanese is not a listed language, so both the enum and the global language name fall
        // back to English.
        Assert.Equal(LocalizationMgr.Language.en_us, japanese.language);
        Assert.Equal("English", Localization.language);
    }
}

public class PlatformJobTestsSound : PlatformJobTestsBase
{
    /// <summary>A bank of the "SoundBanks" scene, with one sound prefab (a SoundFx with a clip of the given length).</summary>
    static void Bank(string name, string sound, float length)
    {
        // The only things the sound manager gets from this prefab are its SoundFx and the clip
        // length; the bank exposes the prefab through soundDefArray under the bank's object name.
        var prefab = new GameObject(sound);
        prefab.AddComponent<SoundFx>().clip = new AudioClip { length = length };
        new GameObject(name).AddComponent<SoundBank>().soundDefArray = new[] { prefab };
    }

    [Fact]
    public void AnEffectPlaysFromTheQueueOnTheNextFrameAndTheSavedVolumesScaleWhatIsHeard()
    {
        // The music volume is saved before boot so the manager reads 0.5 when it starts.
        PlayerPrefs.SetFloat("0.music", 0.5f);
        // The boot loads the banks scene before it activates the banks: its objects are built here, once
        // the managers exist, as that load would bring them.
        boot = new GameObject("_BootMgr").AddComponent<GameBootMgr>();
        // The banks are created after the boot component exists but before it reports ready, in
        // line with the order described above.
        Bank("SoundBank_Ui", "Click", 2f);
        Bank("SoundBank_Music", "Theme", 30f);
        Assert.True(Until(() => boot.ready));
        SoundMgr sound = Mgr<SoundMgr>.inst;

        // An effect waits, silent, in the manager's queue until the manager's next update.
        SoundSource fx = sound.PlayFx("Click");
        // A queued effect stays at volume 0 until the manager's next update plays it.
        Assert.Equal(0f, fx.audio.volume);
        Frames(1);
        Assert.True(fx.audio.isPlaying);
        // 0.75 × 0.75 = 0.5625, compared to three decimals; music below follows the same pattern,
        // where the saved 0.5 is heard as 0.25.
        Assert.Equal(0.75f * 0.75f, fx.audio.volume, 3);

        // Music plays at once rather than through the effect queue.
        SoundSource music = sound.PlayMusic("Theme", true);
        Assert.True(music.audio.isPlaying);
        Assert.Equal(0.5f * 0.5f, music.audio.volume, 3);
        // A category volume change reaches sounds that are already playing and is written back to
        // the same PlayerPrefs key read at boot.
        sound.SetVolume(SoundMgr.Category.music, 0f);
        Assert.Equal(0f, music.audio.volume);
        Assert.Equal(0f, PlayerPrefs.GetFloat("0.music", 1f));

        // Pausing stops effects only; music keeps playing, and unpausing resumes the effect.
        sound.pause = true; // as the battle's pause does
        Assert.False(fx.audio.isPlaying);
        Assert.True(music.audio.isPlaying);
        sound.pause = false;
        Assert.True(fx.audio.isPlaying);

        // The effect's end returns it to the pool (its own finish handler leaves) and a later handler still runs.
        bool later = false;
        fx.eventSoundFinished[600] += new DordaZo.EventDelegate(e => later = true);
        // Log captures the game's output over these frames, so an exception logged while the
        // finish event dispatches fails the check below.
        string log = Log(() => Frames(25));
        Assert.True(later);
        Assert.DoesNotContain("Exception", log);
    }
}

public class PlatformJobTestsRating : PlatformJobTestsBase
{
    /// <summary>The rate popup, as the upgrade and voucher pages hold it.</summary>
    static DialogRateApp Dialog()
    {
        // One frame lets the dialog start up; after that it is DialogRateApp.instance and it
        // starts hidden.
        var dialog = new GameObject("DialogRateApp").AddComponent<DialogRateApp>();
        Frames(1);
        return dialog;
    }

    [Fact]
    public void RateOpensTheStorePageAndThePromptIsNeverOfferedAgain()
    {
        Boot();
        DialogRateApp dialog = Dialog();
        Assert.Same(dialog, DialogRateApp.instance);
        Assert.False(dialog.IsVisible());

        dialog.ShowDialogRateApp("ratevoucher", false);
        Assert.True(dialog.IsVisible());
        // OnRate logs the store URL it opens, closes the dialog and stores the done flag as 1.
        string log = Log(() => { dialog.OnRate(); Frames(5); });
        Assert.Contains("OpenURL: market://details?id=YOUR_ANDROID_PACKAGE_ID", log);
        Assert.False(dialog.IsVisible());
        Assert.Equal(1, PlayerPrefs.GetInt("0.rating.done"));

        // Quit saves. The epoch is then forced to 0 so that the two-day wait cannot be what hides
        // the prompt after the restart; only the done flag can.
        Application.Quit();
        PlayerPrefs.SetInt("0.rating.epoch", 0);
        PlayerPrefs.Save();
        Host.Reset();
        Boot();
        dialog = Dialog();
        dialog.ShowDialogRateApp("ratevoucher", false);
        Assert.False(dialog.IsVisible());
    }

    [Fact]
    public void ThePromptWaitsForTheFourthAndEveryOtherSessionAndTwoDaysAfterItWasShown()
    {
        PlayerPrefs.SetInt("0.rating.session", 5);
        Boot();
        DialogRateApp dialog = Dialog();
        // At this session the session-triggered request is refused, while the voucher request just
        // below is shown.
        dialog.ShowDialogRateApp("ratesession", true);
        Assert.False(dialog.IsVisible());
        dialog.ShowDialogRateApp("ratevoucher", false);
        Assert.True(dialog.IsVisible());
        // OnLater closes the dialog and starts the wait, so an immediate voucher request is
        // refused as well.
        dialog.OnLater();
        Frames(5);
        dialog.ShowDialogRateApp("ratevoucher", false);
        Assert.False(dialog.IsVisible());

        Assert.Equal(6, PlayerPrefs.GetInt("0.rating.session"));
        // The stamp is moved 2 × 24 × 3600 + 10 = 172810 seconds before Now(), ten seconds past
        // the two-day wait, so the next session may show the prompt.
        PlayerPrefs.SetInt("0.rating.epoch", Now() - 2 * 24 * 3600 - 10);
        PlayerPrefs.Save();
        Host.Reset();
        Boot();
        dialog = Dialog();
        dialog.ShowDialogRateApp("ratesession", true);
        Assert.True(dialog.IsVisible());
    }
}

public class PlatformJobTestsFirstTime : PlatformJobTestsBase
{
    /// <summary>The hint popup of the hub and battle scenes, with the widgets it fills.</summary>
    static FirstTimePopup Popup()
    {
        var go = new GameObject("FirstTimePopup");
        var popup = go.AddComponent<FirstTimePopup>();
        // The popup's widget fields are wired by hand; the UISprite is put on the image object
        // before the Match3Sprite is added there.
        popup.animations = go.AddComponent<UIAnimations>();
        popup.txtHelp = new GameObject("txtHelp").AddComponent<UILabel>();
        popup.backing = new GameObject("backing").transform;
        var image = new GameObject("image");
        image.AddComponent<UISprite>();
        popup.m_kImage = image.AddComponent<Match3Sprite>();
        Frames(1);
        return popup;
    }

    [Fact]
    public void AHintShowsItsTextOnceClosesOnItsTimerAndIsKeptInTheSaveAtTheNextLevelLoad()
    {
        Boot();
        FirstTimePopup popup = Popup();
        GameFirstTimeHandler hints = M3Model.instance.GetFirstTimeHandler();
        Assert.False(popup.IsVisible());

        // A true result means the hint was newly raised; one frame later the popup shows the text
        // of TIP_DEATH, the same text the localization test looks up.
        Assert.True(hints.CheckFirstTime("FIRST_DEATH"));
        Frames(1);
        Assert.True(popup.IsVisible());
        Assert.Equal("A hero has fallen. Match heal tiles to revive.", popup.txtHelp.text);
        // While a hint is showing, a second one is refused and not recorded, as the check after
        // the reboot confirms.
        Assert.False(hints.CheckFirstTime("TUTORIAL_UPGRADE_SCREEN"));
        // Fifty frames outlast the hint's timer: the popup closes, the hint counts as completed
        // and a repeat check returns false.
        Frames(50);
        Assert.False(popup.IsVisible());
        Assert.True(hints.IsCompleted("FIRST_DEATH"));
        Assert.False(hints.CheckFirstTime("FIRST_DEATH"));

        // Back to the map: the level load saves the hint, which marked the save dirty only.
        Mgr<LoadingMgr>.inst.LoadLevel("MasterUIScene");
        Frames(5);
        // Host.Reset runs without Application.Quit, so only the save made during the level load
        // can carry the hint over.
        Host.Reset();
        Boot();
        Assert.True(M3Model.instance.GetFirstTimeHandler().IsCompleted("FIRST_DEATH"));
        Assert.False(M3Model.instance.GetFirstTimeHandler().IsCompleted("TUTORIAL_UPGRADE_SCREEN"));
    }

    [Fact]
    public void WithHintsSwitchedOffAHintIsSkippedWithoutBeingMarkedSeen()
    {
        // A 0 stored under this key before boot switches hints off.
        PlayerPrefs.SetInt("0.firstTimeEvents", 0);
        Boot();
        FirstTimePopup popup = Popup();
        GameFirstTimeHandler hints = M3Model.instance.GetFirstTimeHandler();

        hints.CheckFirstTime("FIRST_DEATH");
        Frames(1);
        Assert.False(popup.IsVisible());
        // The skipped hint leaves the handler not busy and the hint not completed.
        Assert.False(hints.IsBusy());
        Assert.False(hints.IsCompleted("FIRST_DEATH"));
    }

    [Fact]
    public void TutorialStepsAndRemindersChainKeepTheirOwnBitsAndCanBeCleared()
    {
        // TEST_STEP belongs to tutorial 1 and chains to TEST_REMIND; TEST_AGAIN is marked
        // secondary.
        Delta("\"tutorials\":{\"TEST_STEP\":{\"index\":1000,\"tutorial\":1,\"next\":\"TEST_REMIND\"},"
            + "\"TEST_REMIND\":{\"index\":2000},\"TEST_AGAIN\":{\"index\":3,\"secondary\":true}}");
        Boot();
        GameFirstTimeHandler hints = M3Model.instance.GetFirstTimeHandler();
        // A snapshot of the handler's hex form, compared after the tutorial steps run.
        string saved = hints.ToHex();

        // Refused until ClearTutorial(1) reopens tutorial 1.
        Assert.False(hints.CheckFirstTime("TEST_STEP"));
        hints.ClearTutorial(1);
        Assert.True(hints.CheckFirstTime("TEST_STEP"));
        // Completing TEST_STEP leaves the handler busy with the chained TEST_REMIND. That reminder
        // is not completed directly, yet both report completed, and the hex form is unchanged by
        // any of it.
        Assert.True(hints.Completed("TEST_STEP"));
        Assert.True(hints.IsBusy());
        Assert.False(hints.Completed("TEST_REMIND"));
        Assert.True(hints.IsCompleted("TEST_STEP") && hints.IsCompleted("TEST_REMIND"));
        Assert.Equal(saved, hints.ToHex());

        // Each step has to be cleared by name; afterwards neither reports completed.
        hints.Clear("TEST_STEP");
        hints.Clear("TEST_REMIND");
        Assert.False(hints.IsCompleted("TEST_STEP") || hints.IsCompleted("TEST_REMIND"));

        Assert.True(hints.CheckFirstTime("TEST_AGAIN"));
        // A secondary entry still reports not completed after Completed, so it can be raised
        // again.
        hints.Completed("TEST_AGAIN");
        Assert.False(hints.IsCompleted("TEST_AGAIN"));
    }
}

public class PlatformJobTestsPerformance : PlatformJobTestsBase
{
    [Fact]
    public void TheCoreCountSetsTheTierWhichPicksQualityAndShadersAndTimeScalePushesReturnToTheBase()
    {
        Boot();
        int cores = SystemInfo.processorCount;
        // The expected tier follows the core count: 1 core gives Low, 2 give Medium, 3 or more
        // give High. The quality level equals the tier's enum value.
        DevicePerformance tier = cores == 1 ? DevicePerformance.Low : cores == 2 ? DevicePerformance.Medium : DevicePerformance.High;
        Assert.Equal(tier, PerformanceHandler.devicePerformance);
        Assert.Equal((int)tier, QualitySettings.GetQualityLevel());
        Assert.Equal(60, Application.targetFrameRate);

        int changes = 0;
        EventPerformanceChanged changed = () => ++changes;
        PerformanceHandler.eventPerformanceChanged += changed;
        MaterialMgr materials = Mgr<MaterialMgr>.inst;
        // The tier and the event are static, so the finally block unsubscribes and restores the
        // tier to keep other tests unaffected.
        try
        {
            var picked = new string[3];
            // Each tier is set in turn and the outline shader's replacement is stored at index
            // (int)tier, which relies on Low, Medium and High being 0, 1 and 2.
            foreach (DevicePerformance each in new[] { DevicePerformance.Low, DevicePerformance.Medium, DevicePerformance.High })
            {
                PerformanceHandler.devicePerformance = each;
                picked[(int)each] = materials.GetPerformanceShader(Shader.Find("DordaZo/TextureOutline")).name;
            }
            // Low keeps the plain outline shader; Medium and High switch to the toon outline.
            Assert.Equal(new[] { "DordaZo/TextureOutline", "DordaZo/ToonOutline", "DordaZo/ToonOutline" }, picked);
            Assert.Equal("DordaZo/TextureWithShadows", materials.GetPerformanceShader(Shader.Find("DordaZo/Texture")).name);
            // A shader with no entry comes back unchanged.
            Assert.Equal("Unlisted", materials.GetPerformanceShader(Shader.Find("Unlisted")).name);
            // The event fires only on a real change. Starting from Low, setting Low again fires
            // nothing, which gives 2; from Medium or High all three assignments change the tier,
            // which gives 3.
            Assert.Equal(tier == DevicePerformance.Low ? 2 : 3, changes);
        }
        finally
        {
            PerformanceHandler.eventPerformanceChanged -= changed;
            PerformanceHandler.devicePerformance = tier;
        }

        PerformanceMgr perf = Mgr<PerformanceMgr>.inst;
        // The base time scale after boot is 1.2.
        Assert.Equal(1.2f, Time.timeScale);
        // Pushes stack: popping 0.5 reveals the 0 beneath it, and ResetTimeScale drops the stack
        // back to the 1.2 base.
        perf.PushTimeScale(0f);
        perf.PushTimeScale(0.5f);
        Assert.Equal(0.5f, Time.timeScale);
        perf.PopTimeScale();
        Assert.Equal(0f, Time.timeScale);
        perf.PushTimeScale(0.5f);
        perf.ResetTimeScale();
        Assert.Equal(1.2f, Time.timeScale);
    }

    [Fact]
    public void TheFpsCounterKeepsOneHolderAcrossLevelsAndShowsTheRateOnlyWhenVisible()
    {
        Boot();
        // The label is created before the counter is fetched, and it stays disabled until the
        // counter is made visible.
        UILabel label = new GameObject("txtFPS").AddComponent<UILabel>();
        FPSCounter counter = FPSCounter.inst();
        Assert.Same(counter, FPSCounter.inst());
        Assert.False(label.enabled);

        counter.SetVisible(true);
        Frames(2);
        // A real sleep of 1.1 s between frames; after the next frame the label is expected to be
        // enabled and to show a number such as 58 or 58.3.
        System.Threading.Thread.Sleep(1100);
        Frames(1);
        Assert.True(label.enabled);
        Assert.Matches(@"^\d+(\.\d)?$", label.text);

        // Loading another level must keep the same counter object.
        Application.LoadLevel("SceneGame");
        Frames(2);
        Assert.Same(counter, FPSCounter.inst());
    }

    [Fact]
    public void ABloodSplatterStainsTheGroundBelowAHitVillagerAndFadesAway()
    {
        Boot();
        // The battle scene's parts the blood looks up: the decals prefab its _BootMgr hands on, the ground
        // the splatter is cast onto, and a villager's blood effect.
        var decals = new GameObject("BloodDecals");
        decals.AddComponent<DS_Decals>();
        // The component stays inactive while prefabArray is assigned, so the array is in place
        // when activation wakes it.
        var sceneBoot = new GameObject("_BootMgr");
        sceneBoot.SetActive(false);
        sceneBoot.AddComponent<GameBootMgr>().prefabArray = new[] { decals };
        sceneBoot.SetActive(true);
        var ground = new GameObject("Ground");
        // The ground's top face is at y = 0 (centre −0.5, height 1), one unit below the villager
        // at y = 1.
        ground.transform.position = new Vector3(0f, -0.5f, 0f);
        ground.AddComponent<BoxCollider>().size = new Vector3(20f, 1f, 20f);
        ground.AddComponent<MeshFilter>().sharedMesh = new Mesh();
        ground.AddComponent<Renderer>();
        var villager = new GameObject("Blood");
        villager.transform.position = new Vector3(0f, 1f, 0f);
        villager.AddComponent<ParticleSystem>();

        villager.AddComponent<VillagerBlood>().Emit(10);
        Frames(20);
        Mesh stain = UnityEngine.Object.FindObjectOfType<DecalsMeshRenderer>().MeshFilter.mesh;
        // A single quad of 4 vertices at full alpha.
        Assert.Equal(4, stain.vertexCount);
        Assert.Equal(1f, stain.colors[0].a);

        // After 125 more frames the stain is partly faded; 30 frames after that its vertices are
        // gone.
        Frames(125);
        Assert.InRange(stain.colors[0].a, 0.01f, 0.99f);
        Frames(30);
        Assert.Equal(0, stain.vertexCount);
    }
}

public class PlatformJobTestsAnalytics : PlatformJobTestsBase
{
    [Fact]
    public void EventsGoToAnalyticsUnderThePlayersIdAndNoVideoAdPlaysWhenNoneIsAvailable()
    {
        Boot();
        // The analytics build and user id are taken from Version.FULL and from the player id
        // stored in PlayerPrefs.
        Assert.Equal(Version.FULL, GA.SettingsGA.Build);
        Assert.Equal(PlayerPrefs.GetString("1.squid"), GA.SettingsGA.CustomUserID);
        Assert.NotEmpty(GA.SettingsGA.CustomUserID);

        // DebugMode is static, so it is switched back off in finally; while it is on, the design
        // event shows up in the log with its trigger name.
        GA.SettingsGA.DebugMode = true;
        string log;
        try
        {
            var dialog = new GameObject("DialogRateApp").AddComponent<DialogRateApp>();
            Frames(1);
            log = Log(() => dialog.ShowDialogRateApp("ratevoucher", false));
        }
        finally { GA.SettingsGA.DebugMode = false; }
        Assert.Contains("GA design RatingDialogOpen.ratevoucher", log);

        bool finished = false;
        // The video callback is wrapped to see whether it is called and then restored; with no
        // video available, PlayAVideo must not report a finish.
        Action<bool> was = AdColony.OnVideoFinished;
        AdColony.OnVideoFinished = played => { finished = true; was(played); };
        M3Model.instance.m_ads.PlayAVideo("YOUR_ADCOLONY_ZONE_ID");
        AdColony.OnVideoFinished = was;
        Assert.False(finished);
    }
}

public class PlatformJobTestsVita : PlatformJobTestsBase
{
    [Fact]
    public void TheVitaBootRunsOnTheConsoleBackEndsKeepsProgressInSavedGamesAndTellsThePlayerWhenOffline()
    {
        // Boot uses the Vita boot class, which installs the console back ends checked below.
        bootClass = typeof(VitaBootMgr);
        Assert.True(Boot().ready);
        var archive = Assert.IsType<ArchivePlatformVita>(Mgr<ArchiveMgr>.inst.platform);
        Assert.IsType<DialogPlatformVita>(Mgr<DialogMgr>.inst.platform);
        Assert.IsType<NetworkPlatformVita>(Mgr<NetworkMgr>.inst.platform);
        Assert.IsType<SocialPlatformVita>(Mgr<SocialMgr>.inst.psn);
        Assert.IsType<StorePlatformVita>(Mgr<StoreMgr>.inst.platform);
        Assert.IsType<TrophyPlatformVita>(Mgr<TrophyMgr>.inst.platform);
        // Gold starts at 200, the same default as the other tests.
        Assert.Equal(200, M3Model.instance.GetGold());

        // A yes/no dialog of the console answers through the dialog manager once it closes.
        int no = 0, closed = 0;
        Mgr<DialogMgr>.inst.eventButtonNo += new DordaZo.EventDelegate(e => ++no);
        Mgr<DialogMgr>.inst.eventClose += new DordaZo.EventDelegate(e => ++closed);
        // After 5 frames the console dialog has answered No once and closed once.
        Mgr<DialogMgr>.inst.platform.ShowDialogYesNo("DialogVitaSaveFailed", BootMgr.JobPriority.High);
        Frames(5);
        Assert.Equal(1, no);
        Assert.Equal(1, closed);

        // Progress goes to the console's saved games and the next run finds it there.
        M3Model.instance.AddGold(50);
        // The non-ASCII name checks that text survives the round trip through saved games.
        archive.SetString((int)ArchiveMgr.Slots.Preferences, "name", "Zoë");
        M3Model.instance.SaveIfDirty();
        // Waiting until the archive is no longer dirty makes sure the write has finished before
        // Reboot.
        Assert.True(Until(() => !archive.IsDirty()));
        Reboot();
        Assert.Equal(250, M3Model.instance.GetGold());
        Assert.Equal("Zoë", Mgr<ArchiveMgr>.inst.platform.GetString((int)ArchiveMgr.Slots.Preferences, "name", null));

        // Without the network, sign-in reports offline, the store cannot start and the game says so.
        ErrorDialog dialog = LevelJobTestsScene.Build<ErrorDialog>("ErrorDialog", null);
        INetworkPlatform network = Mgr<NetworkMgr>.inst.platform;
        int offline = 0, storeFailed = 0;
        network.eventOffline += new DordaZo.EventDelegate(e => ++offline);
        Mgr<StoreMgr>.inst.eventInitializeFailed += new DordaZo.EventDelegate(e => ++storeFailed);
        // Store start-up is attempted with no network and fails once, and the offline event fires
        // once.
        Mgr<StoreMgr>.inst.platform.Initialize(true);
        Frames(10);
        Assert.False(network.IsOnline());
        Assert.Equal(1, offline);
        Assert.Equal(1, storeFailed);
        Assert.Equal(Mgr<LocalizationMgr>.inst.StringLookup("Unconnected_ErrorText"), dialog.txtMain.text);
    }
}
