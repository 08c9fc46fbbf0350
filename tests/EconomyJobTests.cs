/*
 * Scene-level tests of the economy, with one class per area and a shared base for reading saved
 * values. Each test boots, optionally with a server config delta or canned server replies, builds
 * only the UI objects it needs, then drives buttons and frames. It checks gold, keys, stamina,
 * items, the saved state and the forms sent to the server. Results that depend on a server reply
 * are awaited with StepUntil, local changes are asserted at once, and Offer waits out the store's
 * refresh delay before looking.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The economy jobs: store, gold, stamina, rewards, vouchers.
/// </summary>
public abstract class EconomyJobTestsBase : SceneTest
{
    /// <summary>
    /// Saved values come back boxed, hence the conversion.
    /// </summary>
    protected static int SavedInt(string key) { return Convert.ToInt32(Saved()[key]); }
}

/// <summary>The store spends gold or keys.</summary>
public class EconomyJobTestsStore : EconomyJobTestsBase
{
    /// <summary>The hub with its store page (named "Store", as StoreOffer finds it) and a store offer prefab in each category.</summary>
    internal static StoreScene BuildStore(SceneName start = SceneName.STORE)
    {
        // The hub opens on this scene when built, so the store page is live at once.
        MasterUIScene.kStartScene = start;
        MasterUIScene hub = Build<MasterUIScene>(null, typeof(StoreScene), typeof(GoldStorePrefab), typeof(GoldOfferPanel), typeof(StoreSmallButton), typeof(StoreCategory));
        StoreScene store = hub.kStoreScene;
        store.gameObject.name = "Store";
        // Each category needs an offer prefab to clone; it is kept inactive so only its clones
        // show.
        foreach (StoreCategory category in new[] { store.kStoreCat1, store.kStoreCat2, store.kStoreCat3 })
        {
            category.m_kOfferPrefab = Build<StoreOffer>(null).transform;
            category.m_kOfferPrefab.gameObject.SetActive(false);
        }
        Frames(3);
        return store;
    }

    /// <summary>The offer of the item on the open category, once its repeat-press delay (about 60 frames) has run.</summary>
    internal static StoreOffer Offer(StoreScene store, string id)
    {
        // Waits out the delay first so the offers reflect the current state; returns null when the
        // open category has no offer for the id.
        Frames(62);
        foreach (StoreOffer offer in store.GetComponentsInChildren<StoreOffer>())
            if (offer.m_kItem != null && offer.m_kItem.m_sId == id) return offer;
        return null;
    }

    [Fact]
    public void AStoreOfferSpendsGoldAddsTheItemSavesAndShowsSuccessOnceTheServerHasThePurchase()
    {
        BootWith(online: true);
        LogIn();
        StoreScene store = BuildStore();
        M3ConsumableData smash = M3Model.instance.GetConsumableByName("CONS01");
        int count = smash.GetCount();

        store.kSmallButton2.OnButtonClick();
        Offer(store, "CONS01").OnBuy();

        // The shipped 200 gold pays 10 for CONS01, giving 190 and three more items; gold and count
        // are saved before the server answers.
        Assert.Equal(190, M3Model.instance.GetGold());
        Assert.Equal(count + 3, smash.GetCount());
        Assert.Equal(190, SavedInt("gold"));
        Assert.Contains("CONS01:" + (count + 3), (string)Saved()["consumables"]);
        // The success panel changes only once the server has accepted buyItem.
        Assert.True(StepUntil(() => store.kSuccessPanelHeader.text == Text("StoreSuccessHeader")));
        Assert.Equal("CONS01", Form("buyItem")["item"]);
        Assert.True(store.kSuccessPanel.gameObject.activeSelf);
    }

    [Fact]
    public void KeysPayForKeyItems_TooLittleFailsWithoutCharge_AndANewItemIsUnlockedByItsPurchase()
    {
        // Two items the player's save does not list yet arrive with the server's config delta.
        BootWith("\"store_items\":{\"KEYBOX\":{\"category\":\"boost\",\"keys\":2,\"quantity\":1},\"BUNDLE\":{\"category\":\"boost\",\"cost\":10,\"quantity\":2}}");
        M3Model model = M3Model.instance;
        M3ConsumableData keybox = model.GetConsumableByName("KEYBOX"), bundle = model.GetConsumableByName("BUNDLE");
        var failures = new List<string>();
        // Only failure events are kept, so the list ends up holding the failure reasons in order.
        model.eventStoreTransactionComplete += new DordaZo.EventDelegate(e =>
        {
            var t = (M3TransactionEvent)e;
            if (t.sType == M3TransactionEvent.EVENT_ITEM_FAILED) failures.Add(t.sNote);
        });

        // An empty string means the purchase failed: KEYBOX costs 2 keys and the player has none.
        Assert.Equal(string.Empty, model.BuyStoreItem(keybox));
        // Three keys buy one KEYBOX, leaving 1; BUNDLE then costs 10 of the 200 gold; with gold
        // cut to 5, the second BUNDLE fails.
        model.AddKeys(3);
        Assert.NotEqual(string.Empty, model.BuyStoreItem(keybox));
        Assert.NotEqual(string.Empty, model.BuyStoreItem(bundle));
        model.m_kPlayer.m_gold = 5;
        Assert.Equal(string.Empty, model.BuyStoreItem(bundle));

        Assert.Equal(new[] { M3TransactionEvent.ERROR_NOT_ENOUGH_KEYS, M3TransactionEvent.ERROR_NOT_ENOUGH_GOLD }, failures);
        Assert.Equal(1, model.GetKeys());
        Assert.Equal(1, keybox.GetCount());
        Assert.Equal(2, bundle.GetCount());
        // BUNDLE was not in the save; buying it unlocks it and writes it into the saved
        // consumables.
        Assert.True(model.IsConsumableUnlocked("BUNDLE"));
        Assert.Equal(5, model.GetGold());
        Assert.Contains("BUNDLE:2", (string)Saved()["consumables"]);
    }

    [Fact]
    public void TheKeyChestIsRefusedInWordsWithoutKeys_AndBoughtWithKeysARewardGave()
    {
        BootWith();
        StoreScene store = BuildStore();
        ErrorDialog dialog = Build<ErrorDialog>(null);
        Frames(1);
        store.kSmallButton3.OnButtonClick();
        Offer(store, "KEY_CHEST").OnBuy();
        Assert.True(dialog.IsOpen());
        Assert.Equal("Not enough keys.", dialog.txtMain.text);

        // REWARD_COLLECTION gives 2 keys; the chest spends both and yields 5 gold (200 to 205) and
        // 10 wood.
        M3Model.instance.GrantReward("REWARD_COLLECTION");
        Assert.Equal(2, M3Model.instance.GetKeys());
        Offer(store, "KEY_CHEST").OnBuy();
        Assert.Equal(0, M3Model.instance.GetKeys());
        Assert.Equal(205, M3Model.instance.GetGold());
        Assert.Equal(10f, M3Model.instance.GetWood());
    }
}

/// <summary>Gold bought with real money is credited only once the server has checked the store's receipt.</summary>
public class EconomyJobTestsGold : EconomyJobTestsBase
{
    /// <summary>Online, with too little gold for a powerup: its offer opens the gold store on the four shipped packs, and the last is bought and paid.</summary>
    GoldStorePrefab BuyGoldPack(string verifyReply)
    {
        // The canned verifyReceipt reply decides whether the pack is credited.
        replies["verifyReceipt"] = verifyReply;
        BootWith(online: true);
        LogIn();
        StoreScene store = EconomyJobTestsStore.BuildStore();
        // 5 gold is below CONS01's cost of 10, so its buy leads to the gold store instead of a
        // purchase.
        M3Model.instance.m_kPlayer.m_gold = 5;
        store.kSmallButton2.OnButtonClick();
        EconomyJobTestsStore.Offer(store, "CONS01").OnBuy();
        GoldStorePrefab gold = store.goldStore;
        Assert.True(gold.gameObject.activeSelf);
        GoldOfferPanel[] offers = { gold.offer1, gold.offer2, gold.offer3, gold.offer4 };
        Assert.Equal(new[] { "GOLD_100", "GOLD_250", "GOLD_700", "GOLD_1500" }, Array.ConvertAll(offers, o => o.m_kItem.m_sId));
        Assert.All(offers, o => Assert.True(o.buyButton.isEnabled));

        gold.offer4.OnBuy();
        // Simulates the platform store finishing with a receipt; until the server verifies it,
        // gold stays 5 and the receipt waits as the pending purchase.
        Unibiller.CompletePurchaseForTest("GOLD_1500", "receipt-1");
        Assert.Equal(5, M3Model.instance.GetGold());
        Assert.Contains("receipt-1", M3Model.instance.m_kPlayer.GetPendingPurchase());
        Assert.True(gold.inProgressPanel.gameObject.activeSelf);
        // The pending purchase is cleared once the server answers, in both tests whatever its
        // verdict; the two frames let the gold store redraw.
        Assert.True(StepUntil(() => Called("verifyReceipt") != null && M3Model.instance.m_kPlayer.GetPendingPurchase() == string.Empty));
        Frames(2);
        Assert.Equal("receipt-1", Form("verifyReceipt")["receipt"]);
        return gold;
    }

    [Fact]
    public void AnOfferWithoutEnoughGoldLeadsToTheGoldStoreWhosePackIsCreditedOnceTheServerConfirmsTheReceipt()
    {
        GoldStorePrefab gold = BuyGoldPack("{\"verified\":true}");

        // 5 + 1500 = 1505, in the model, the save and the gold label alike.
        Assert.Equal(1505, M3Model.instance.GetGold());
        Assert.Equal(1505, SavedInt("gold"));
        Assert.Equal("1505", gold.txtPlayerGold.text);
        Assert.True(gold.offer4.buyButton.isEnabled);
        Assert.False(gold.errorPanel.gameObject.activeSelf);
    }

    [Fact]
    public void AReceiptTheServerRefusesCreditsNothingAndTheGoldStoreSaysSo()
    {
        GoldStorePrefab gold = BuyGoldPack("{\"verified\":false}");

        Assert.Equal(5, M3Model.instance.GetGold());
        Assert.True(gold.errorPanel.gameObject.activeSelf);
        Assert.Equal(Text("StoreErrorVerification"), gold.errorText.text);
    }

    [Fact]
    public void OfflineTheGoldStoreOffersNoPackAndSaysItIsDisconnected_WithItsOptionalFifthOfferLeftOut()
    {
        BootWith();
        GoldStorePrefab gold = Build<GoldStorePrefab>(null, typeof(GoldOfferPanel));
        // A null fifth offer checks that the gold store copes without it.
        gold.offer5 = null;
        Frames(2);

        // Offline, the gold store still opens but hides and disables its packs.
        gold.ShowGoldStore("Continue");
        Frames(2);

        Assert.True(gold.gameObject.activeSelf);
        Assert.Equal(Text("StoreDisconnected"), gold.errorText.text);
        Assert.False(gold.offer1.gameObject.activeSelf);
        Assert.False(gold.offer1.buyButton.isEnabled);
    }
}

/// <summary>Stamina is spent on a level start, refills over time and is bought in the store.</summary>
public class EconomyJobTestsStamina : EconomyJobTestsBase
{
    /// <summary>
    /// The assert makes a refused start fail the calling test.
    /// </summary>
    static void StartLevel1()
    {
        M3Model.instance.SetNextLevelName("LEVEL_1");
        Assert.True(M3Model.instance.StartLevel());
    }

    [Fact]
    public void ALevelStartSpendsStaminaUnlessARentalRuns_AndAHeartComesBackPerIntervalKeepingTheRemainder()
    {
        BootWith("\"rewards\":{\"R_FREE\":{\"freestamina\":30}}");
        M3Model model = M3Model.instance;
        // At full stamina no timer runs, so GetNextStamina returns the STAMINA_AT_MAX marker.
        Assert.Equal(M3Model.STAMINA_AT_MAX, model.GetNextStamina());

        StartLevel1();
        StartLevel1();
        StartLevel1();
        // Each LEVEL_1 start costs one: 10 - 3 = 7.
        Assert.Equal(7, model.GetStamina());

        // The server clock runs 25 minutes ahead: two whole intervals, five minutes carried over.
        M3Server.deltaSeconds = 2 * M3Model.STAMINA_REPLENISH + 300;
        // GetNextStamina applies elapsed time: two intervals add two (7 to 9, saved), and the
        // spare 300 seconds count toward the next, leaving about 290 to 300.
        Assert.InRange(model.GetNextStamina(), 290, 300);
        Assert.Equal(9, model.GetStamina());
        Assert.Equal(9, SavedInt("stamina"));
        // Another 300s completes the third interval, reaching the cap of 10, after which the
        // marker returns.
        M3Server.deltaSeconds += 300;
        model.GetNextStamina();
        Assert.Equal(10, model.GetStamina());
        Assert.Equal(M3Model.STAMINA_AT_MAX, model.GetNextStamina());

        // R_FREE grants 30 of free stamina, during which a level start costs nothing.
        model.GrantReward("R_FREE");
        StartLevel1();
        Assert.Equal(10, model.GetStamina());
    }

    [Fact]
    public void TheServersFreeStaminaMinutesLetALevelStartWithNoStaminaLeft()
    {
        replies["login"] = "{\"session\":\"s1\",\"player\":{\"stamina\":0,\"staminaFree\":30}}";
        BootWith(online: true);
        LogIn();
        Assert.Equal(0, M3Model.instance.GetStamina());
        // The server's staminaFree acts like the rental: the start is allowed and spends nothing
        // from 0.
        Assert.NotEqual(M3LevelStatus.NEED_STAMINA, M3Model.instance.CanStartLevel(M3Model.instance.GetLevelByName("LEVEL_1")));
        StartLevel1();
        Assert.Equal(0, M3Model.instance.GetStamina());
    }

    [Fact]
    public void TheLevelPopupsStaminaButtonOpensTheStaminaTabWhoseRefillFillsStaminaAndIsThenExcluded()
    {
        BootWith();
        // Two starts leave 8, so the refill is buyable.
        StartLevel1();
        StartLevel1();
        StoreScene store = EconomyJobTestsStore.BuildStore(SceneName.MAP);
        LevelDialog popup = Build<LevelDialog>(MasterUIScene.inst.transform);
        Frames(2);

        popup.OnStamina();
        StoreOffer refill = EconomyJobTestsStore.Offer(store, "STAMINA_REFILL");
        Assert.Same(store, MasterUIScene.inst.GetCurrentPage());
        Assert.True(refill.buyButton.isEnabled);
        refill.OnBuy();

        // The refill fills to 10 for 5 gold (200 to 195); at full stamina the buy button hides
        // behind the full-stamina text.
        Assert.Equal(10, M3Model.instance.GetStamina());
        Assert.Equal(195, M3Model.instance.GetGold());
        Assert.Equal(10, SavedInt("stamina"));
        Assert.False(refill.buyButton.gameObject.activeSelf);
        Assert.Equal(Text("STORE_FULLSTAMINA"), refill.m_kTimeLeft.text);

        // Once stamina is spent again the offer's recheck brings its buy button back.
        StartLevel1();
        Frames(62);
        Assert.True(refill.buyButton.gameObject.activeSelf);
        Assert.True(refill.buyButton.isEnabled);
    }

    [Fact]
    public void AnOfferAtItsLimitStaysDisabledWhenItsExclusionEnds()
    {
        // Same item as shipped but with limit 1, so one purchase uses up its allowance.
        BootWith("\"store_items\":{\"STAMINA_REFILL\":{\"category\":\"stamina\",\"cost\":5,\"immediate\":true,\"reward\":\"REWARD_STAMINA_FULL\",\"exclusive\":\"FullStamina\",\"limit\":1}}");
        StartLevel1();
        StoreScene store = EconomyJobTestsStore.BuildStore(SceneName.MAP);
        LevelDialog popup = Build<LevelDialog>(MasterUIScene.inst.transform);
        Frames(2);
        popup.OnStamina();
        StoreOffer refill = EconomyJobTestsStore.Offer(store, "STAMINA_REFILL");
        refill.OnBuy();

        StartLevel1();
        Frames(62);
        // Stamina is no longer full, yet the limit keeps the button disabled.
        Assert.False(refill.buyButton.isEnabled);
    }

    [Fact]
    public void ARestartWithoutStaminaLoadsTheHubOnTheStoresStaminaTab()
    {
        BootWith();
        MasterUIScene.kStartScene = SceneName.MAP;
        StoreScene.s_target = StorePanelType.MENU;  // the store was last opened from the navigation bar
        // The level scene is left inactive so that its level start does not run: GoToStore looks up only the restart dialog.
        var go = new GameObject("SceneGame");
        go.SetActive(false);
        SceneGame game = go.AddComponent<SceneGame>();
        game.m_kRestartDialog = new GameObject("RestartDialog").transform;

        // GoToStore sets the hub's start scene to the store and replaces the MENU target with the
        // stamina tab.
        game.GoToStore();
        Frames(5);

        Assert.Equal(SceneName.STORE, MasterUIScene.kStartScene);
        Assert.Equal(StorePanelType.STAMINA, StoreScene.s_target);
    }
}

/// <summary>The daily reward slot machine, the Facebook login reward, the daily quest.</summary>
public class EconomyJobTestsRewards : EconomyJobTestsBase
{
    [Fact]
    public void TheDaysQuestIsGivenAtTheStartCompletesAtALevelsEndOnTheDaysKillsAndItsDialogReportsIt()
    {
        BootWith(online: true);
        LogIn();
        M3Model model = M3Model.instance;
        Assert.Equal(new[] { "DAILY_KILL" }, model.GetDailyQuestList());
        M3TrophyData quest = model.GetDailyQuest("DAILY_KILL");
        model.SetNextLevelName("LEVEL_1");
        Assert.True(model.StartLevel());
        // Three kills count for the day, but the quest is checked only when the level completes.
        model.IncrementStat("kill", string.Empty, 3);
        Assert.False(quest.IsUnlocked());

        model.CompletedLevel();
        Frames(2);
        Assert.True(quest.IsUnlocked());
        DailyQuestDialog.bFirst = true;  // once a run, and another test's run may have shown it
        MasterUIScene hub = Build<MasterUIScene>(null, typeof(DailyQuestDialog), typeof(Match3Sprite));
        Frames(2);
        // ShowFirstDialog returns true here because it shows the daily quest dialog with the quest
        // marked completed.
        Assert.True(hub.ShowFirstDialog());
        Assert.Equal("Defeat 3 enemies today. COMPLETED.\n", hub.kFirstDialog.m_txtDailyQuests.text);
        // The completion is reported to the server with the quest id.
        Assert.True(StepUntil(() => Called("dailyChallenge") != null));
        Assert.Equal("DAILY_KILL", Form("dailyChallenge")["quest"]);

        // Like the day's stats, the quest is not kept: the next start gives it afresh.
        Reboot();
        Assert.False(M3Model.instance.GetDailyQuest("DAILY_KILL").IsUnlocked());
    }

    [Fact]
    public void TheDailyRewardSpinsTheReelsOfTheServersStreakGrantsTheConsumedRewardAndDoesNotOfferItAgain()
    {
        // The login reply carries a pending daily reward and a five-day streak; the consume reply
        // names the reward the server used up.
        replies["login"] = "{\"session\":\"s1\",\"player\":{\"pendingRewards\":\"REWARD_DAILY\",\"consecutiveDays\":5}}";
        replies["consumePendingReward"] = "{\"reward\":{\"reward\":\"REWARD_DAILY\"}}";
        BootWith(online: true);
        // The dialog lives in the hub and offers a pending reward while the map is on screen.
        MasterUIScene hub = Build<MasterUIScene>(null);
        hub.kCurrSceneName = SceneName.MAP;
        DailyRewardSlotDialog daily = Build<DailyRewardSlotDialog>(hub.transform, typeof(SlotReel), typeof(SlotResultDialog));
        Frames(2);
        // Hidden until the login brings the pending reward.
        Assert.False(daily.IsVisible());

        LogIn();
        Frames(5);
        Assert.True(daily.IsVisible());
        // With a five-day streak, the second spin is enabled and the first is not; the cost label
        // shows the streak in days.
        Assert.True(daily.kButton2.isEnabled);
        Assert.False(daily.kButton1.isEnabled);
        Assert.Equal(Mgr<LocalizationMgr>.inst.StringLookup("DailyRewardButtonDays", new Hashtable { { "days", 5 } }), daily.iSlot2Cost.text);

        daily.BeginSpin2();
        // The spin's reward lifts gold from 200 to 210.
        Assert.True(StepUntil(() => M3Model.instance.GetGold() == 210));
        Frames(100);
        Assert.True(daily.kCloseButton.gameObject.activeSelf);
        daily.Close();
        Frames(5);

        Assert.False(daily.IsVisible());
        // After closing, the reward is gone from the pending list, so it is not offered again, and
        // the gold is saved.
        Assert.Equal("REWARD_DAILY", Form("consumePendingReward")["reward"]);
        Assert.Empty(M3Model.instance.GetPendingRewards());
        Assert.Equal(210, SavedInt("gold"));
    }

    [Fact]
    public void TheFacebookRewardIsGrantedOnlyOnceTheServerConsumedIt_AndAFailureKeepsTheOtherRewardsPending()
    {
        replies["login"] = "{\"session\":\"s1\",\"player\":{\"pendingRewards\":\"REWARD_FACEBOOK,REWARD_DAILY\"}}";
        replies["consumePendingReward"] = "{\"error\":\"ErrorNetworkTimeout\"}";
        BootWith(online: true);
        FacebookReward popup = Build<FacebookReward>(null);
        Frames(2);

        LogIn();
        // No gold at login: the reward is granted only after the server consumes it.
        Assert.Equal(200, M3Model.instance.GetGold());
        Assert.True(StepUntil(() => Called("consumePendingReward") != null && !FacebookReward.open));
        Assert.Equal(200, M3Model.instance.GetGold());
        // After the timeout, only REWARD_DAILY is left pending, no gold was granted and the popup
        // is closed.
        Assert.Equal(new[] { "REWARD_DAILY" }, M3Model.instance.GetPendingRewards());
        Assert.False(popup.gameObject.activeSelf);

        // An empty reply counts as success; reconnecting retries, which credits 20 gold (200 to
        // 220) and opens the popup with that amount.
        replies["consumePendingReward"] = "{}";
        M3Server.inst.CodeAttemptToConnect();
        Assert.True(StepUntil(() => M3Model.instance.GetGold() == 220));
        Assert.True(popup.gameObject.activeSelf);
        Assert.Equal("20", popup.txtReward.text);
        Assert.Equal(220, SavedInt("gold"));
    }
}

/// <summary>A voucher earned in play needs a Facebook login and a store region before the server assigns its code.</summary>
public class EconomyJobTestsVoucher : EconomyJobTestsBase
{
    [Fact]
    public void AnEarnedVoucherAsksForFacebookThenARegionThenShowsAndSavesTheCodeTheServerAssigns()
    {
        replies["login"] = "{\"session\":\"s1\",\"player\":{\"levels\":17}}";  // the code shows from level 17 (15 of 15)
        replies["assignVoucherCode"] = "{\"voucher\":\"VC-7\"}";
        BootWith(online: true);
        LogIn();
        // REWARD_LEVEL_2 earns the voucher; the model holds "UNLOCKED" until the server assigns a
        // code.
        M3Model.instance.GrantReward("REWARD_LEVEL_2");
        Assert.Equal("UNLOCKED", M3Model.instance.GetVoucherCode());
        MasterUIScene.kStartScene = SceneName.VOUCHER;
        MasterUIScene hub = Build<MasterUIScene>(null);
        VoucherScene voucher = Build<VoucherScene>(hub.transform);
        SelectRegionScene regions = Build<SelectRegionScene>(hub.transform, typeof(RegionButton));
        // The region string the Europe button submits is set here for the test.
        regions.kButton_Europe.sMyRegion = "SCEE";
        Frames(5);
        // Without a social login, the page asks for one first.
        Assert.Equal(Text("voucherFacebookRequired"), voucher.txtRegionHdr.text);

        // After the test sign-in, pressing select stores the id and moves the prompt on to the
        // region step.
        FB.SignInForTest("fb-42");
        voucher.OnSelectRegion();
        Assert.True(StepUntil(() => voucher.txtRegionHdr.text == Text("voucherRegionRequired")));
        Assert.Equal("fb-42", M3Model.instance.m_kPlayer.m_facebookId);

        // A second press opens the region page; submitting sends the region and then the code
        // request.
        voucher.OnSelectRegion();
        Assert.Same(regions, hub.GetCurrentPage());
        regions.kButton_Europe.ButtonSelected();
        regions.OnSubmitRegion();
        Assert.True(StepUntil(() => voucher.txtVoucherCode.text == "VC-7"));

        Assert.Same(voucher, hub.GetCurrentPage());
        Assert.Equal("SCEE", Form("setSonyRegion")["region"]);
        Assert.Equal("SCEE", M3Model.instance.GetSonyRegion());
        Assert.True(voucher.txtVoucherCode.gameObject.activeSelf);
        Assert.True(voucher.kWebLinkButton.gameObject.activeSelf);
        // The assigned code is shown with its link button and saved.
        Assert.Equal("VC-7", Saved()["voucher"]);
    }
    [Fact]
    public void WithoutAVoucherThePageShowsLevelProgress_AndACodeTheServerCannotAssignShowsItsErrorAndStaysToBeAssigned()
    {
        // The login already supplies the social id and a region, so only the level gate and the
        // server call remain.
        replies["login"] = "{\"session\":\"s1\",\"player\":{\"levels\":3,\"fb\":\"fb-9\",\"sonyRegion\":\"SCEA\"}}";
        replies["assignVoucherCode"] = "{\"error\":\"ErrorNetworkTimeout\"}";
        BootWith(online: true);
        LogIn();
        MasterUIScene.kStartScene = SceneName.VOUCHER;
        MasterUIScene hub = Build<MasterUIScene>(null);
        VoucherScene voucher = Build<VoucherScene>(hub.transform);
        Frames(5);
        Assert.Equal(Text("voucherLocked"), voucher.txtMain.text);
        // Progress is formatted from current level 3 and maximum 15, passed as floats.
        Assert.Equal(Mgr<LocalizationMgr>.inst.StringLookup("voucherProgress", new Hashtable { { "currLevel", 3f }, { "maxLevel", 15f } }), voucher.txtLevelProgress.text);

        M3Model.instance.GrantReward("REWARD_LEVEL_2");
        // Opening the voucher page after the reward triggers the assign call; its timeout text
        // replaces the main text.
        hub.GoToScene(SceneName.VOUCHER);
        Assert.True(StepUntil(() => Called("assignVoucherCode") != null && voucher.txtMain.text == Text("ErrorNetworkTimeout")));
        // The code stays "UNLOCKED", left to be assigned, and no code label shows.
        Assert.Equal("UNLOCKED", M3Model.instance.GetVoucherCode());
        Assert.False(voucher.txtVoucherCode.gameObject.activeSelf);
    }
}
