/*
 * Boots the game, changes progress through the model and saves it by the routes the game uses:
 * ForceSave, SaveIfDirty or quit. It then reboots to check what comes back. Other tests write an
 * encrypted record straight into PlayerPrefs under the player id TESTER to see which records are
 * restored and which are skipped.
 */
using UnityEngine;
using Xunit;

/// <summary>Saving a player as the game does and finding the progress again on the next boot.</summary>
public class SaveRestoreTests : GameTest
{
    static M3Model Model { get { return M3Model.instance; } }
    static M3PlayerData Player { get { return M3Model.instance.m_kPlayer; } }

    /// <summary>Stores the text as the player record of player id TESTER.</summary>
    static void StoreRecord(string stored)
    {
        // The record key contains the player id, so both keys must name the same player.
        PlayerPrefs.SetString("1.player", "TESTER");
        PlayerPrefs.SetString("1.saveTESTER", stored);
        PlayerPrefs.Save();
    }

    static string Encrypted(string json) { return DordaZoCrypto.Encrypt(json, M3PlayerData.KEY); }

    [Fact]
    public void ProgressTheGameSavesComesBackOnTheNextBoot()
    {
        Boot();
        string id = Player.m_playerId;
        // After the restart, gold is 200 + 55 = 255 and stamina is 10 − 3 = 7.
        Model.AddGold(55);
        Model.AddWood(30);
        Assert.True(Model.IncrementHeroRank(HeroIndex.HERO_RANGER, false));
        Player.UnlockLevel(1);
        Player.SetStars(1, new[] { true, true, false });
        Model.AddStars(2);
        Assert.True(Model.UnlockNextMapRegion());
        Model.ConsumeStamina(3);
        // The stamina time is compared as Unix seconds, so sub-second precision is ignored.
        int staminaTime = TimeUtils.UTCDateTimeToUnixTimestamp(Player.m_staminaTime);
        Player.ForceSave();

        Reboot();
        Assert.Equal(id, Player.m_playerId);
        Assert.Equal(255, Model.GetGold());
        Assert.Equal(10f, Model.GetWood());
        Assert.Equal(2, Model.GetHeroRank(HeroIndex.HERO_RANGER));
        Assert.Equal(1, Model.GetUnlockedLevels());
        Assert.Equal(new[] { true, true, false }, Model.GetPlayerStars(1));
        Assert.Equal(2, Model.GetTotalStars());
        Assert.Equal(2, Player.m_iRegions);
        Assert.Equal(7, Model.GetStamina());
        Assert.Equal(staminaTime, TimeUtils.UTCDateTimeToUnixTimestamp(Player.m_staminaTime));
    }

    [Fact]
    public void AChangeMarkedDirtyIsKeptOnlyOnceSaveIfDirtyRunsOrTheGameQuits()
    {
        Boot();
        // With neither SaveIfDirty nor quit, the change is lost and gold is back to 200.
        Model.AddGold(5);
        Reboot();
        Assert.Equal(200, Model.GetGold());

        Model.AddGold(5);
        Model.SaveIfDirty();
        Reboot();
        Assert.Equal(205, Model.GetGold());

        Model.AddGold(5);
        // Quitting saves the dirty change: 205 + 5 = 210 after the restart.
        Application.Quit();
        Reboot();
        Assert.Equal(210, Model.GetGold());
    }

    [Fact]
    public void ConsumablesStatsTrophiesAndFirstTimeEventsComeBack()
    {
        Boot();
        // Using CONS01's single copy leaves a count of 0, but it stays unlocked.
        Assert.True(Player.UseConsumable(Model.GetConsumableByName("CONS01")));
        Model.IncrementStat("kill", string.Empty, 5);
        Model.GetFirstTimeHandler().Completed("FIRST_DEATH");
        Player.ForceSave();

        Reboot();
        Assert.True(Model.IsConsumableUnlocked("CONS01"));
        Assert.Equal(0, Model.GetConsumableByName("CONS01").GetCount());
        Assert.Equal(1, Model.GetConsumableByName("CONS02").GetCount());
        Assert.False(Model.IsConsumableUnlocked("STAMINA_REFILL"));
        Assert.Equal(5, Model.m_kStats.GetStat("kill"));
        Assert.True(Model.m_kTrophyList["TROPHY_KILLER"].bUnlocked);
        Assert.True(Model.GetFirstTimeHandler().IsCompleted("FIRST_DEATH"));
        Assert.False(Model.GetFirstTimeHandler().IsCompleted("FIRST_Warrior"));
    }

