/*
 * Central table of string keys for statistics and game events, such as kills, resources and their
 * spending, level outcomes and match results. The class holds no state, and its public constructor
 * does nothing.
 */
using System;

[System.Serializable]
public class M3Stats 
{
	/// <summary>
	/// These are static fields rather than const, so they are not compile-time constants and any
	/// code can reassign them for all users.
	/// </summary>
	public static String KILL = "kill";
    public static String DESTROY = "destroy";
    public static String POWERUP = "powerup";
    public static String CONSUMABLE = "consumable";
    public static String DAMAGE = "damage";
    public static String QTE_FINISHED = "qte";
    public static String QTE_START = "qte_start";
    public static String QTE_FAIL = "qte_fail";
    public static String HERO_UPGRADE = "heroupgrade";
    public static String HERO_DAMAGE = "herodamage";
    public static String STAMINA = "stamina";
    public static String HEALTH = "health";
    public static String DEATH = "death";
    public static String REVIVE = "revive";
    /// <summary>
    /// The field is spelled RESSURECTED and its key is "undead"; both must be used as they stand.
    /// </summary>
    public static String RESSURECTED = "undead";
    public static String MAGIC = "magic";
    public static String CAKE = "cake";
    /// <summary>
    /// Each resource has a gain key and a spend key. The spend keys name their resource, except
    /// USE_GOLD, whose key is the plain "spend".
    /// </summary>
    public static String USE_CAKE = "spendCake";
    public static String WOOD = "wood";
    public static String USE_WOOD = "spendWood";
    public static String STONE = "stone";
    public static String USE_STONE = "spendStone";
    public static String GOLD = "gold";
    public static String USE_GOLD = "spend";
    public static String KEYS = "keys";
    public static String USE_KEYS = "useKey";
    public static String DISTANCE = "distance";
    public static String INVULNERABLE = "invulnerable";
    public static String XP = "xp";
    public static String ROUNDS = "rounds";
    public static String WIN_ROUNDS = "win_in";
    public static String MATCH = "match";
    public static String TILE = "tile";
    public static String CASCADE = "cascade";
    public static String MAX_CASCADE = "maxcascade";
    public static String PRINCESS_TILE = "princess";
    public static String CONSTRUCTION_TILE = "construction";
    public static String MEGA = "mega";
    public static String M5 = "five";
    public static String FPMODE_UNLOCK = "fpunlock";
    public static String FPMODE = "fpmode";
    public static String FPMATCH = "fpmatch";
    /// <summary>
    /// The LEVEL_ keys cover a level's lifecycle: start, restart, complete, failed, quit, and the
    /// first normal or bonus level.
    /// </summary>
    public static String LEVEL_START = "level";
    public static String LEVEL_RESTART = "restart";
    public static String LEVEL_COMPLETE = "complete";
    public static String LEVEL_FAILED = "failed";
    public static String LEVEL_QUIT = "quit";
    public static String LEVEL_FIRST = "firstnormal";
    public static String LEVEL_FIRSTBONUS = "firstbonus";
    public static String TROPHY_UNLOCKED = "trophy";
    public static String DAILY_UNLOCKED = "daily";
    public static String STARS = "stars";
    public static String BRIDGES = "bridges";
    public static String WEEKLY = "weekly";
    
    public M3Stats() 
    {
    }
}
