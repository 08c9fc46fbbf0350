/*
 * Boots the game, offline or online against SceneTest's canned server, builds the scene objects a
 * job needs with Build, then drives their handlers and the model and checks widgets, the saved
 * player record and the server calls recorded. SocialJobTests is an empty abstract base; each
 * derived class is its own test class. Server answers are taken from replies at request time, so a
 * test changes them between steps to make a later call fail. Model, Player and Called come from
 * SceneTest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Trophies and level objectives; sign-in, friends, high scores and sharing; friend bridge teams and
/// region unlock; offline and reconnect; items.
/// </summary>
public abstract class SocialJobTests : SceneTest
{
}

/// <summary>Trophies (achievements) and level objectives.</summary>
public class SocialJobTestsTrophies : SocialJobTests
{
    [Fact]
    public void AStatReachingATrophysThresholdUnlocksItOnceRecordsItShowsItsPopupAndCountsItsPoints()
    {
        // Offline boot; stats and trophies need no server.
        BootWith();
        TrophyPopup popup = Build<TrophyPopup>(null);
        Frames(1);
        M3TrophyData killer = Model.m_kTrophyList["TROPHY_KILLER"];

        // Four kills give progress 0.8, so the threshold is five kills: 4 / 5 = 0.8.
        for (int ii = 0; ii < 4; ++ii) Model.IncrementStat(M3Stats.KILL);
        Assert.False(killer.IsUnlocked());
        Assert.Equal(0.8f, killer.GetProgress());
        Assert.False(popup.IsVisible());

        Model.IncrementStat(M3Stats.KILL);
        Assert.True(killer.IsUnlocked());
        // The unlocked trophy is kept as bit 1 of the player's trophy bits.
        Assert.True(Player.m_trophies.Get(1));
        Assert.True(popup.IsVisible());
        Assert.Equal(Text(killer.GetTitleText()), popup.txtTitle.text);
        // Thirty-one frames later the popup has hidden itself.
        Frames(31);
        Assert.False(popup.IsVisible());
        // A sixth kill past the threshold shows no popup again.
        Model.IncrementStat(M3Stats.KILL);
        Assert.False(popup.IsVisible());
        // Saving writes the trophy bits in hex under "trophies".
        Player.ForceSave();
        Assert.Equal(Player.m_trophies.ToHex(), Saved()["trophies"]);

        // The trophies page lists every achievement: earned points of all points, and each one's points or progress.
        TrophiesScene page = Build<TrophiesScene>(null);
        // A TrophyDisplay built on its own serves as the row prefab that the page copies.
        page.trophyPrefab = Build<TrophyDisplay>(null).transform;
        Frames(1);
        Assert.Equal("10/20", page.txtPoints.text);
        var shown = new List<string>();
        foreach (TrophyDisplay display in page.trophyGrid.GetComponentsInChildren<TrophyDisplay>()) shown.Add(display.txtPoints.text);
        // One row shows a progress percentage, the unlocked one its points.
        Assert.Equal(new[] { "0%", "10" }, shown);
    }

    [Fact]
    public void TheStatsOfTheServersPlayerRecordAreMergedWithTheLocalOnesAndBothComeBackAfterARestart()
    {
        // The player record's totalStats is itself JSON held in a string, hence the escaped
        // quotes.
        replies["login"] = "{\"session\":\"s1\",\"player\":{\"totalStats\":\"{\\\"deaths\\\":2}\"}}";
        BootWith(online: true);
        Model.IncrementStat(M3Stats.KILL);
        // The local kill is saved before the login brings the server's stats.
        Player.ForceSave();

        LogIn();
        Reboot();
        // After the restart the local kill and the server's deaths both count.
        Assert.Equal(1, Model.m_kStats.GetStat(M3Stats.KILL));
        Assert.Equal(2, Model.m_kStats.GetStat("deaths"));
    }

    [Fact]
    public void ALevelsObjectivesCountOnlyItsOwnStatsEachMetOneShowsItsPopupAndEarnsAStarAndTheyLockAgainNextLevel()
    {
        BootWith();
        AchievementPopup popup = Build<AchievementPopup>(null);
        Frames(1);
        M3LevelData level = Model.GetLevelByName("LEVEL_1");
        // Two kills before the level starts must not count toward its objective.
        Model.IncrementStat(M3Stats.KILL);
        Model.IncrementStat(M3Stats.KILL);
        Model.SetNextLevelName("LEVEL_1");
        Assert.True(Model.StartLevel());
        Assert.False(level.kObjective3.IsUnlocked());
        string bits = Player.m_trophies.ToHex();

        // One kill in the level is not enough; the second meets the objective.
        Model.IncrementStat(M3Stats.KILL);
        Assert.False(level.kObjective3.IsUnlocked());
        Model.IncrementStat(M3Stats.KILL);
        Assert.True(level.kObjective3.IsUnlocked());
        Assert.True(popup.IsVisible());
        Assert.Equal(Text("levelQuestComplete"), popup.txtName.text);
        // Meeting an objective leaves the trophy bits unchanged.
        Assert.Equal(bits, Player.m_trophies.ToHex());

        Model.CompletedLevel();
        Frames(2);
        // Completing the level gives level 1 all three stars.
        Assert.Equal(new[] { true, true, true }, Model.GetPlayerStars(1));
        Assert.Equal(3, Model.GetTotalStars());

        Model.SetNextLevelName("LEVEL_1");
        Assert.True(Model.StartLevel());
        // Starting the level again locks its objectives, and one kill does not meet the third.
        Assert.False(level.kObjective1.IsUnlocked());
        Assert.False(level.kObjective3.IsUnlocked());
        Model.IncrementStat(M3Stats.KILL);
        Assert.False(level.kObjective3.IsUnlocked());
    }
}

/// <summary>Facebook sign-in, friends, high scores and sharing. The sign-in stand-in signs nobody in, so a test signs the player in at the SDK, as its dialog would.</summary>
public class SocialJobTestsFacebook : SocialJobTests
{
    static ISocialPlatform Facebook { get { return Mgr<SocialMgr>.inst.facebook; } }
    static IArchivePlatform Archive { get { return Mgr<ArchiveMgr>.inst.platform; } }
    /// <summary>
    /// The cache slot as an int, the form the archive calls take.
    /// </summary>
    const int Cache = (int)ArchiveMgr.Slots.FacebookCache;

    /// <summary>The SDK's user; the placeholder avatar address (a protected field) points at the test's own server so no request leaves the machine.</summary>
    void SignInAtTheSdk(string id, string name)
    {
        // Offline there is no server address, so the fallback text is used.
        string url = Model.GetData(M3Server.SETTING_URL, "http://127.0.0.1:9/") + "avatar";
        // The field is non-public, so it is set by reflection on the platform instance.
        typeof(SocialPlatformFacebook).GetField("DEFAULT_PROFILE_URL", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Facebook, url);
        // SceneTest's Dispose signs out again, since the sign-in state is static.
        FB.SignInForTest(id, name);
    }

    [Fact]
    public void SigningInFromTheTopBarFillsTheUserCachesItsFriendsLinksTheServerAndLogoutSignsOut()
    {
        // Online and logged in, so signing in can link the account through the server.
        BootWith(online: true);
        LogIn();
        UIPlayerStuff bar = Build<UIPlayerStuff>(null);
        LogoutConfirmation confirm = Build<LogoutConfirmation>(null);
        confirm.kPlayerStuff = bar;
        // Frames for the bar to show its signed-out state.
        Frames(12);
        Assert.True(bar.kLoggedOut.gameObject.activeSelf);

        SignInAtTheSdk("1001", "Ann");
        bar.OnFacebook();
        Assert.True(Facebook.authenticated);
        Assert.Equal("Ann", Facebook.user.name);
        Assert.True(bar.kLoggedIn.gameObject.activeSelf);
        Assert.False(bar.kLoggedOut.gameObject.activeSelf);
        // The avatar comes from the test's own server.
        Assert.True(StepUntil(() => bar.kFBImage.mainTexture != null));
        // Signing in logs in to the server again, with the user id in the form.
        Assert.True(StepUntil(() => Called("login") != null && Called("login").Contains("fb=1001")));
        Assert.Equal("{\"data\":[]}", Archive.GetString(Cache, "FBFriends"));
        // The cache time is Unix seconds within five seconds of now.
        Assert.True(Math.Abs(TimeUtils.UTCDateTimeToUnixTimestamp(DateTime.UtcNow) - Archive.GetInt(Cache, "FBFriendsUpdated")) < 5);

        confirm.ShowLogoutConfirm();
        // Confirming the logout signs out both the platform and the SDK.
        confirm.OnLogout();
        Assert.False(Facebook.authenticated);
        Assert.False(FB.IsLoggedIn);
        Assert.True(bar.kLoggedOut.gameObject.activeSelf);
    }

    [Fact]
    public void AFreshFriendsCacheSparesTheGraphQueryAStaleOneIsReplacedAndASignedOutSdkLeavesThePlayerSignedOut()
    {
        BootWith();
        bool authenticated = false;
        Facebook.eventAuthenticated += new DordaZo.EventDelegate(e => authenticated = true);
        // With no SDK user, the login neither authenticates nor raises the event, and sharing
        // stays off.
        Facebook.Login(true);
        Assert.False(Facebook.authenticated);
        Assert.False(authenticated);
        Assert.False(Model.CanShareFeed("F_LEVEL"));

        int now = TimeUtils.UTCDateTimeToUnixTimestamp(DateTime.UtcNow);
        Archive.SetString(Cache, "FBFriends", "{\"data\":[{\"id\":\"2002\",\"first_name\":\"Bo\",\"installed\":true}]}");
        // A cache 3500 s old is used as it stands: the friend is found without a query.
        Archive.SetInt(Cache, "FBFriendsUpdated", now - 3500);
        SignInAtTheSdk("1001", "Ann");
        Facebook.Login(true);
        Assert.True(authenticated);
        Assert.Equal("Bo", Facebook.FindFriend("2002").name);
        Assert.Single(Facebook.friendsList);

        Facebook.Logout();
        Assert.Empty(Facebook.friendsList);
        // At 3700 s old the cache is replaced by the query's answer, an empty list; the freshness
        // limit thus lies between 3500 and 3700 s.
        Archive.SetInt(Cache, "FBFriendsUpdated", now - 3700);
        SignInAtTheSdk("1001", "Ann");
        Facebook.Login(true);
        Assert.Null(Facebook.FindFriend("2002"));
        Assert.Equal("{\"data\":[]}", Archive.GetString(Cache, "FBFriends"));
    }

    [Fact]
    public void AFeedIsSharedOnlyWhenSignedInAndConnectedAndOnlyForAKnownShareableFeed()
    {
        BootWith(online: true);
        var feeds = new List<bool>();
        Facebook.eventFeedCompleted += new DordaZo.EventDelegate(e => feeds.Add(((EventFeed)e).success));
        SignInAtTheSdk("1001", "Ann");
        Facebook.Login(true);
        // Signed in but not logged in to the server: the feed counts as shareable, yet sharing
        // returns false and raises no event.
        Assert.True(Model.CanShareFeed("F_LEVEL"));
        Assert.False(Model.CanShareFeed("F_UPGRADE_0"));
        Assert.False(Model.ShareFeed("F_LEVEL", new Hashtable()));
        Assert.Empty(feeds);

        LogIn();
        Assert.True(Model.ShareFeed("F_LEVEL", new Hashtable()));
        // F_UPGRADE_0 is refused even when connected.
        Assert.False(Model.ShareFeed("F_UPGRADE_0", new Hashtable()));
        // The stand-in's share dialog posts nothing and answers with an error.
        Assert.Equal(new[] { false }, feeds);
    }

    [Fact]
    public void TheHighScorePanelRanksTheServersFriendsByScoreTiesSharingARankAndAsksToSignInWhenSignedOut()
    {
        BootWith(online: true);
        // Set after boot but before the login, which is when the server reads it. The scores come
        // in two forms: Bo's as an object, the player's and Cy's as text.
        replies["login"] = "{\"session\":\"s1\",\"friends\":[{\"id\":\"p2\",\"name\":\"Bo\",\"fb\":\"2002\",\"hs\":{\"hsDiamondsAll\":50}},"
            + "{\"id\":\"" + Player.m_playerId + "\",\"hs\":\"hsDiamondsAll:20\"},{\"id\":\"p3\",\"name\":\"Cy\",\"hs\":\"hsDiamondsAll:50\"}]}";
        LogIn();
        // HighScorePlayer is listed so that each row field gets its own wired child.
        HighScorePanel panel = Build<HighScorePanel>(null, typeof(HighScorePlayer));
        panel.filter = "All";
        Frames(1);
        // Signed out, the panel shows the reminder and the player's own row only.
        Assert.True(panel.kSignInReminder.gameObject.activeSelf);
        Assert.Equal(Text("HighScoreYou"), panel.player1.txtName.text);
        Assert.False(panel.player2.gameObject.activeSelf);

        SignInAtTheSdk("1001", "Ann");
        Facebook.Login(true);
        // Signing in triggers a new server login, after which the friends' rows fill.
        Assert.True(StepUntil(() => Called("login").Contains("fb=1001") && panel.player3.gameObject.activeSelf));
        Assert.False(panel.kSignInReminder.gameObject.activeSelf);
        var rows = new List<string>();
        foreach (HighScorePlayer row in new[] { panel.player1, panel.player2, panel.player3 })
            rows.Add(row.txtRank.text + " " + row.txtName.text + " " + row.txtScore.text);
        // Tied scores share rank 1 and the next rank is 3, after the two rows above it.
        Assert.Equal(new[] { "1 Bo 50", "1 Cy 50", "3 " + Text("HighScoreYou") + " 20" }, rows);
        Assert.False(panel.player4.gameObject.activeSelf);
    }
}

/// <summary>Friend bridge teams and region unlock, on the map page with the bridge dialogs it holds (online: every step goes through the server).</summary>
public class SocialJobTestsBridges : SocialJobTests
{
    /// <summary>The map page, its party and bridge dialogs, and the node of level 2 that the party walks to.</summary>
    MapScene Map()
    {
        // The listed types get children wired the same way, so the dialogs are complete.
        MapScene map = Build<MapScene>(null, typeof(MapChars), typeof(UnlockRegionDialog), typeof(FriendsPopup), typeof(BridgeTeamFriend),
            typeof(BridgeTeamInvitePopup), typeof(BridgeTeamInvite), typeof(ErrorDialog));
        // The level 2 node, to which the party is checked to move after the bridge opens.
        new GameObject("MapLevel02").transform.position = new Vector3(4, 2, 0);
        Frames(1);
        return map;
    }

    /// <summary>Wins a level as the win job does, which opens the next region.</summary>
    void Win(string level)
    {
        Model.SetNextLevelName(level);
        Assert.True(Model.StartLevel());
        Model.CompletedLevel();
        Frames(2);
    }

    /// <summary>Wins level 1: two of its objectives met, two stars, region 2 open.</summary>
    void WinLevelOne()
    {
        Win("LEVEL_1");
        // Two of level 1's objectives are met, so two stars.
        Assert.Equal(2, Model.GetTotalStars());
    }

    static M3LevelData LevelTwo { get { return Model.GetLevelByName("LEVEL_2"); } }

    [Fact]
    public void EnoughStarsBuildTheRegionsBridgeThroughTheServerOpenItsLevelsSaveItAndMoveThePartyThere()
    {
        // The delta makes region 2 cost two stars and use bridge 0.
        BootWith("\"maps\":{\"REGION_2\":{\"stars\":2,\"bridge\":0}}", online: true);
        LogIn();
        WinLevelOne();
        MapScene map = Map();
        UnlockRegionDialog dialog = map.unlockRegionDialog;
        Assert.Equal(M3LevelStatus.NEED_REGION_BRIDGE, Model.CanStartLevel(LevelTwo));

        map.OnLevel(LevelTwo);
        Assert.True(dialog.gameObject.activeSelf);
        // The dialog asks for the two stars of the delta.
        Assert.Equal(Mgr<LocalizationMgr>.inst.StringLookup("UnlockLevelStarsNeeded", new Hashtable { { "value", 2 } }), dialog.txtStarAmt.text);
        dialog.OnStars();
        Assert.Equal(Text("UnlockInProgress"), dialog.txtMessage.text);
        Assert.True(StepUntil(() => Player.IsBridgeUnlocked(0)));
        // The build is sent to the server with the region as team.
        Assert.Contains("team=REGION_2", Called("bridgeTeamBuild"));
        Assert.Equal(M3LevelStatus.OPEN, Model.CanStartLevel(LevelTwo));
        // The party now stands at the level 2 node.
        Assert.Equal(new Vector2(4, 2), (Vector2)map.mapChars.transform.position);
        Frames(5);
        Assert.False(dialog.gameObject.activeSelf);
        Assert.Equal(Player.m_unlockedBridges.ToHex(), Saved()["bridges"]);
        // The region's team entry is gone from the save.
        Assert.Empty((Hashtable)Saved()["bt"]);
    }

    [Fact]
    public void TheThirdRegionNeedsAFriendsTeam_GoldPaysTheMissingFriendsOnceAndARefusedBuildCanBeRetried()
    {
        BootWith(online: true);
        LogIn();
        WinLevelOne();
        Win("LEVEL_2");
        // Winning two levels opens a third region.
        Assert.Equal(3, Player.m_iRegions);
        M3LevelData levelThree = Model.GetLevelByName("LEVEL_3");
        Assert.Equal(M3LevelStatus.NEED_REGION_BRIDGE, Model.CanStartLevel(levelThree));
        MapScene map = Map();
        UnlockRegionDialog dialog = map.unlockRegionDialog;
        map.OnLevel(levelThree);
        Assert.True(StepUntil(() => Player.GetBridgeTeam("REGION_3").status == M3BridgeTeamStatus.STARTED));
        // The team is started for two friends; the gold price shown is 10.
        Assert.Contains("required=2", Called("bridgeTeamStart"));
        Assert.Equal(Mgr<LocalizationMgr>.inst.StringLookup("UnlockLevelGoldNeeded", new Hashtable { { "value", "10" } }), dialog.txtGoldAmt.text);

        dialog.OnStars();
        // Two stars are not enough: the build is refused with a message and no build call is sent.
        Assert.Equal(Text("UnlockLevelNeedStars"), dialog.txtMessage.text);
        Frames(3);
        Assert.Null(Called("bridgeTeamBuild"));
        dialog.OnFriends();
        // Asking friends swaps the unlock dialog for the friends popup.
        Assert.True(map.friendsPopup.gameObject.activeSelf);
        Assert.False(dialog.gameObject.activeSelf);
        map.friendsPopup.OnCancel();

        // The next build answer carries an error.
        replies["bridgeTeamBuild"] = "{\"error\":\"ErrorNetworkTimeout\"}";
        map.OnLevel(levelThree);
        dialog.OnGold();
        Assert.True(StepUntil(() => dialog.errorDialog.IsOpen()));
        Assert.Equal(Text("BridgeTeam_ErrorTitle"), dialog.errorDialog.txtTitle.text);
        Assert.False(Player.IsBridgeUnlocked(0));
        // The 10 gold are spent, from 200 to 190, and the team is saved as completed although the
        // build failed.
        Assert.Equal(190, Model.GetGold());
        Assert.Equal(true, ((Hashtable)((Hashtable)Saved()["bt"])["REGION_3"])["completed"]);

        replies.Remove("bridgeTeamBuild");
        map.OnLevel(levelThree);
        dialog.OnGold();
        Assert.True(StepUntil(() => Player.IsBridgeUnlocked(0)));
        // The retry costs nothing more and opens the level.
        Assert.Equal(190, Model.GetGold());
        Assert.Equal(M3LevelStatus.OPEN, Model.CanStartLevel(levelThree));
    }

    [Fact]
    public void AFriendsLevelOpensTheTeamPopupWhichCancelCloses_BoughtHelpersFillItsSlotsAndBuildOpensTheLevel()
    {
        // LEVEL_2 needs two friends and uses bridge 1.
        BootWith("\"levels\":{\"LEVEL_2\":{\"friends\":2,\"bridge\":1}}", online: true);
        LogIn();
        WinLevelOne();
        MapScene map = Map();
        FriendsPopup popup = map.friendsPopup;
        // The map's own navigation, as opening the page sets it.
        Mgr<InputMgr>.inst.RootNavigation(InputDialog.MAP, CallableWrapper.From(map.OnNavigation));
        Assert.Equal(M3LevelStatus.NEED_FRIENDS, Model.CanStartLevel(LevelTwo));

        map.OnLevel(LevelTwo);
        Assert.True(StepUntil(() => Called("bridgeTeamStart") != null));
        Assert.Equal(Text("BridgeTeam_ActiveHeader"), popup.txtHeader.text);
        Assert.True(popup.friend2.gameObject.activeSelf);
        // Two slots for the two friends required, at 5 gold each.
        Assert.False(popup.friend3.gameObject.activeSelf);
        Assert.Equal("5", popup.friend1.txtCost.text);
        // Escape closes the popup like Cancel.
        Input.FeedKeyUp(KeyCode.Escape);
        Frames(5);
        Assert.False(popup.gameObject.activeSelf);

        map.OnLevel(LevelTwo);
        popup.OnBuyAFriend();
        Assert.True(StepUntil(() => Player.GetBridgeTeam("LEVEL_2").iPaid == 1));
        Assert.Equal(Text("BTBoughtAFriend"), popup.friend1.txtWho.text);
        // One paid slot of two: the build button stays hidden.
        Assert.False(popup.buildBtn.gameObject.activeSelf);
        popup.OnBuyAFriend();
        Assert.True(StepUntil(() => popup.buildBtn.gameObject.activeSelf));
        Assert.Equal(Text("BridgeTeam_CompletedHeader"), popup.txtHeader.text);
        // Two friends at 5 gold each: 200 − 10 = 190.
        Assert.Equal(190, Model.GetGold());

        popup.OnBuild();
        Assert.True(StepUntil(() => Player.IsBridgeUnlocked(1)));
        Assert.Equal(M3LevelStatus.OPEN, Model.CanStartLevel(LevelTwo));
        Frames(5);
        Assert.False(popup.gameObject.activeSelf);
    }

    [Fact]
    public void InvitationsOfKnownFriendsAreListedAndAnAcceptTheServerRefusesSaysSo()
    {
        BootWith(online: true);
        replies["login"] = "{\"session\":\"s1\",\"friends\":[{\"id\":\"p2\",\"name\":\"Bo\"},{\"id\":\"p3\",\"name\":\"Cy\"},{\"id\":\"p4\",\"name\":\"Di\"}]}";
        LogIn();
        MapScene map = Map();
        BridgeTeamInvitePopup popup = map.invitePopup;

        // As the team check run on opening the map answers.
        map.OnBTCheck(new[] { "p2,REGION_2", "p9,REGION_2", "p3,REGION_2" }, new[] { "p4,REGION_2" });
        Frames(11);
        Assert.True(popup.IsVisible());
        var invite = new Hashtable { { "who", "Bo" }, { "bridge", Text("MapRegionName2") } };
        Assert.Equal(Mgr<LocalizationMgr>.inst.StringLookup("BridgeTeam_Invite", invite), popup.invite1.txtWho.text);
        Assert.False(popup.invite2.gameObject.activeSelf);
        Assert.True(popup.invite4.gameObject.activeSelf);

        popup.invite1.OnAccept();
        Assert.True(StepUntil(() => popup.invite1.txtWho.text == Mgr<LocalizationMgr>.inst.StringLookup("BridgeTeam_Invite_Accept", invite)));
        // Accepting sends the friend's id and changes the slot's text.
        Assert.Contains("friend=p2", Called("bridgeTeamAccept"));
        popup.invite4.OnDecline();
        // Declining hides the slot.
        Assert.True(StepUntil(() => !popup.invite4.gameObject.activeSelf));
        Assert.Contains("friend=p4", Called("bridgeTeamDecline"));
        replies["bridgeTeamAccept"] = "{\"error\":\"ErrorNetworkTimeout\"}";
        popup.invite3.OnAccept();
        // A refused accept shows the error key's text in the slot.
        Assert.True(StepUntil(() => popup.invite3.txtWho.text == Text("ErrorNetworkTimeout")));
    }
}

/// <summary>Offline handling and reconnect.</summary>
public class SocialJobTestsOffline : SocialJobTests
{
    [Fact]
    public void ALostSessionShowsTheOfflineSignAndTheLoginRetriedAfterTheDelayReconnectsShowingOnline()
    {
        BootWith(online: true);
        LogIn();
        HUDOfflineIndicator hud = Build<HUDOfflineIndicator>(null);
        Frames(1);
        Assert.False(hud.gameObject.activeSelf);

        // A number as reply is taken as HTTP status, so this call fails with 500.
        replies["incrementDiamonds"] = "500";
        bool busyShown = false;
        // Read while the busy event is raised, so the busy sign is seen before the call ends.
        M3Server.inst.eventBusy += new DordaZo.EventDelegate(e => busyShown = hud.m_kBusy.gameObject.activeSelf);
        Model.AddWoodFromReward(3);
        Assert.True(busyShown);
        Assert.True(StepUntil(() => !M3Server.inst.IsConnected()));
        Assert.True(hud.m_kOffline.gameObject.activeSelf);
        Assert.False(hud.m_kOnline.gameObject.activeSelf);
        // Twenty-one frames later the indicator hides.
        Frames(21);
        Assert.False(hud.gameObject.activeSelf);

        // The retry comes 30 s of game time (1.2 times real time) after the loss.
        Frames(220);
        Assert.False(M3Server.inst.IsConnected());
        Frames(10);
        Assert.True(StepUntil(() => M3Server.inst.IsConnected()));
        Assert.True(hud.m_kOnline.gameObject.activeSelf);
        Assert.False(hud.m_kOffline.gameObject.activeSelf);
    }

    /// <summary>The registered default platform never goes offline; this one stands in for a console platform that does.</summary>
    class Platform : NetworkPlatformDefault
    {
        /// <summary>
        /// Both false at first: unconnected and signed out.
        /// </summary>
        public bool connected, signedIn;
        public override bool IsConnected() { return connected; }
        public override bool IsSignedIn() { return signedIn; }
    }

    [Fact]
    public void GoingOfflineWaitsForTheErrorDialogThenSaysUnconnectedOrSignedOutAndNothingOnceBack()
    {
        BootWith();
        INetworkPlatform registered = Mgr<NetworkMgr>.inst.platform;
        var platform = new Platform();
        // Swaps the manager's private platform; registered keeps the old one, whose offline event
        // is dispatched.
        typeof(NetworkMgr).GetField("networkPlatformImpl", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Mgr<NetworkMgr>.inst, platform);

        registered.eventOffline.Dispatch();
        Frames(3);
        // Built only after the dispatch, yet it opens, so the offline message waits until an error
        // dialog exists.
        ErrorDialog dialog = Build<ErrorDialog>(null);
        Frames(2);
        Assert.True(dialog.IsOpen());
        Assert.Equal(Text("SignedOut_ErrorTitle"), dialog.txtTitle.text);
        Assert.Equal(Text("Unconnected_ErrorText"), dialog.txtMain.text);

        dialog.CloseErrorDialog();
        platform.connected = true;
        registered.eventOffline.Dispatch();
        Frames(1);
        // Connected but signed out gives the signed-out text under the same title.
        Assert.Equal(Text("SignedOut_ErrorText"), dialog.txtMain.text);
        dialog.CloseErrorDialog();
        platform.signedIn = true;
        registered.eventOffline.Dispatch();
        Frames(1);
        // Connected and signed in: no dialog.
        Assert.False(dialog.IsOpen());
    }
}

/// <summary>Items, collections and local notifications.</summary>
public class SocialJobTestsItems : SocialJobTests
{
    [Fact]
    public void AnItemRewardGivesTheItemOnceAndOnceOwnedGrantsItsAlternateInstead()
    {
        // REWARD_HAT gives its item and 5 gold, with REWARD_KILL as alternate; REWARD_GHOST names
        // an item that does not exist.
        BootWith("\"items\":{\"ITEM_HAT\":{}},\"rewards\":{\"REWARD_HAT\":{\"item\":\"ITEM_HAT\",\"gold\":5,\"alternate\":\"REWARD_KILL\"},\"REWARD_GHOST\":{\"item\":\"ITEM_NONE\",\"gold\":1}}");
        Model.GrantReward("REWARD_HAT");
        Assert.True(Player.HasItem("ITEM_HAT"));
        // 200 gold plus the 5 of the reward.
        Assert.Equal(205, Model.GetGold());
        float wood = Model.GetWood();

        Model.GrantReward("REWARD_HAT");
        Assert.Equal(205, Model.GetGold());
        // The hat is owned, so its 5 gold are not granted; the alternate's 2 wood are.
        Assert.Equal(wood + 2, Model.GetWood());

        Model.GrantReward("REWARD_GHOST");
        Assert.False(Player.HasItem("ITEM_NONE"));
        // The unknown item is not given, but its gold is: 205 + 1.
        Assert.Equal(206, Model.GetGold());
    }

    [Fact]
    public void TheKillTrophysHornAndTheFirstWinsBannerCompleteTheWarCollectionWhoseKeysComeOnce()
    {
        BootWith();
        // Five kills unlock the kill trophy, which gives the horn.
        Model.IncrementStat("kill", string.Empty, 5);
        Assert.True(Player.HasItem("ITEM_HORN"));
        Assert.False(Player.IsCollectionComplete("COLLECTION_WAR"));

        Model.GrantReward("REWARD_TROPHY");
        Assert.True(Player.IsCollectionComplete("COLLECTION_WAR"));
        Assert.Equal(2, Model.GetKeys());
        Model.GrantReward("REWARD_ITEM_HORN");
        // Granting the horn again adds no key.
        Assert.Equal(2, Model.GetKeys());
    }

    [Fact]
    public void EachNotificationIsScheduledOnceAheadWithItsTexts_AStoredDeltaAddsOneAndAnotherParseReplacesIt()
    {
        // The delta adds a notification six hours ahead to the stamina one an hour ahead.
        BootWith("\"notifications\":{\"N_ECON\":{\"hours\":6,\"text\":\"N_ECON_TEXT\"}}");
        Assert.Equal(2, NotificationServices.scheduledLocalNotifications.Length);
        LocalNotification stamina = Assert.Single(NotificationServices.scheduledLocalNotifications, n => n.alertBody == "Your stamina is full again.");
        Assert.Equal("Play", stamina.alertAction);
        // One minute of tolerance below the hour for the time passed since scheduling.
        Assert.InRange((stamina.fireDate - DateTime.Now).TotalMinutes, 59, 60);
        LocalNotification econ = Assert.Single(NotificationServices.scheduledLocalNotifications, n => n.alertBody == Text("N_ECON_TEXT"));
        Assert.InRange((econ.fireDate - DateTime.Now).TotalMinutes, 359, 360);

        // Another parse with two hours for stamina replaces its notification; the count stays two.
        Model.ProcessConfig((Hashtable)MiniJSON.JsonDecode("{\"notifications\":{\"N_STAMINA\":{\"hours\":2}}}"));
        Assert.Equal(2, NotificationServices.scheduledLocalNotifications.Length);
        stamina = Assert.Single(NotificationServices.scheduledLocalNotifications, n => n.alertBody == "Your stamina is full again.");
        Assert.InRange((stamina.fireDate - DateTime.Now).TotalMinutes, 119, 120);
    }
}