    [Fact]
    public void ATrophyRewardIsGrantedOnceAndTheTrophyStaysUnlockedAfterARestart()
    {
        Boot();
        // The reward raises gold from 200 to 210; after the restart the trophy is already
        // unlocked, so a second check grants nothing.
        Mgr<TrophyMgr>.inst.CheckTrophies("LEVEL_1", 999);
        Assert.Equal(210, Model.GetGold());

        Reboot();
        Assert.True(Model.m_kTrophyList["TROPHY_FIRST_WIN"].bUnlocked);
        Mgr<TrophyMgr>.inst.CheckTrophies("LEVEL_1", 999);
        Assert.Equal(210, Model.GetGold());
    }

    [Fact]
    public void OfflineEventsAndAPendingPurchaseComeBackFromTheOfflineRecord()
    {
        Boot();
        Model.AddOfflineEvent("chest", false, false);
        Assert.True(Player.AddPendingPurchase("receipt"));

        Reboot();
        // The offline event comes back serialized as its name and a flag.
        Assert.Equal("chest,0", Player.SerializeOffline());
        Assert.Equal("receipt", Player.GetPendingPurchase());
    }

    [Fact]
    public void ResetPlayerDropsTheRecordAndStartsANewPlayer()
    {
        Boot();
        string id = Player.m_playerId;
        Model.AddGold(50);
        Player.ForceSave();

        // A new id and the default gold appear at once and again after the restart.
        Player.ResetPlayer();
        Assert.NotEqual(id, Player.m_playerId);
        Assert.Equal(200, Model.GetGold());
        Reboot();
        Assert.NotEqual(id, Player.m_playerId);
        Assert.Equal(200, Model.GetGold());
    }

    [Fact]
    public void ARecordUnderTheSaveKeyIsRestoredOverTheDefaultSave()
    {
        // The rank "3" applies to the first hero only, giving 3,1,1,1; stamina is absent from the
        // record, so it stays at 10.
        StoreRecord(Encrypted("{\"version\":1,\"gold\":321,\"rank\":\"3\",\"lastLevel\":\"LEVEL_2\"}"));
        Boot();
        Assert.Equal("TESTER", Player.m_playerId);
        Assert.Equal(321, Model.GetGold());
        Assert.Equal(new[] { 3, 1, 1, 1 }, Player.m_aHeroRank);
        Assert.Equal("LEVEL_2", Player.GetLastLevel());
        Assert.Equal(10, Model.GetStamina());
    }

    [Fact]
    public void ARecordOfAnotherVersionIsSkipped()
    {
        // A version other than 1 is skipped, so the defaults stay.
        StoreRecord(Encrypted("{\"version\":2,\"gold\":321}"));
        Boot();
        Assert.Equal(1, Player.m_version);
        Assert.Equal(200, Model.GetGold());
    }

    [Fact]
    public void ADamagedWrongKeyOrNonObjectRecordDoesNotStopTheBootAndIsReplacedOnTheNextSave()
    {
        // Three bad records: text that is not base64, a record encrypted with another key, and a
        // JSON array instead of an object.
        foreach (string stored in new[] { "not base64 at all!", DordaZoCrypto.Encrypt("{\"gold\":321}", "ANOTHER_KEY"), Encrypted("[321]") })
        {
            // The host and PlayerPrefs are cleared on each pass so that one bad record cannot
            // carry over into the next.
            Host.Reset();
            PlayerPrefs.DeleteAll();
            StoreRecord(stored);
            Reboot();
            Assert.True(Model.IsLoaded());
            Assert.Equal(200, Model.GetGold());

            // The save replaces the bad record: 200 + 1 = 201 comes back.
            Model.AddGold(1);
            Player.ForceSave();
            Reboot();
            Assert.Equal(201, Model.GetGold());
        }
    }

    [Fact]
    public void UnreadableValuesInARecordKeepTheirDefaults()
    {
        // Gold given as text and a fractional stamina keep their defaults of 200 and 10; wood 40
        // is taken; the unknown NOPE entry is skipped while CONS02:4 applies.
        StoreRecord(Encrypted("{\"version\":1,\"gold\":\"lots\",\"stamina\":2.5,\"wood\":40,\"consumables\":\"NOPE:3,CONS02:4\"}"));
        Boot();
        Assert.Equal(200, Model.GetGold());
        Assert.Equal(10, Model.GetStamina());
        Assert.Equal(40f, Model.GetWood());
        Assert.Equal(4, Model.GetConsumableByName("CONS02").GetCount());
    }
}
