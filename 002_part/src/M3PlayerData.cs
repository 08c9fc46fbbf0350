/*
 * Holds one player's progress and currencies and keeps them in the platform archive. Save packs
 * the fields into a hash under fixed keys, encodes it as JSON, encrypts it with KEY and writes it
 * to the Player slot under "save" plus the player id. LoadLocal reads and decrypts that string,
 * and Restore applies the decoded table key by key. Offline events and a pending purchase go to
 * their own slot through SaveOffline, and total stats go through SaveStats. Saving does nothing
 * until LoadLocal has run once, and most mutators only mark the data dirty so that SaveIfDirty
 * writes it later.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CyvoRa;

/// <summary>
/// Shared player state for the match-3 game, read and changed through M3Model.instance; many
/// methods both change this object and call into the model's trophies, quests, consumables and map
/// regions.
/// </summary>
[Serializable]
public class M3PlayerData
{
	/// <summary>
	/// Passed to DordaZoCrypto for every encrypt and decrypt here, so changing it makes saves
	/// written with the old value unreadable.
	/// </summary>
	[NonSerialized] public static string KEY = "REPLACE_WITH_SAVE_KEY";
	[NonSerialized] public static int NUM_DAILY_QUESTS = 1;
	/// <summary>
	/// Stars per level; level n owns bits n*NUM_STARS to n*NUM_STARS+NUM_STARS-1 in m_levelStars.
	/// </summary>
	[NonSerialized] public static int NUM_STARS = 3;
	/// <summary>
	/// Size of the m_unlockedBridges bit set created in ClearPlayer.
	/// </summary>
	[NonSerialized] public static int NUM_BRIDGES = 32;

	[NonSerialized] public static int SECRET_LENGTH = 16;
	[NonSerialized] public static int USER_LENGTH = 16;
	[NonSerialized] public static int SQUID_LENGTH = 16;
	/// <summary>
	/// Sentinel for m_maxStamina or m_staminaFree; either one equal to -1 makes HasStamina true
	/// whatever m_stamina is.
	/// </summary>
	[NonSerialized] public static int UNLIMITED_STAMINA = -1;
	[NonSerialized] public static int UNLOCKED_NONE;

	#region Authentication

	/// <summary>
	///    A unique ID for the player on the online server.
	/// </summary>
	public string m_playerId;

	/// <summary>
	///    The Facebook ID of a connected FB player
	/// </summary>
	public string m_facebookId;

	/// <summary>
	///    The online ID of a connected PSN player
	/// </summary>
	public string m_psnId;

	/// <summary>
	///    The version of the game this data was initially created on.
	/// </summary>
	public int m_version;

	/// <summary>
	/// Cached for game code to use
	/// </summary>
	public string m_sonyRegion;

	#endregion

	#region Bridge Team

	/// <summary>
	/// Set only by LoadLocal and never cleared; while false, Save, SaveOffline and SaveStats return
	/// without writing.
	/// </summary>
	private bool m_loaded;
	/// <summary>
	/// Consumables the player has unlocked; these entries are the model's own objects from
	/// GetConsumableByName, so their counts and flags are shared with the model.
	/// </summary>
	public List<M3ConsumableData> m_aConsumables;
	/// <summary>
	/// Store item id to times bought; only items with a purchase limit are counted here.
	/// </summary>
	public Dictionary<string, int> m_aPurchases;
	public Dictionary<string, M3BridgeTeam> m_aBridgeTeam;
	/// <summary>
	/// One bit per bridge index, written as hex under "bridges".
	/// </summary>
	public GameBits m_unlockedBridges;
	public int m_iLevels;
	public int m_iRegions;
	public string m_nextLevel; // For continue button in map scene
	public string m_lastLevel; // For opening the map
	/// <summary>
	/// Three bits per level in level order; ClearPlayer sizes it to 160 levels, so levels 0 to 159
	/// fit.
	/// </summary>
	public GameBits m_levelStars;
	public int m_totalStars;
	public GameBits m_trophies;
	/// <summary>
	/// Current stamina; HasStamina and ConsumeStamina compare it against a cost and m_maxStamina.
	/// </summary>
	public int m_stamina;
	public int m_maxStamina;
	public int m_staminaFree;
	/// <summary>
	/// Start of the current stamina cycle in UTC, set when stamina drops from full;
	/// DateTime.MaxValue after ClearPlayer.
	/// </summary>
	public DateTime m_staminaTime;
	public float m_staminaVita;
	/// <summary>
	/// While this rental is active, stamina is neither checked nor consumed.
	/// </summary>
	public M3Rental m_rentalStamina;
	public int m_iConsecutiveDays;
	/// <summary>
	/// Comma-separated reward ids from Restore; empty array when there are none.
	/// </summary>
	public string[] m_aPendingRewards;
	public string m_support;
	public int m_boostHealth;
	public int m_boostHealthPercent;
	public int m_boostDamage;
	public int m_boostDamagePercent;
	public int m_boostDiamond;
	public int m_boostCake;
	public int m_boostGems;
	public int m_boostRevive;
	public M3Rental m_rentalHealth;
	public M3Rental m_rentalDamage;
	public M3Rental m_rentalDiamond;
	public M3Rental m_rentalCake;
	public M3Rental m_rentalGems;
	public M3Rental m_rentalRevive;

	#endregion

	#region Heroes

	/// <summary>
	/// Rank per hero, indexed by HeroIndex cast to int; four entries.
	/// </summary>
	public int[] m_aHeroRank;
	public int[] m_aHeroGender; // un/defined
	/// <summary>
	/// Sum of the model's rank points for all four heroes, recomputed by CalculateRankPoints.
	/// </summary>
	public int m_iRankPoints;
	public int m_magic;
	public int m_maxMagic;
	public int m_stone;
	public int m_wood;
	public int m_startingCake; // cake at the beginning of the level

	public int m_fpAttacks;
	public string m_sFPAttack;
	public int m_gold;
	public int m_xp;
	public string m_voucher;
	public int m_keys;
	public HashSet<string> m_unlocked;
	public HashSet<string> m_items;
	public HashSet<string> m_completedCollections;

	#endregion

	#region Stats

	/// <summary>
	/// Total stats, saved in the Stats slot and used for trophy checks.
	/// </summary>
	protected GameStatsHandler m_kStats;
	/// <summary>
	/// Daily stats used only by CheckDailyQuests; Restore skips the "dailyStats" key.
	/// </summary>
	protected GameStatsHandler m_kDailyStats;
	protected GameStatsHandler m_kWeeklyStats;
	public string[] m_aDailyQuests;

	/// <summary>
	/// The list of offline events that has been already processed by the server.
	/// </summary>
	public StringBuilder m_sOfflinePrevious;
	/// <summary>
	/// Events recorded since the last SerializeOffline; that call moves them into
	/// m_sOfflinePrevious.
	/// </summary>
	public List<string> m_aOffline;

	/// <summary>
	/// If a purchase returns COMPLETE but we fail to store the receipt, save it for next time.
	/// </summary>
	public string m_sPendingPurchases;

	#endregion

	#region Current Level

	/// <summary>
	/// Per-level counters; ClearLevel resets them at the start of each level.
	/// </summary>
	public int m_levelDamage;
	public int m_levelWood;
	public int m_levelRewardWood;
	public int m_levelStone;
	/// <summary>
	/// Starts each level at m_startingCake, not at zero.
	/// </summary>
	public int m_levelCake;
	public int m_levelXP;
	public int m_levelFP;
	/// <summary>
	/// Star bits from the last SetStars call, stored as given.
	/// </summary>
	public bool[] m_currentStars;
	/// <summary>
	/// True when the level's first star bit is unset, so the player has not yet earned a star
	/// there.
	/// </summary>
	public bool m_currentLevelFirst;
	public int m_levelBonusHealth;
	public int m_levelBonusDamage;
	public int m_levelBonusDiamond;
	public int m_levelBonusCake;
	public int m_levelBonusGems;
	public int m_levelBonusRevive;

	#endregion

	// level for the current week
	public string m_weeklyLevel;
	public int m_weeklyWins;

	// High Score
	public int m_hsAll;
	public int m_hsW0;
	public int m_hsW1;
	public int m_hsM0;
	public int m_hsM1;
	public string m_hsWeek;
	public string m_hsMonth;

	/// <summary>
	/// Vita time values are saved and restored here; VitaTimeDelta runs after every Restore but
	/// does nothing in this class.
	/// </summary>
	public int m_vitaEpoch = 0;
	public float m_vitaRealtime = 0;
	public int m_vitaDelta = 0;

	public bool m_bWinner = false;
	public bool m_bMoveChars = false;

	/// <summary>
	/// Set by SetDirty and cleared only at the end of a successful Save.
	/// </summary>
	protected bool m_bDirty;

	/// <summary>
	/// Keeps the three stats handlers, then resets every other field through ClearPlayer;
	/// m_playerId is set here and not in ClearPlayer, so it survives later resets.
	/// </summary>
	public M3PlayerData( GameStatsHandler kStats, GameStatsHandler kDailyStats, GameStatsHandler kWeeklyStats )
	{
		m_kStats = kStats;
		m_kDailyStats = kDailyStats;
		m_kWeeklyStats = kWeeklyStats;
		m_playerId = string.Empty;
		// Called from the constructor, so an override runs before any subclass constructor body.
		ClearPlayer();
	}

	/// <summary>
	/// Puts every field back to a new player's defaults and replaces all collections with new empty
	/// ones; the player id and m_loaded are left as they are.
	/// </summary>
	public virtual void ClearPlayer()
	{
		m_bDirty = false;
		m_aDailyQuests = new string[0];
		// 160 levels times NUM_STARS gives 480 bits.
		m_levelStars = new GameBits( 160 * NUM_STARS );
		m_totalStars = 0;
		m_trophies = new GameBits( 64 );

		m_version = 0;
		m_unlockedBridges = new GameBits( NUM_BRIDGES );
		m_facebookId = string.Empty;
		m_psnId = string.Empty;
		m_sonyRegion = string.Empty;
		m_support = string.Empty;
		m_iConsecutiveDays = 1;
		m_aPendingRewards = new string[0];
		m_iLevels = 1;
		m_iRegions = 1;
		m_sFPAttack = "fpcake1";
		m_nextLevel = "LEVEL_1";
		m_lastLevel = "LEVEL_1";
		m_weeklyWins = 0;
		m_weeklyLevel = string.Empty;
		m_unlocked = new HashSet<string>();
		m_items = new HashSet<string>();
		m_completedCollections = new HashSet<string>();
		m_aConsumables = new List<M3ConsumableData>();
		m_aPurchases = new Dictionary<string, int>();
		m_aBridgeTeam = new Dictionary<string, M3BridgeTeam>();
		m_sOfflinePrevious = new StringBuilder( 1000 );
		m_aOffline = new List<string>();
		m_sPendingPurchases = string.Empty;

		m_startingCake = 0;
		m_fpAttacks = 0;
		m_magic = 0;
		m_maxMagic = 100;
		m_wood = 0;
		m_stone = 0;
		m_xp = 0;
		m_levelXP = 0;
		m_levelDamage = 0;
		m_voucher = string.Empty;
		m_gold = 0;
		m_keys = 0;
		// Defaults of 6 stamina and 6 max; Init later replaces both with the configured starting
		// value.
		m_stamina = 6;
		m_maxStamina = 6;
		m_staminaFree = 0;
		// MaxValue means no stamina cycle has started yet.
		m_staminaTime = DateTime.MaxValue;
		m_rentalStamina = new M3Rental( 0, 0, 0 );
		m_boostHealth = 0;
		m_boostHealthPercent = 0;
		m_boostDamage = 0;
		m_boostDamagePercent = 0;
		m_boostDiamond = 0;
		m_boostCake = 0;
		m_boostGems = 0;
		m_boostRevive = 0;
		m_rentalHealth = new M3Rental( 0, 0, 0 );
		m_rentalDamage = new M3Rental( 0, 0, 0 );
		m_rentalDiamond = new M3Rental( 0, 0, 0 );
		m_rentalCake = new M3Rental( 0, 0, 0 );
		m_rentalGems = new M3Rental( 0, 0, 0 );
		m_rentalRevive = new M3Rental( 0, 0, 0 );
		m_aHeroRank = new int[4] { 1, 1, 1, 1 };
		// Stored directly rather than computed through CalculateRankPoints; it is recomputed once
		// a rank is set or restored.
		m_iRankPoints = 4;
		m_aHeroGender = new int[4] { 0, 0, 0, 0 };

		m_hsWeek = string.Empty;
		m_hsMonth = string.Empty;
		m_hsAll = 0;
		m_hsW0 = 0;
		m_hsW1 = 0;
		m_hsM0 = 0;
		m_hsM1 = 0;
		// UpdateHighScore is an empty hook in this class, so this call changes nothing unless a
		// subclass overrides it.
		UpdateHighScore( 0 );
		m_vitaEpoch = 0;
		m_vitaRealtime = 0;
		m_vitaDelta = 0;
	}

	public virtual void SaveAccountId( string accountId )
	{
		DebugInternal.LogWarning( "AccountId updated: " + accountId );
		// Written straight to the Player slot and flushed at once; "account" is not one of the
		// keys in the encrypted save.
		Mgr<ArchiveMgr>.inst.platform.SetString( ( int )ArchiveMgr.Slots.Player, "account", accountId );
		Mgr<ArchiveMgr>.inst.platform.Save();
	}

	/// <summary>
	///    Creates a random id for a new player.
	/// </summary>
	protected virtual void CreateUserId()
	{
		// Tracks whether any of the three values were created, so the archive is flushed at most
		// once and only when something changed.
		var isDirty = false;

		// Build the player's secret key:
		var secret = Mgr<ArchiveMgr>.inst.platform.GetString( ( int )ArchiveMgr.Slots.Player, "secret", string.Empty );
		// An existing secret is kept; a new one is generated only when the key is missing or
		// empty.
		if( secret == string.Empty )
		{
			secret = GameModel.GenerateSession( SECRET_LENGTH );
			Mgr<ArchiveMgr>.inst.platform.SetString( ( int )ArchiveMgr.Slots.Player, "secret", secret );
			isDirty = true;
		}

		// Build the player's ID:
		m_playerId = Mgr<ArchiveMgr>.inst.platform.GetString( ( int )ArchiveMgr.Slots.Player, "player", string.Empty );
		// The id read here becomes part of the save key used by Save and LoadLocal, so a new id
		// points at a different save entry.
		if( m_playerId == string.Empty )
		{
			m_playerId = GameModel.GenerateSession( USER_LENGTH );
			Mgr<ArchiveMgr>.inst.platform.SetString( ( int )ArchiveMgr.Slots.Player, "player", m_playerId );
			isDirty = true;
		}

		var squid = Mgr<ArchiveMgr>.inst.platform.GetString( ( int )ArchiveMgr.Slots.Player, "squid", string.Empty );
		if( squid == string.Empty )
		{
			squid = GameModel.GenerateSession( SQUID_LENGTH );
			Mgr<ArchiveMgr>.inst.platform.SetString( ( int )ArchiveMgr.Slots.Player, "squid", squid );
			isDirty = true;
		}

		// Nothing is flushed when all three values were already stored.
		if( isDirty )
			Mgr<ArchiveMgr>.inst.platform.Save();
	}

	#region Save & Restore

	public virtual void SetDirty()
	{
		m_bDirty = true;
	}

	public virtual void SaveIfDirty()
	{
		// The first-time handler's own dirty flag also triggers a save, because its data goes into
		// the same "firsttime" entry.
		if( m_bDirty || ( ( GameModel )M3Model.instance ).GetFirstTimeHandler().IsDirty() )
			Save();
	}

	public virtual void ForceSave()
	{
		Save();
	}

	/// <summary>
	/// Save your local game progress in the local file system, or wherever you want for this platform.
	/// </summary>
	protected virtual void Save()
	{
		// Stops an empty, freshly cleared object from overwriting a stored save before LoadLocal
		// has run.
		if( !m_loaded )
		{
			// Don't save if not loaded first.
			return;
		}

		// Every key added below must match a case in Restore, or that value is lost on load.
		// Fields left out, such as m_unlocked, m_items and m_completedCollections, are not part of
		// this save.
		var kHash = new Boo.Lang.Hash();

		// player id
		kHash.Add( "playerid", m_playerId );
		kHash.Add( "sonyRegion", m_sonyRegion );
		kHash.Add( "version", m_version );

		kHash.Add( "vitaEpoch", m_vitaEpoch );
		kHash.Add( "vitaRealtime", m_vitaRealtime );
		kHash.Add( "vitaDelta", m_vitaDelta );

		kHash.Add( "purchases", PurchasesToString() );

		// bridge team
		kHash.Add( "bt", M3BridgeTeam.SaveBridgeTeam( m_aBridgeTeam ) );

		// level
		kHash.Add( "lastLevel", m_lastLevel );
		kHash.Add( "levels", m_iLevels );

		// map
		kHash.Add( "regions", m_iRegions );
		// Bit sets are written as hex strings; Restore reads them back with FromHex or
		// MergeFromHex.
		kHash.Add( "bridges", m_unlockedBridges.ToHex() );

		// stars and trophies
		kHash.Add( "levelStars", m_levelStars.ToHex() );
		kHash.Add( "stars", m_totalStars );
		kHash.Add( "trophies", m_trophies.ToHex() );

		// weekly level
		kHash.Add( "weekly_level", m_weeklyLevel );
		kHash.Add( "weekly_wins", m_weeklyWins );

		// stamina
		kHash.Add( "stamina", m_stamina );
		kHash.Add( "staminaMax", m_maxStamina );
		kHash.Add( "staminaFree", m_staminaFree );
		kHash.Add( "staminaRental", m_rentalStamina.Serialize() );
		// Converted to a Unix timestamp string; ParseTime treats zero, a negative value or
		// unparsable text as now.
		kHash.Add( "staminaTime", TimeUtils.UTCDateTimeToUnixTimestamp( m_staminaTime ).ToString() );

		// boosts
		kHash.Add( "boostHealth", m_boostHealth );
		kHash.Add( "boostDamage", m_boostDamage );
		kHash.Add( "boostHealthPercent", m_boostHealthPercent );
		kHash.Add( "boostDamagePercent", m_boostDamagePercent );
		kHash.Add( "boostDiamond", m_boostDiamond );
		kHash.Add( "boostCake", m_boostCake );
		kHash.Add( "boostGems", m_boostGems );
		kHash.Add( "boostRevive", m_boostRevive );
		kHash.Add( "rentalHealth", m_rentalHealth.Serialize() );
		kHash.Add( "rentalDamage", m_rentalDamage.Serialize() );
		kHash.Add( "rentalDiamond", m_rentalDiamond.Serialize() );
		kHash.Add( "rentalCake", m_rentalCake.Serialize() );
		kHash.Add( "rentalGems", m_rentalGems.Serialize() );
		kHash.Add( "rentalRevive", m_rentalRevive.Serialize() );

		// heroes and rank
		kHash.Add( "xp", m_xp );
		kHash.Add( "startingCake", m_startingCake );
		kHash.Add( "fpAttacks", m_fpAttacks );
		// Hero arrays are written with SerializeIntArray; Restore reads them with ParseIntArray,
		// expecting four values.
		kHash.Add( "rank", GameModel.SerializeIntArray( m_aHeroRank ));
		kHash.Add( "gender", GameModel.SerializeIntArray( m_aHeroGender ) );
		kHash.Add( "magic", m_magic );
		kHash.Add( "maxmagic", m_maxMagic );
		kHash.Add( "wood", m_wood );
		kHash.Add( "stone", m_stone );
		kHash.Add( "gold", m_gold );
		kHash.Add( "keys", m_keys );
		kHash.Add( "voucher" , m_voucher );
  
		// Locked consumables are written with -1 as their count; see ConsumablesToString.
		kHash.Add( "consumables", ConsumablesToString() );

		// firsttime
		kHash.Add( "firsttime", ( ( GameModel )M3Model.instance ).GetFirstTimeHandler().ToHex() );

		var kTable = kHash;
		var json = MiniJSON.JsonEncode( kTable );

		// The stored string is the encrypted JSON, so only LoadLocal with the same KEY can read
		// it.
		var sData = DordaZoCrypto.Encrypt( json, KEY );
		Mgr<ArchiveMgr>.inst.platform.SetString( ( int )ArchiveMgr.Slots.Player, "save" + m_playerId, sData );

		// stats
		SaveStats();

		Mgr<ArchiveMgr>.inst.platform.Save();

		// Cleared only after the writes above; the early return for an unloaded object leaves the
		// dirty flag set.
		m_bDirty = false;
	}

	/// <summary>
	/// Save information for offline events, kept in a separate save file because we
	/// need local processing for offline events when the device is online.
	/// </summary>
	protected virtual void SaveOffline()
	{
		if( !m_loaded )
		{
			// Don't save if not loaded first.
			return;
		}

		// Keeps a separate, smaller record of the player id, the serialized offline events and any
		// pending purchase in the Offline slot.
		var kHash = new Boo.Lang.Hash();
		kHash.Add( "playerid", m_playerId );
		// SerializeOffline also moves the unsent events into m_sOfflinePrevious and clears
		// m_aOffline, so saving changes in-memory state.
		kHash.Add( "offline", SerializeOffline() );
		kHash.Add( "pendingPurchases", m_sPendingPurchases );

		var kTable = kHash;
		var json = MiniJSON.JsonEncode( kTable );

		var sData = DordaZoCrypto.Encrypt( json, KEY );
		Mgr<ArchiveMgr>.inst.platform.SetString( ( int )ArchiveMgr.Slots.Offline, "offline", sData );
		// Flushed at once, unlike SaveStats, because callers such as AddOfflineEvent rely on the
		// write having completed.
		Mgr<ArchiveMgr>.inst.platform.Save();
	}

	protected virtual void SaveStats()
	{
		if( !m_loaded )
		{
			// Don't save if not loaded first.
			return;
		}

		// Only the total stats are written; daily and weekly stats are not saved.
		var kHash = new Boo.Lang.Hash();
		kHash.Add( "playerid", m_playerId );
		kHash.Add( "totalStats", m_kStats.Serialize() );

		var kTable = kHash;
		var json = MiniJSON.JsonEncode( kTable );

		var sData = DordaZoCrypto.Encrypt( json, KEY );
		// Not flushed here; Save calls the platform Save after this.
		Mgr<ArchiveMgr>.inst.platform.SetString( ( int )ArchiveMgr.Slots.Stats, "stats", sData );
	}

	#endregion

	#region Initialize

	/// <summary>
	/// Sets up a new player: creates or loads the stored ids, then sets current and maximum magic
	/// and stamina to the starting values and clears the first-time flags.
	/// </summary>
	public virtual void Init( int startingMagic, int startingStamina, int startingGold )
	{
		CreateUserId();

		m_magic = startingMagic;
		m_maxMagic = startingMagic;
		m_stamina = startingStamina;
		m_maxStamina = startingStamina;
		m_gold = startingGold;
		m_keys = 0;
		m_bWinner = false;
		m_bMoveChars = false;

		( ( GameModel )M3Model.instance ).GetFirstTimeHandler().ClearAll();
	}

	#endregion

	#region Levels

	public virtual void ClearLevel()
	{
		m_levelWood = 0;
		m_levelStone = 0;
		// Cake starts from m_startingCake, so any cake carried into the level is counted from the
		// first move.
		m_levelCake = m_startingCake;
		m_levelXP = 0;
		m_levelFP = 0;
		m_levelRewardWood = 0;
		m_levelDamage = 0;
	}

	/// <summary>
	/// Selects a level: m_nextLevel always follows it, but m_lastLevel changes only for non-weekly
	/// levels, so the map opens on the last regular level played.
	/// </summary>
	public virtual void SetLevel( M3LevelData kLevel )
	{
		DebugInternal.LogWarning( "SetLevel - " + kLevel.sId );

		m_nextLevel = kLevel.sId;
		if( !kLevel.bWeekly )
			m_lastLevel = m_nextLevel;

		m_bMoveChars = false;

		// Level n reads star bits n*3 to n*3+2; only the first of them decides
		// m_currentLevelFirst.
		var stars = GetLevelStars( kLevel.iLevel );
		m_currentLevelFirst = !stars[0];
	}

	public virtual string GetLastLevel()
	{
		return m_lastLevel;
	}

	/// <summary>
	/// Resets the per-level counters, then turns boosts and rentals into this level's bonuses.
	/// </summary>
	public virtual void StartLevel( M3LevelData kLevel )
	{
		ClearLevel();

		// Consume boosts
		if( kLevel.iLevel > 1 )
		{
			m_levelBonusHealth = m_rentalHealth.ConsumeRental();
			m_levelBonusDamage = m_rentalDamage.ConsumeRental();
			m_levelBonusDiamond = m_boostDiamond + m_rentalDiamond.ConsumeRental();
			m_levelBonusCake = m_boostCake + m_rentalCake.ConsumeRental();
			m_levelBonusGems = m_boostGems + m_rentalGems.ConsumeRental();
			m_levelBonusRevive = m_boostRevive + m_rentalRevive.ConsumeRental();
		}
		else
			m_levelBonusHealth = m_levelBonusDamage = m_levelBonusDiamond = m_levelBonusCake = m_levelBonusGems = m_levelBonusRevive = 0;
	}

	public virtual bool HasBoost()
	{
		// Percent boosts count only above 100, so a value of 100 means no change; any positive
		// flat boost or active rental makes this true.
		return !( m_boostHealth <= 0 && m_boostDamage <= 0 && m_boostHealthPercent <= 100 && m_boostDamagePercent <= 100 && m_boostDiamond <= 0 && m_boostCake <= 0 && m_boostGems <= 0 && m_boostRevive <= 0 && !m_rentalHealth.HasRental() && !m_rentalDamage.HasRental() && !m_rentalDiamond.HasRental() && !m_rentalCake.HasRental() && !m_rentalGems.HasRental() && !m_rentalRevive.HasRental() );
	}

	#endregion

	#region Trophies

	public virtual void UnlockTrophy( ITrophy kTrophy )
	{
		// Sets the trophy's bit and marks the data dirty without saving at once.
		m_trophies.Set( kTrophy.GetIndex(), true );
		SetDirty();
	}

	/// <summary>
	/// Copies the saved trophy bits onto the model's trophy objects, then lets each trophy check
	/// itself against the matching total stat, with 0 when the stat is missing.
	/// </summary>
	public virtual void UpdateTrophies()
	{
		var model = M3Model.instance;

		foreach( var key in model.m_kTrophyList.Keys )
		{
			var sId = key as string;
			var kData = model.m_kTrophyList[ sId ];

			if( m_trophies.Get( kData.GetIndex() ) )
			{
				kData.bUnlocked = true;
			}

			var iStat = m_kStats.GetStat( kData.sStat, 0 );
			kData.CheckTrophy( kData.sStat, iStat );
		}
	}

	#endregion

	#region Leaderboards

	public virtual void UpdateHighScore( int diamonds ) {}

	#endregion

	#region Daily Quests

	/// <summary>
	/// The day's quests are every quest the config does not hide; like the daily stats they are
	/// not kept in the save.
	/// </summary>
	public virtual void CreateDailyQuests()
	{
		m_aDailyQuests = new string[0];
		foreach( var sQuest in M3Model.instance.m_kDailyNames )
			M3Model.instance.AddDailyQuest( M3Model.instance.GetDailyQuest( sQuest ) );
	}

	public virtual void CheckDailyQuests()
	{
		// Only quests that exist, are still locked and pass their check against today's stats get
		// unlocked; quests already unlocked are skipped.
		foreach( var sQuest in m_aDailyQuests )
		{
			var kQuest = M3Model.instance.GetDailyQuest( sQuest );
			if( kQuest != null && !kQuest.IsUnlocked() && kQuest.CheckTrophy( kQuest.sStat, m_kDailyStats.GetStat( kQuest.sStat, 0 ) ) )
				kQuest.Unlock();
		}
	}

	#endregion

	#region Consumables

	/// <summary>
	/// True only when the model knows the name and the item is in the unlocked list.
	/// </summary>
	public virtual bool IsConsumableUnlocked( string name )
	{
		var kItem = M3Model.instance.GetConsumableByName( name );

		return ( kItem != null && m_aConsumables.Contains( kItem ) );
	}

	/// <summary>
	/// Applies one saved count: zero or more sets the count and adds the item to the unlocked list
	/// if it is not there; a negative count zeroes and locks the item but leaves any existing list
	/// entry in place.
	/// </summary>
	protected virtual void SetConsumables( string name, int count )
	{
		var kItem = M3Model.instance.GetConsumableByName( name );
		if( kItem != null )
		{
			if( count >= 0 )
			{
				kItem.m_iCount = count;

				// If count is non-zero then unlock it:
				if( !m_aConsumables.Contains( kItem ) )
				{
					m_aConsumables.Add( kItem );
					kItem.m_unlocked = true;
				}
			}
			else
			{
				// count is negative meaning it's locked!
				kItem.m_iCount = 0;
				kItem.m_unlocked = false;
			}
		}
	}

	/// <summary>
	/// Uses the item and saves straight away; a null item returns false and saves nothing.
	/// </summary>
	public virtual bool UseConsumable( M3ConsumableData kItem )
	{
		if( kItem != null )
		{
			kItem.Use();
			SetDirty();
			ForceSave();
			return true;
		}

		return false;
	}

	/// <summary>
	/// False when the model has no consumable with this name; otherwise the result of
	/// AddConsumable.
	/// </summary>
	public virtual bool AddConsumableByName( string name, int count )
	{
		var kItem = M3Model.instance.GetConsumableByName( name );

		return ( kItem != null && AddConsumable( kItem, count ) );
	}

	/// <summary>
	/// Returns whether anything changed that needs saving; the caller decides when to save.
	/// </summary>
	public virtual bool AddConsumable( M3ConsumableData kItem, int count )
	{
		if( kItem != null )
		{
			var bNeedSave = false;

			// Unlock it:
			if( !m_aConsumables.Contains( kItem ) )
			{
				// For an item not yet in the list, a positive count makes the call return false at
				// once without adding anything.
				if( count > 0 )
				{
					return false;
				}

				// With a count of 0 or less, the item is unlocked; a negative count adds its
				// absolute value, so -2 adds 2.
				m_aConsumables.Add( kItem );
				kItem.m_unlocked = true;
				bNeedSave = true;

				if( count < 0 )
				{
					kItem.Add( -count );
				}
			}

			kItem.m_unlocked = true;

			// For an item already in the list, a positive count adds to it; zero or a negative
			// count changes nothing and returns false.
			if( count > 0 )
			{
				kItem.Add( count );
				bNeedSave = true;
			}

			return bNeedSave;
		}

		return false;
	}

	#endregion

	#region Store

	protected virtual void SetPurchase( string name, int count )
	{
		m_aPurchases[ name ] = count;
	}

	public virtual int GetNumberPurchased( string name )
	{
		return m_aPurchases.ContainsKey( name ) ? m_aPurchases[name] : 0;
	}

	/// <summary>
	/// Counts a purchase only for limited items; the first purchase stores 1, and each later one
	/// adds 1.
	/// </summary>
	public virtual void Purchase( M3StoreItem kItem )
	{
		if( kItem != null && kItem.m_limit != M3StoreItem.UNLIMITED )
		{
			var value = 1;

			// Unlock it:
			if( m_aPurchases.ContainsKey( kItem.m_sId ) )
			{
				value = m_aPurchases[kItem.m_sId] + 1;
			}

			m_aPurchases[kItem.m_sId] = value;
			SetDirty();
		}
	}

	#endregion

	#region Teams

	protected virtual void SetBridgeTeam( string name, M3BridgeTeam team )
	{
		m_aBridgeTeam[name] = team;
	}

	/// <summary>
	/// Never returns null: a missing team is created and stored, and the data is not marked dirty
	/// for it.
	/// </summary>
	public virtual M3BridgeTeam GetBridgeTeam( string name )
	{
		if( m_aBridgeTeam.ContainsKey( name ) )
		{
			return m_aBridgeTeam[name];
		}
		else
		{
			var kTeam = new M3BridgeTeam( name );
			m_aBridgeTeam[name] = kTeam;
			return kTeam;
		}
	}

	#endregion

	#region Heroes and Rank and Gender

	public virtual int GetRankPoints()
	{
		return m_iRankPoints;
	}

	/// <summary>
	/// Indexes by the hero's enum value; the array holds four heroes.
	/// </summary>
	public virtual int GetHeroRank( HeroIndex iHero )
	{
		return m_aHeroRank[( int )iHero];
	}

	public virtual int GetNextHeroRank( HeroIndex iHero )
	{
		return m_aHeroRank[( int )iHero] + 1;
	}

	public virtual HeroGender GetHeroGender( HeroIndex iHero )
	{
		return ( HeroGender )m_aHeroGender[( int )iHero];
	}

	/// <summary>
	/// Rank points are recomputed at once, so GetRankPoints always reflects the new rank.
	/// </summary>
	public virtual void SetHeroRank( HeroIndex iHero, int rank )
	{
		m_aHeroRank[( int )iHero] = rank;
		CalculateRankPoints();
		SetDirty();
	}

	/// <summary>
	/// Sums the model's points for each hero's current rank; the loop covers exactly four heroes.
	/// </summary>
	protected virtual void CalculateRankPoints()
	{
		m_iRankPoints = 0;
		for( var i = 0; i < 4; i++ )
		{
			var rank = M3Model.instance.GetRank( ( HeroIndex )i, m_aHeroRank[i] );
			m_iRankPoints += rank.m_points;
		}

		DebugInternal.LogWarning( "rank points = " + m_iRankPoints );
	}

	public virtual void SetHeroGender( HeroIndex iHero, HeroGender gender )
	{
		m_aHeroGender[( int )iHero] = ( int )gender;
	}

	#endregion

	#region Weekly Level

	/// <summary>
	/// Only raises the highest unlocked level; returns true when it changed and false for a level
	/// already reached.
	/// </summary>
	public virtual bool UnlockLevel( int level )
	{
		if( m_iLevels < level )
		{
			m_iLevels = level;
			SetDirty();
			return true;
		}

		return false;
	}

	public virtual void SetWinner( bool b, bool bWeekly )
	{
		m_bWinner = b;
		// Characters move on the map only after a non-weekly win.
		m_bMoveChars = b && !bWeekly;
	}

	public virtual bool WasWinner()
	{
		return m_bWinner;
	}

	public virtual bool MoveCharacters()
	{
		return m_bMoveChars;
	}

	#endregion

	#region Level Map Unlocks

	public virtual bool CanPlayWeekly()
	{
		// Needs both a weekly level set and level 10 unlocked.
		return ( !( m_weeklyLevel == string.Empty ) && IsLevelUnlocked( 10 ) );
	}

	public virtual bool IsLevelUnlocked( int level )
	{
		// Levels 1 to m_iLevels count as unlocked; there is no lower bound check.
		return ( level <= m_iLevels );
	}

	/// <summary>
	/// Raising the region also recomputes the attack and saves at once; a lower or equal region
	/// does nothing.
	/// </summary>
	public virtual void UnlockMapRegion( int level )
	{
		if( m_iRegions < level )
		{
			m_iRegions = level;
			UpdateAttackBasedOnRegion();
			SetDirty();
			ForceSave();
		}
	}

	public virtual bool IsMapRegionUnlocked( int level )
	{
		return ( level <= m_iRegions );
	}

	/// <summary>
	/// Sets m_sFPAttack from the highest region whose bridge is unlocked and whose content the
	/// model allows.
	/// </summary>
	public virtual void UpdateAttackBasedOnRegion()
	{
		var region = m_iRegions;
		var kMapRegion = M3Model.instance.GetMapRegion( region );

		// Walks down from the highest unlocked region; with regions 3, 2 and 1 and only region 2
		// usable, region 2's attack is chosen.
		for( ; region > 0; region-- )
		{
			kMapRegion = M3Model.instance.GetMapRegion( region );
			if( kMapRegion != null && IsBridgeUnlocked( kMapRegion.bridgeIndex ) && M3Model.instance.IsContentAllowed( kMapRegion.content ) )
			{
				m_sFPAttack = kMapRegion.fpAttack;
				break;
			}
		}

		// If the loop ran down to zero without a match, the default attack is used.
		if( region == 0 )
			m_sFPAttack = "fpcake1";
	}

	#endregion

	#region Unlocked Features

	public virtual void Unlock( string item )
	{
		m_unlocked.Add( item );
		SetDirty();
	}

	public virtual bool IsUnlocked( string item )
	{
		return m_unlocked.Contains( item );
	}
	#endregion

	#region Collectibles
	/// <summary>
	/// Replaces the set with a new empty one and marks the data dirty.
	/// </summary>
	public virtual void DebugClearItems()
	{
		m_items = new HashSet<string>();
		SetDirty();
	}

	public virtual bool HasItem( string itemId )
	{
		return m_items.Contains( itemId );
	}

	/// <summary>
	/// Unknown item ids are ignored; after a known item is added, the model checks whether any
	/// collection is now complete.
	/// </summary>
	public virtual void AddItem( string itemId )
	{
		var itemData = M3Model.instance.GetItem( itemId );

		if( itemData != null )
		{
			m_items.Add( itemId );
			M3Model.instance.CheckCollections( m_items );
			SetDirty();
		}
	}

	public virtual bool IsCollectionComplete( string collectionId )
	{
		return m_completedCollections.Contains( collectionId );
	}

	public virtual void CompleteCollection( string collectionId )
	{
		m_completedCollections.Add( collectionId );
		SetDirty();
	}
	#endregion

	#region Stamina

	public virtual bool HasStamina( int amount )
	{
		// Stamina counts as enough when the maximum or the free value is the unlimited sentinel, a
		// rental is active, or the current amount covers the cost.
		return ( m_maxStamina == UNLIMITED_STAMINA || m_staminaFree == UNLIMITED_STAMINA || m_rentalStamina.HasRental() || m_stamina >= amount );
	}

	public virtual bool HasInfiniteStamina()
	{
		// Only the free value is checked here; an unlimited maximum or an active rental does not
		// count.
		return m_staminaFree == UNLIMITED_STAMINA;
	}

	/// <summary>
	/// While a rental is active, nothing is spent and no analytics event is sent.
	/// </summary>
	public virtual void ConsumeStamina( int value )
	{
		if( !m_rentalStamina.HasRental() )
		{
			// The cycle timer starts only when stamina drops from full; for example, at 6 of 6,
			// spending 1 stores the time and leaves 5.
			if( m_stamina == m_maxStamina )
			{
				// Starting a new cycle, save the time.
				m_staminaTime = DateTime.UtcNow.AddSeconds( M3Server.deltaSeconds );
			}
              
			// Clamped at zero, so spending 3 from 2 leaves 0.
			m_stamina = Mathf.Max( 0, m_stamina - value );
			M3Model.instance.m_analytics.SubmitAnalytics( M3Analytics.GA_DESIGN, "Stamina_" + m_stamina );
		}
	}

	public virtual void AddFreeStamina( int minutes )
	{
		m_rentalStamina.Add( 0, minutes, 1 );
	}

	#endregion

	#region Stars

	/// <summary>
	/// Reads the level's three bits starting at level*NUM_STARS; for level 2 these are bits 6, 7
	/// and 8.
	/// </summary>
	public virtual bool[] GetLevelStars( int level )
	{
		var index = level * NUM_STARS;
		var stars = new bool[3];

		for( var i = 0; i < NUM_STARS; i++ )
		{
			stars[i] = m_levelStars.Get( index + i );
		}

		return stars;
	}

	public virtual int GetTotalStars()
	{
		return m_totalStars;
	}

	/// <summary>
	/// Set the stars earnied at the given level.
	/// </summary>
	/// <param name="level">Level index, e.g. "1" for level_1.</param>
	/// <param name="stars">Array of three star bits.</param>
	/// <returns>The number of additional stars awarded.</returns>
	public virtual int SetStars( int level, bool[] stars )
	{
		var iNewStars = 0;

		// Level 0 or below records nothing and returns 0, but m_currentStars is still updated
		// below.
		if( level > 0 )
		{
			var index = level * NUM_STARS;

			for( var i = 0; i < NUM_STARS; i++ )
			{
				// Only newly earned stars are counted. With stored bits [true,false,false] and
				// stars [true,true,false], one new star is set, counted and reported to the stats.
				if( stars[i] && !m_levelStars.Get( index + i ) )
				{
					m_levelStars.Set( index + i, true );
					iNewStars++;

					( ( GameModel )M3Model.instance ).IncrementStat( M3Stats.STARS );
				}
			}
		}

		m_currentStars = stars;

		return iNewStars;
	}

	#endregion

	#region Bridges

	public virtual bool IsBridgeUnlocked( int index )
	{
		// A negative index counts as unlocked, so regions with no bridge pass the check in
		// UpdateAttackBasedOnRegion.
		return ( index >= 0 ) ? m_unlockedBridges.Get( index ) : true;
	}

	/// <summary>
	/// Sets the bit, bumps the bridges stat and recomputes the attack, since a newly reachable
	/// region may give a better one.
	/// </summary>
	public virtual void UnlockBridge( int index )
	{
		m_unlockedBridges.Set( index, true );
		( ( GameModel )M3Model.instance ).IncrementStat( M3Stats.BRIDGES );
		UpdateAttackBasedOnRegion();
		SetDirty();
	}

	#endregion

	/// <summary>
	/// Designed just for the max build, do not use in normal games.
	/// </summary>
	public virtual void ResetPlayer()
	{
		// Zeroed before ClearPlayer, because ClearPlayer replaces the list and these shared model
		// objects would otherwise keep their counts and unlocked flags.
		foreach( M3ConsumableData consumable in m_aConsumables )
		{
			consumable.m_iCount = 0;
			consumable.m_unlocked = false;
		}

		ClearPlayer();

		// ClearPlayer does not reset m_playerId, so this still deletes the current player's save
		// entry.
		Mgr<ArchiveMgr>.inst.platform.DeleteKey( ( int )ArchiveMgr.Slots.Player, "save" + m_playerId );
		Mgr<ArchiveMgr>.inst.platform.DeleteKey( ( int )ArchiveMgr.Slots.Player, "squid" );
		Mgr<ArchiveMgr>.inst.platform.DeleteKey( ( int )ArchiveMgr.Slots.Player, "secret" );
		Mgr<ArchiveMgr>.inst.platform.DeleteKey( ( int )ArchiveMgr.Slots.Player, "player" );
		Mgr<ArchiveMgr>.inst.platform.DeleteKey( ( int )ArchiveMgr.Slots.Player, "account" );
		Mgr<ArchiveMgr>.inst.platform.DeleteKey( ( int )ArchiveMgr.Slots.Stats, "stats" );
		Mgr<ArchiveMgr>.inst.platform.DeleteKey( ( int )ArchiveMgr.Slots.Offline, "offline" );

		Mgr<RatingMgr>.inst.Reset();
		// After every stored key is deleted, the model restores the player again.
		M3Model.instance.RestorePlayer();
	}

    /// <summary>
    /// Marks the data as loaded even when nothing is stored, which lets later saves write.
    /// </summary>
    public virtual string LoadLocal( ArchiveMgr.Slots slot, string key) {

	    m_loaded = true;

	    // Player-slot keys carry the player id suffix, matching the "save" plus id key used by
	    // Save.
	    if (slot == ArchiveMgr.Slots.Player)
	      key = key + m_playerId;

	    string sData = Mgr<ArchiveMgr>.inst.platform.GetString( (int) slot, key, string.Empty);

		// A missing or empty entry returns "{}", so the caller decodes an empty table instead of
		// failing.
		return ( sData.Length > 0 ) ? DordaZoCrypto.Decrypt(sData, KEY) : "{}";    
    }

    /// <summary>
	/// Restore the progress you saved in the Save function.
	/// </summary>
	/// <param name="data">Save data, converted from a serialized string, to a dictionary.</param>
	/// <param name="bLocal">TRUE if the data comes from the local save.</param>
	/// <returns>Always TRUE.</returns>
	public virtual bool Restore( Hashtable data, bool bLocal )
	{
		var key = string.Empty;
		var value = string.Empty;
		try
		{
			// For local data, a count of 0 on a locked CONS05 adds it to the unlocked list without
			// changing its count.
			if( bLocal )
			{
				// Hack for iOS/Android pay-wall to keep all current players happy.
				// Give one free bomber to every player, until server solution resolves this.
				AddConsumableByName( "CONS05", 0 );
			}

			foreach( var key_loopVariable in data.Keys )
			{
				key = key_loopVariable.ToString();

				// Keys with null values are skipped and leave their fields unchanged.
				if( null == data[key] )
				{
					continue;
				} 

				value = data[key].ToString();

				switch( key )
				{
					case "playerid": m_playerId = value; break;
					case "fb": m_facebookId = value; break;
					case "psn": m_psnId = value; break;
					case "sonyRegion": m_sonyRegion = value; break;
					case "support": m_support = value; break;
					// OlMathUtils.TryParse is given the current value as a fallback, so unparsable
					// text keeps the existing number.
					case "version": m_version = OlMathUtils.TryParse( value, m_version ); break;
					case "vitaEpoch": m_vitaEpoch = OlMathUtils.TryParse( value, m_vitaEpoch ); break;
					case "vitaRealtime": m_vitaRealtime = OlMathUtils.TryParse( value, m_vitaRealtime ); break;
					case "vitaDelta": m_vitaDelta = OlMathUtils.TryParse( value, m_vitaDelta ); break;

					// Server-only side, not saved to the backend you shouldn't care:
					case "hs": M3Server.inst.ParseScores( M3Server.inst.GetYou(), value ); break;
					case "economy": break; // eg "voucher.price": null
					// These data can be found in the base M3PlayerConfig data:
					case "consecutiveDays": m_iConsecutiveDays = OlMathUtils.TryParse( value, m_iConsecutiveDays ); break;
					case "pendingRewards": SetPendingRewards( value ); break;
					case "voucher": m_voucher = value; break;
					case "levels": m_iLevels = OlMathUtils.TryParse( value, m_iLevels ); break;
					// Recomputes the attack for the new region count; the "bridges" and
					// "fpAttacks" keys do the same, so the last of the three applied sets the
					// result.
					case "regions": m_iRegions = OlMathUtils.TryParse( value, m_iRegions ); UpdateAttackBasedOnRegion(); break;
					// A saved last level sets both the continue target and the map position.
					case "lastLevel": m_nextLevel = value; m_lastLevel = value; break;;

					case "collections": continue; // See M3ItemData

					// Player Stuff
					case "stamina": m_stamina = OlMathUtils.TryParse( value, m_stamina ); break;
					case "staminaMax":
					{
						m_maxStamina = OlMathUtils.TryParse( value, m_maxStamina );
						// A negative maximum also marks stamina as unlimited. Hashtable key order
						// is not fixed, so a later "staminaFree" entry can overwrite this.
						if( m_maxStamina < 0 )
							m_staminaFree = M3PlayerData.UNLIMITED_STAMINA;
						break;
					} 

					case "staminaTime": m_staminaTime = ParseTime( value ); break;
					case "vitaStaminaTime": continue;
					case "staminaFree":
					{
						m_staminaFree = OlMathUtils.TryParse( value, m_staminaFree );
						// A positive free value becomes a new stamina rental of that many minutes from
						// now, through AddFreeStamina.
						if( m_staminaFree > 0 )
						{
							// Any existing stamina rental is replaced rather than extended.
							m_rentalStamina = new M3Rental( 0, 0, 0 );
							AddFreeStamina( m_staminaFree );
						}
						break;
					}

					case "staminaRental": m_rentalStamina = new M3Rental( value ); break;
					case "boostHealth": m_boostHealth = OlMathUtils.TryParse( value, m_boostHealth ); break;
					case "boostDamage": m_boostDamage = OlMathUtils.TryParse( value, m_boostDamage ); break;
					case "boostHealthPercent": m_boostHealthPercent = OlMathUtils.TryParse( value, m_boostHealthPercent ); break;
					case "boostDamagePercent": m_boostDamagePercent = OlMathUtils.TryParse( value, m_boostDamagePercent ); break;
					case "boostDiamond": m_boostDiamond = OlMathUtils.TryParse( value, m_boostDiamond ); break;
					case "boostCake": m_boostCake = OlMathUtils.TryParse( value, m_boostCake ); break;
					case "boostGems": m_boostGems = OlMathUtils.TryParse( value, m_boostGems ); break;
					case "boostRevive": m_boostRevive = OlMathUtils.TryParse( value, m_boostRevive ); break;
					case "rentalHealth": m_rentalHealth = new M3Rental( value ); break;
					case "rentalDamage": m_rentalDamage = new M3Rental( value ); break;
					case "rentalDiamond": m_rentalDiamond = new M3Rental( value ); break;
					case "rentalCake": m_rentalCake = new M3Rental( value ); break;
					case "rentalGems": m_rentalGems = new M3Rental( value ); break;
					case "rentalRevive": m_rentalRevive = new M3Rental( value ); break;
					case "startingCake": m_startingCake = OlMathUtils.TryParse( value, m_startingCake ); break;
					case "fpAttacks":
					{
						m_fpAttacks = OlMathUtils.TryParse( value, m_fpAttacks );
						UpdateAttackBasedOnRegion();
						break;
					}

					case "magic": m_magic = OlMathUtils.TryParse( value, m_magic ); break;
					case "maxmagic": m_maxMagic = OlMathUtils.TryParse( value, m_maxMagic ); break;
					case "wood": m_wood = OlMathUtils.TryParse( value, m_wood ); break;
					case "stone": m_stone = OlMathUtils.TryParse( value, m_stone ); break;
					case "gold": m_gold = OlMathUtils.TryParse( value, m_gold ); break;
					case "keys": m_keys = OlMathUtils.TryParse( value, m_keys ); break;
					// Expects four values with 1 as the default, then recomputes rank points from
					// the new ranks.
					case "rank": m_aHeroRank = GameModel.ParseIntArray( value, 4, 1 ); CalculateRankPoints(); break;
					case "gender": m_aHeroGender = GameModel.ParseIntArray( value, 4, 0 ); break;
					case "consumables": ParseConsumables( value ); break;
					case "CONS01":
					case "CONS02":
					case "CONS03":
					case "CONS04":
					case "CONS05":
					{
						// Legacy single-item keys; the number is applied through SetConsumables,
						// so a negative value locks the item.
						SetConsumables( key, OlMathUtils.TryParse( value, 0 ) );
						break;
					} 

					case "purchases": ParsePurchases( value ); break;
					// Bridge teams arrive as a nested table, not a string; ParseBridgeTeam
					// replaces the whole dictionary.
					case "bt": ParseBridgeTeam( data[key] as Hashtable ); break;

					// These data are by design not saved:
					case "items": continue; // see ParseCollectiblesData after completed collections parsed
					// In local data the stats are already a decoded table; otherwise the value is
					// a JSON string that is decoded first.
					case "totalStats": if( bLocal ) m_kStats.RestoreStats( data[key] as Hashtable ); else m_kStats.RestoreStats( ( Hashtable )MiniJSON.JsonDecode( value ) ); break;
					case "dailyStats": continue;
					case "weeklyStats": continue;
					case "dailyQuests": continue;

					// These are special backend variables:
					case "firsttime": ( ( GameModel )M3Model.instance ).GetFirstTimeHandler().MergeFromHex( value ); break;
					case "trophies": m_trophies.MergeFromHex( value ); break;
					case "levelStars": m_levelStars.FromHex( value ); break;
					case "stars": m_totalStars = OlMathUtils.TryParse( value, m_totalStars ); break;
					case "bridges": m_unlockedBridges.FromHex( value ); UpdateAttackBasedOnRegion(); break;
					// Replaces the history of offline events the server has already processed.
					case "offline": m_sOfflinePrevious = new System.Text.StringBuilder( value ); break;
					case "pendingPurchases": m_sPendingPurchases = value; break;
					case "nextdaily": continue;
					case "weekly_level": m_weeklyLevel = value; break;
					case "weekly_wins": m_weeklyWins = OlMathUtils.TryParse( value, m_weeklyWins ); break;
				}
			}
		}
		catch( System.Exception ex )
		{
			DebugInternal.LogError( "M3PlayerData.Restore failed: key=" + key + " value=" + value + " err=" + ex );
		}

		// Always runs after restoring, even after a failure; it is an empty hook in this class.
		VitaTimeDelta();

		return true;
	}

	/// <summary>
	/// Returns the plugin's clock value at the moment the stamina cycle began. For example, with
	/// the plugin at 1000 seconds and 300 seconds since m_staminaTime, it returns 700.
	/// </summary>
	public virtual float GetVitaStaminaTime()
	{
		// Uses the server-corrected time, the same way ConsumeStamina sets m_staminaTime.
		var kTimeSpan = DateTime.UtcNow.AddSeconds( M3Server.deltaSeconds ) - m_staminaTime;
		var fCurrentTime = SydeLixPlugin.GetAccumulativeTime();
		var fDiff = ( fCurrentTime - kTimeSpan.TotalSeconds );
		return ( float )fDiff;
	}

	/// <summary>
	/// Turns a plugin clock value back into a UTC time: a stored 700 with the plugin at 1000 gives
	/// now minus 300 seconds.
	/// </summary>
	public virtual DateTime SetVitaStaminaTime( float vitaStaminaTime )
	{
		var fCurrentTime = SydeLixPlugin.GetAccumulativeTime();
		var fDiff = ( vitaStaminaTime - fCurrentTime );

		// A value ahead of the plugin clock is clamped to now, so the result never lies in the
		// future.
		if( fDiff > 0 )
		{
			fDiff = 0;
		}

		return DateTime.UtcNow.AddSeconds( fDiff );
	}

	public virtual void VitaTimeDelta()
	{
	}

	#region Pending Purchases

	/// <summary>
	/// Holds one pending purchase at a time; while one is stored, new ones are refused and false is
	/// returned.
	/// </summary>
	public virtual bool AddPendingPurchase( string data )
	{
		if( m_sPendingPurchases != string.Empty ) return false;

		m_sPendingPurchases = data;
		SaveOffline();

		return true;
	}

	public virtual void ClearPendingPurchase()
	{
		m_sPendingPurchases = string.Empty;
		SaveOffline();
	}

	public virtual string GetPendingPurchase()
	{
		return m_sPendingPurchases;
	}

	#endregion

	#region Offline Events

	/// <summary>
	/// Takes the server's list as the full processed history; unsent local events and any pending
	/// purchase are dropped before the offline save.
	/// </summary>
	public virtual void UpdateOfflineEvents( string list )
	{
		m_sPendingPurchases = string.Empty;

		// First add the prevoius history list from the server.
		m_sOfflinePrevious.Length = 0;
		m_sOfflinePrevious.Append( list );
        
		// Clear only after moving the list into the m_sOfflinePrevious.
		m_aOffline.Clear();
		SaveOffline();
	}

	public virtual void AddOfflineEvent( string @event )
	{
		m_aOffline.Add( @event );
		SaveOffline();
	}

	/// <summary>
	/// Appends each unsent event to the history on its own line, then empties the list. With
	/// history "a" and events b and c, it returns "a\nb\nc", and the next call returns the same
	/// text unless new events arrive.
	/// </summary>
	public virtual string SerializeOffline()
	{
		var count = m_aOffline.Count;
		for( var i = 0; i < count; i++ )
		{
			if( m_sOfflinePrevious.Length > 0 )
				m_sOfflinePrevious.Append( "\n" );
      
			m_sOfflinePrevious.Append( m_aOffline[i] );
		}

		// Make sure you clear the current list after you're done!
		if( count > 0 )
			m_aOffline.Clear();
        
		return m_sOfflinePrevious.ToString();
	}
	#endregion

	/// <summary>
	/// Splits on commas; the pending-reward event fires only when there is at least one reward.
	/// </summary>
	public virtual void SetPendingRewards( string sValue )
	{
		if ( sValue == string.Empty )
			m_aPendingRewards = new string[0];
		else
		{
			m_aPendingRewards = sValue.Split( new char[] { ',' } );
			M3Model.instance.eventPendingReward.Dispatch();
		}
	}

	/// <summary>
	/// Reads "id:count" pairs split on commas. A pair with no count, or with an unparsable one,
	/// becomes -1, so "CONS01:3,CONS02" unlocks CONS01 with 3 and locks CONS02.
	/// </summary>
	protected virtual void ParseConsumables( string sValue )
	{
		var consumables = sValue.Split( new char[] { ',' } );

		for( var i = 0; i < consumables.Length; i++ )
		{
			var split = consumables[i].Split( new char[] { ':' } );
			var index = -1;
			if( split.Length > 1 ) index = OlMathUtils.TryParse( split[1], index );
			SetConsumables( split[0], index );
		}
	}

	/// <summary>
	/// Writes every unlocked consumable as "id:count", using -1 for any whose unlocked flag is
	/// false, so ParseConsumables restores the same state.
	/// </summary>
	protected virtual string ConsumablesToString()
	{
		var sData = string.Empty;

		var i = 0;
		var count = m_aConsumables.Count;
		while( count > 0 )
		{
			var kConsumable = m_aConsumables[i];
			if( i > 0 )
				sData += ",";

			var iValue = kConsumable.m_iCount;
			if( !kConsumable.m_unlocked )
				iValue = -1;

			sData += kConsumable.m_sId + ":" + iValue;
			i++;
			count--;
		}

		return sData;
	}

	/// <summary>
	/// Reads "id:count" pairs split on commas; a pair with no count becomes 1, so "A:2,B" gives A 2
	/// and B 1.
	/// </summary>
	protected virtual void ParsePurchases( string sValue )
	{
		var purchases = sValue.Split( new char[] { ',' } );
		for( var i = 0; i < purchases.Length; i++ )
		{
			var split = purchases[i].Split( new char[] { ':' } );
			var index = 1;
			if( split.Length > 1 ) index = OlMathUtils.TryParse( split[1], index );
			SetPurchase( split[0], index );
		}
	}

	/// <summary>
	/// Writes "id:count" pairs in dictionary order, separated by commas and with no trailing comma.
	/// </summary>
	protected virtual string PurchasesToString()
	{
		var sData = string.Empty;

		var i = 0;
		foreach( string key in m_aPurchases.Keys )
		{
			if( i > 0 )
				sData += ",";

			sData += key + ":" + m_aPurchases[key];
			i++;
		}

		return sData;
	}

	#region Team

	/// <summary>
	/// Always starts from an empty dictionary; a null table leaves no teams, and entries with null
	/// values are skipped.
	/// </summary>
	public virtual void ParseBridgeTeam( Hashtable data )
	{
		m_aBridgeTeam = new Dictionary<string, M3BridgeTeam>();

		if( data != null )
		{
			foreach( var key in data.Keys )
			{
				var bridge = key.ToString();
				if( null != data[bridge] )
				{
					SetBridgeTeam( bridge, M3BridgeTeam.CreateBridgeTeam( bridge, data[bridge] as Hashtable ) );
				}
			}
		}
	}

	#endregion

	/// <summary>
	/// Reads a Unix timestamp. Zero, a negative value or unparsable text gives the server-corrected
	/// current time instead.
	/// </summary>
	protected virtual DateTime ParseTime( string sValue )
	{
		var time = OlMathUtils.TryParse( sValue, 0 );
		return ( time <= 0 ) ? DateTime.UtcNow.AddSeconds( M3Server.deltaSeconds ) : TimeUtils.UnixTimestampToDateTime( time );
	}
}
