/*
 * Boots the game on its shipped config and checks the parsed model: every id one section names
 * must be found in another, raw values must be scaled, split, padded or defaulted as expected, and
 * unknown ids must fall back. Most tests call Boot and then Overlay, which feeds extra JSON
 * through the same ProcessConfig the boot uses, so each patch lands on top of the shipped data
 * instead of replacing it. Two tests prepare saved preferences or a damaged resource folder before
 * Boot, because those inputs are read only while booting.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The config parse of the shipped data, its cross references, conversion rules and fallbacks.</summary>
public class ConfigTests : GameTest
{
    /// <summary>
    /// Read through the singleton on every use, so each test sees the model its own Boot built.
    /// </summary>
    static M3Model Model { get { return M3Model.instance; } }

    /// <summary>Parses more config over the booted one, as the server's overlay does.</summary>
    static void Overlay(string json)
    {
        // The cast assumes the JSON top level is an object; ProcessConfig then merges each section
        // it names into the entries already loaded.
        Model.ProcessConfig((Hashtable)MiniJSON.JsonDecode(json));
    }

    [Fact]
    public void EveryIdTheShippedConfigNamesResolves()
    {
        Boot();
        foreach (M3LevelData level in Model.m_levels.Values)
        {
            // Weekly levels are skipped because their battle list is taken from another level at
            // play time, so their own references need not resolve.
            if (level.bWeekly) continue;   // the weekly slot takes its battle from the week's level (MapScene.OnWeeklyLevel)
            Assert.NotNull(Model.GetMapRegionForLevel(level.iLevel));
            // An empty next marks the end of the chain; any other value has to be a loaded level
            // key.
            Assert.True(level.next == string.Empty || Model.m_levels.ContainsKey(level.next));
            Assert.NotNull(level.kObjective1);
            // Walks the full chain level → battle → sequence → block → enemy type, so one dangling
            // name at any depth fails the test.
            foreach (string battle in level.battle)
                foreach (string sequence in Model.GetBattleByName(battle).sequence)
                    foreach (string block in Model.GetSequenceByName(sequence).blocks)
                        Assert.NotNull(Model.m_blocks[block].GetNPCType());
        }
        // Every hero has a rank entry for each of 1..MAX_RANK, keyed as name plus number
        // ("Warrior1" to "Warrior10"), and each rank's gold item must exist.
        foreach (string hero in new[] { "Warrior", "Ranger", "Worker", "Priest" })
            for (int rank = 1; rank <= M3Model.MAX_RANK; ++rank)
                Assert.NotNull(Model.GetConsumableByName(Model.m_ranks[hero + rank].sGold));
        Assert.True(Model.m_ranks.ContainsKey("Princess1"));
        // A store item needs a resolvable reward only when it has no powerup and a non-empty
        // reward id; the id is the assertion message, so the failing entry is named.
        foreach (M3ConsumableData item in Model.m_consumables.Values)
            Assert.True(item.m_kPowerup != null || string.IsNullOrEmpty(item.m_sReward) || Model.GetReward(item.m_sReward) != null, item.m_sId);
        foreach (M3TypeData type in Model.m_types.Values)
            Assert.True(type.reward == string.Empty || Model.GetReward(type.reward) != null, type.sId);
        foreach (M3TrophyData trophy in Model.m_kTrophyList.Values)
            Assert.True(string.IsNullOrEmpty(trophy.sReward) || Model.GetReward(trophy.sReward) != null, trophy.sId);
        Assert.NotNull(Model.GetChain("chain2"));
        Assert.NotNull(Model.m_cells["0"]);
    }

    [Fact]
    public void LevelsReachTheirRegionsBattlesSequencesBlocksAndEnemyTypes()
    {
        Boot();
        M3LevelData level = Model.GetLevelByName("LEVEL_2");
        Assert.Equal(2, level.iLevel);
        Assert.Equal(1, level.requiredLevel);
        Assert.Equal(1, level.requiredStamina);
        Assert.Equal(20, level.iLimit);
        Assert.Same(Model.GetObjective("OBJ_FAST"), level.kObjective2);
        Assert.Equal("fpcake1", level.fpAttack);
        // REGION_1 ends at level 1 (its lastLevel), so level 2 falls in REGION_2; level 5 lies
        // past every region, which gives null.
        Assert.Same(Model.GetMapRegionById("REGION_2"), Model.GetMapRegionForLevel(2));
        Assert.Same(Model.GetMapRegionById("REGION_1"), Model.GetMapRegionForLevel(1));
        Assert.Equal(1, Model.GetMapRegionById("REGION_1").lastLevel);
        Assert.Null(Model.GetMapRegionForLevel(5));
        Assert.Equal("LEVEL_2", Model.GetLevelByName("LEVEL_1").next);

        M3BattleData battle = Model.GetBattleByName(level.battle[0]);
        Assert.Equal(new[] { "S_2" }, battle.sequence);
        string[] blocks = Model.GetSequenceByName("S_2").blocks;
        // Blocks may repeat: B_WARRIOR appears twice in one sequence.
        Assert.Equal(new[] { "B_START", "B_WARRIOR", "B_ARCHER", "B_WARRIOR", "B_END" }, blocks);
        M3TypeData archer = Model.m_blocks["B_ARCHER"].GetNPCType();
        Assert.Same(Model.m_types["Archer1"], archer);
        // The type's first attack is the same object the model's attack table holds.
        Assert.Same(Model.GetAttack("A_ARROW"), archer.GetAttack(0));
        Assert.Equal(AttackTargetType.ROWONE, archer.GetAttack(0).targets);
        Assert.NotNull(Model.GetReward(Model.m_types["Warrior1"].reward));
    }

    [Fact]
    public void HeroRanksStoreItemsRewardsAndTrophiesReferToEachOther()
    {
        Boot();
        Assert.Equal(10, M3Model.MAX_RANK);
        // GetRank joins the hero with the number, so priest rank 3 is the "Priest3" entry.
        M3Rank rank = Model.GetRank(HeroIndex.HERO_PRIEST, 3);
        Assert.Equal("Priest3", rank.sId);
        Assert.Equal(5, rank.m_heal);
        Assert.Equal(40, rank.iWood);
        Assert.NotNull(Model.GetConsumableByName(rank.sGold));
        // Ranks above MAX_RANK clamp: asking for rank 12 returns the "Priest10" entry.
        Assert.Same(Model.m_ranks["Priest10"], Model.GetRank(HeroIndex.HERO_PRIEST, 12));

        M3ConsumableData smash = Model.GetConsumableByName("CONS01");
        Assert.Same(Model.GetPowerup("P_SMASH"), smash.m_kPowerup);
        Assert.Equal(M3StoreItem.CAT_POWERUP, smash.m_category);
        // The store lists each item under its category, so CONS01 shows on the powerup page.
        Assert.Contains(smash, Model.m_consumableStore[M3StoreItem.CAT_POWERUP]);
        // Hidden items exist in the consumables table but are kept out of the store lists.
        Assert.DoesNotContain(Model.GetConsumableByName("HIDDEN_FPMODE"), Model.m_consumableStore[M3StoreItem.CAT_GOLD]);
        M3ConsumableData refill = Model.GetConsumableByName("STAMINA_REFILL");
        Assert.Equal(M3StoreItem.CAT_STAMINA, refill.m_category);
        Assert.True(refill.m_immediate);
        // The refill's reward carries a stamina of -1 rather than a count, and the item is flagged
        // to apply at once.
        Assert.Equal(-1, Model.GetReward(refill.m_sReward).stamina);

        M3TrophyData trophy = Model.m_kTrophyList["TROPHY_FIRST_WIN"];
        // The trophy manager hands out the same trophy object the model parsed.
        Assert.Same(trophy, Mgr<TrophyMgr>.inst.GetTrophy("TROPHY_FIRST_WIN"));
        Assert.Equal(10, Model.GetReward(trophy.sReward).gold);
        Assert.Equal("less", Model.GetObjective("OBJ_FAST").sType);
        Assert.Equal("total", Model.GetObjective("OBJ_KILL").sType);
    }

    [Fact]
    public void ValuesConvertWithTheirMultipliersAndDefaults()
    {
        Boot();
        // The overlay gives LEVEL_4 only its number, so its other fields take their defaults:
        // stamina 5 and required level 3.
        Overlay("{\"levels\":{\"LEVEL_4\":{\"level\":4}}}");
        Assert.Equal(5, Model.GetLevelById(4).requiredStamina);
        Assert.Equal(3, Model.GetLevelById(4).requiredLevel);
        // GetMatch resolves a match name to a powerup record; the ranges and durations asserted
        // below are the stored values after the parse applies its multipliers.
        M3PowerupData sword = Model.GetMatch("sword3");
        Assert.Equal(HeroIndex.HERO_WARRIOR, sword.hero);
        Assert.True(sword.bAttack);
        Assert.Equal(0, sword.minRange);
        Assert.Equal(6000, sword.maxRange);
        Assert.Equal(500, sword.damageDuration);
        Assert.Equal(100, Model.GetPowerup("four_extra").extraTurn);
        Assert.True(Model.GetMatch("five1").bSkip);
        Assert.Equal(2000, Model.GetAttack("A_MELEE").dmgMaxRange);
        Assert.Equal(3, Model.GetAttack("A_MELEE").dmgMinAmount);
        Assert.Equal(5, Model.GetAttack("A_MELEE").dmgMaxAmount);
        M3TypeData warrior = Model.m_types["Warrior1"];
        Assert.Equal(1000, warrior.width);
        Assert.Equal(0.5f, warrior.speed);
        // A type without its own blocking range gets the NPC default, while the "start" type gets
        // BLOCKING_NONE.
        Assert.Equal(M3TypeData.NPC_BLOCKING_RANGE, warrior.blockingRange);
        Assert.Equal(M3TypeData.BLOCKING_NONE, Model.m_types["start"].blockingRange);
        Assert.Equal(1f, Model.m_blocks["B_START"].duration);
        Assert.Equal(99, Model.GetGoldStoreItemById("GOLD_100").m_cost);
        Assert.Equal(0.5f, Model.m_woodPenaltyLoss);
        // The type of GetData's default picks the conversion: "2" comes back as a string and
        // HeroReviveAmount as the int 10.
        Assert.Equal("2", Model.GetData("NPCCloseLimit", "none"));
        Assert.Equal(10, Model.GetData("HeroReviveAmount", 0));
        Assert.Equal(7, Model.GetData("NUM_ROWS", 7));
    }

    [Fact]
    public void ListsSplitOnTheirSeparatorsAndArePaddedOrTrimmed()
    {
        Boot();
        // Sequences and battle lists split on ';' with each name trimmed, so " B_START ; B_END"
        // gives two clean names; setupHealth and grid split on ','.
        Overlay("{\"sequences\":{\"S_3\":\" B_START ; B_END\"},\"battles\":{\"BATTLE_3\":{\"sequence\":\"S_1;S_3\"}},"
            + "\"levels\":{\"LEVEL_2\":{\"battle\":\"BATTLE_1;BATTLE_3\",\"setupHealth\":\"10,x\",\"grid\":\"0,0\"}}}");
        Assert.Equal(new[] { "B_START", "B_END" }, Model.GetSequenceByName("S_3").blocks);
        Assert.Equal(new[] { "S_1", "S_3" }, Model.GetBattleByName("BATTLE_3").sequence);
        Assert.Equal(new[] { "BATTLE_1", "BATTLE_3" }, Model.GetLevelByName("LEVEL_2").battle);
        // "10,x" keeps 10, turns the unreadable "x" into 25, and pads to four entries with 25:
        // {10, 25, 25, 25}.
        Assert.Equal(new[] { 10, 25, 25, 25 }, Model.GetLevelByName("LEVEL_2").setupHealth);
        Assert.Equal(new[] { "0", "0" }, Model.GetLevelByName("LEVEL_2").tileBackings);
    }

    [Fact]
    public void AnOverlayPatchesTheKeysItNamesAndKeepsTheRest()
    {
        Boot();
        // Each patch names one field; the asserts check that the field changed and that sibling
        // fields from the shipped data (battle list, powerup, max health) survived.
        Overlay("{\"levels\":{\"LEVEL_2\":{\"stamina\":3}},\"store_items\":{\"CONS01\":{\"cost\":12}},"
            + "\"rank\":{\"Warrior2\":{\"damage\":40}}}");
        Assert.Equal(3, Model.GetLevelByName("LEVEL_2").requiredStamina);
        Assert.Equal(new[] { "BATTLE_2" }, Model.GetLevelByName("LEVEL_2").battle);
        Assert.Equal(12, Model.GetConsumableByName("CONS01").m_cost);
        Assert.Same(Model.GetPowerup("P_SMASH"), Model.GetConsumableByName("CONS01").m_kPowerup);
        Assert.Equal(40, Model.GetRank(HeroIndex.HERO_WARRIOR, 2).m_damage);
        Assert.Equal(70, Model.GetRank(HeroIndex.HERO_WARRIOR, 2).iMaxHealth);
    }

    [Fact]
    public void AnEntryPatchedByAnOverlayIsNotListedTwice()
    {
        Boot();
        // The first overlay adds LEVEL_3 as a bonus level and the second only patches its stamina;
        // if a patch re-listed the entry, the bonus count below would be 2, not 1.
        Overlay("{\"levels\":{\"LEVEL_3\":{\"level\":3,\"type\":\"bonus\",\"battle\":\"BATTLE_1\"}}}");
        Overlay("{\"levels\":{\"LEVEL_3\":{\"stamina\":2}},\"types\":{\"Warrior1\":{\"attacks\":\"A_MELEE\"}}}");
        Model.m_kPlayer.SetStars(3, new[] { true, false, false });
        Assert.Equal(1, Model.GetBonusLevelsCompleted());
        // The types patch replaces Warrior1's attack list, so GetAttack returns A_MELEE even for
        // the argument 5000.
        Assert.Same(Model.GetAttack("A_MELEE"), Model.m_types["Warrior1"].GetAttack(5000));
    }

    [Fact]
    public void UnknownIdsAreSkippedOrFallBackAsTheCodeSays()
    {
        Boot();
        // Each id here is unknown in one section (attacks, defense, block type, store powerup),
        // alongside the unreadable slot "left" and category "junk".
        Overlay("{\"types\":{\"T_X\":{\"attacks\":\"NOPE,A_ARROW\",\"defense\":\"NOPE\",\"health\":5,\"fly\":1}},"
            + "\"blocks\":{\"B_BAD\":{\"type\":\"NOPE\"},\"B_X\":{\"type\":\"T_X\",\"slot\":\"left\"}},"
            + "\"store_items\":{\"CONS09\":{\"powerup\":\"NOPE\",\"category\":\"junk\"}}}");
        // The unknown "NOPE" is dropped from the attack list, so A_ARROW moves to index 0.
        Assert.Same(Model.GetAttack("A_ARROW"), Model.m_types["T_X"].GetAttack(0));
        Assert.Null(Model.m_types["T_X"].onDamage);
        // A block with an unknown type is not stored at all, whereas the type and store item keep
        // their entries with a null reference.
        Assert.False(Model.m_blocks.ContainsKey("B_BAD"));
        Assert.Equal(0, Model.m_blocks["B_X"].slot);
        Assert.Null(Model.GetConsumableByName("CONS09").m_kPowerup);
        Assert.Equal(M3StoreItem.CAT_NONE, Model.GetConsumableByName("CONS09").m_category);
        // Lookup by name falls back to LEVEL_1 for an unknown name; lookup by number returns null.
        Assert.Same(Model.GetLevelByName("LEVEL_1"), Model.GetLevelByName("LEVEL_99"));
        Assert.Null(Model.GetLevelById(99));
        Assert.Null(Model.GetReward("NOPE"));
        Assert.Null(Model.GetChain("chain9"));
        Assert.Same(Model.GetPowerup("tocake"), Model.GetMatch("tocake"));
        // The first-time handler counts an unknown id as completed, while the known FIRST_DEATH is
        // not yet done.
        Assert.True(Model.GetFirstTimeHandler().IsCompleted("NOPE"));
        Assert.False(Model.GetFirstTimeHandler().IsCompleted("FIRST_DEATH"));
        Assert.False(Model.IsContentAllowed("NOPE"));
        Assert.True(Model.IsContentAllowed("CANADA"));
    }

    [Fact]
    public void TheStoredServerOverlayAndReleaseApplyAtBootAndADamagedOneIsIgnored()
    {
        // The delta is stored encrypted under M3Server.DELTA_KEY in "0.delta", and a release name
        // sits in "0.release"; both are read only during Boot, so they are set before it.
        PlayerPrefs.SetString("0.delta", DordaZoCrypto.Encrypt(
            "{\"data\":{\"startingGold\":500},\"content\":{\"later\":2},\"levels\":{\"LEVEL_1\":{\"stamina\":2}}}", M3Server.DELTA_KEY));
        PlayerPrefs.SetString("0.release", "LATER");
        PlayerPrefs.Save();
        Boot();
        // The delta's data section sets starting gold to 500 and its content section sets the
        // content level to 2; the "LATER" release raises MAX_RANK from 10 to 14.
        Assert.Equal(500, Model.GetGold());
        Assert.Equal(2, Model.GetLevelByName("LEVEL_1").requiredStamina);
        Assert.Equal(2, Model.m_iContentLevel);
        Assert.Equal(14, M3Model.MAX_RANK);

        // Resets host, coroutines and preferences, so the second Boot sees nothing but the damaged
        // values.
        Host.Reset();
        GameCoroutineMgr.inst.Clear();
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetString("0.delta", "damaged!");
        PlayerPrefs.SetString("0.release", "nope");
        PlayerPrefs.Save();
        // An undecryptable delta and an unknown release are ignored: boot still finishes with the
        // shipped 200 gold, stamina 1, content level 0 and MAX_RANK 10.
        Assert.True(Boot().ready);
        Assert.Equal(200, Model.GetGold());
        Assert.Equal(1, Model.GetLevelByName("LEVEL_1").requiredStamina);
        Assert.Equal(0, Model.m_iContentLevel);
        Assert.Equal(10, M3Model.MAX_RANK);
    }

    [Fact]
    public void TextKeysFallBackToTheFamilyKeyAndTheLocalizationSectionAddsKeys()
    {
        Boot();
        // OBJ_NEW gives no text keys and Warrior3 only a base, so their keys are built from the
        // stat name and the base family; the localization section carries two languages.
        Overlay("{\"objectives\":{\"OBJ_NEW\":{\"stat\":\"level_kill\"}},\"types\":{\"Warrior3\":{\"base\":\"Warrior\"}},"
            + "\"localization\":{\"English\":{\"NEW_KEY\":\"New text\"},\"French\":{\"FR_KEY\":\"Texte\"}}}");
        // The shipped OBJ_KILL's locked text equals its id, while OBJ_NEW builds "OBJ_" plus its
        // stat, and its title adds "Title".
        Assert.Equal("OBJ_KILL", Model.GetObjective("OBJ_KILL").sLockedText);
        Assert.Equal("OBJ_level_kill", Model.GetObjective("OBJ_NEW").sLockedText);
        Assert.Equal("OBJ_level_killTitle", Model.GetObjective("OBJ_NEW").sTitleText);
        // Name and description keys put "NPC_" and "NPCDesc_" before the family, which Warrior1
        // and Warrior3 (base Warrior) share.
        Assert.Equal("NPC_Warrior", Model.m_types["Warrior1"].sName);
        Assert.Equal("NPCDesc_Warrior", Model.m_types["Warrior3"].sDesc);
        // Only the English section's keys reach the lookup; FR_KEY from the French section is
        // absent.
        Assert.Equal("New text", Mgr<LocalizationMgr>.inst.StringLookup("NEW_KEY"));
        Assert.False(Mgr<LocalizationMgr>.inst.HasKey("FR_KEY"));
    }

    [Fact]
    public void AMissingOrUnreadableConfigLeavesTheModelNotReadyShowsTheErrorSceneAndTheBootGoesOn()
    {
        // Copies the shipped resources into a scratch folder so combat.txt can be corrupted or
        // deleted without touching the originals; Resources.root points there until the finally
        // block restores it.
        string folder = Path.Combine(dataPath, "Resources"), shipped = Resources.root;
        Directory.CreateDirectory(folder);
        foreach (string file in Directory.GetFiles(shipped)) File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        Resources.root = folder;
        try
        {
            // Two cases: a combat.txt that is not valid JSON, and a missing one, signalled by
            // null.
            foreach (string text in new[] { "{ not json", null })
            {
                Host.Reset();
                GameCoroutineMgr.inst.Clear();
                if (text == null) File.Delete(Path.Combine(folder, "combat.txt"));
                else File.WriteAllText(Path.Combine(folder, "combat.txt"), text);
                // Boot must still report ready, and the two frames let the scene switch happen;
                // the log is captured so the check below can show no exception escaped.
                string log = Log(() => { Assert.True(Boot().ready); Frames(2); });
                Assert.False(Model.IsReady());
                Assert.False(Model.IsLoaded());
                // The player is told in the error scene, and the server client comes up offline.
                Assert.Equal("SceneError", Application.loadedLevelName);
                Assert.Equal(ErrorDialogCategory.GENERAL, ErrorScene.m_category);
                Assert.Equal("Error", ErrorScene.m_sTitle);
                Assert.Equal("The game data could not be read.", ErrorScene.m_sMain);
                // The server client still reaches its ready state although the model never loaded.
                Assert.True(M3Server.inst.IsReady());
                Assert.DoesNotContain("Exception", log);
            }
        }
        finally { Resources.root = shipped; }
    }
}
