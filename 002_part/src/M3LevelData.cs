/*
 * Describes one level: board setup, cake and diamond tile rules, resource and level requirements,
 * objectives and difficulty thresholds. The constructor fills defaults, some read from
 * M3Model.instance; Parse overwrites them from a hashtable of level properties, and
 * UpdateRegionData then fills whatever is still at its -1 or empty marker from the level's map
 * region and copies the region's weighted bonus lists. Gameplay reads it through GetRequiredCake,
 * GetCon and the tile bonus methods, and CopyToWeekly builds a weekly variant from another level
 * with enemy strength scaled to the player.
 */
using UnityEngine;
using System;
using System.Collections;
using Boo.Lang.Runtime;
using CyvoRa;

[Serializable]
public class M3LevelData
{
    public String 		    sId;
    public int              iLevel;
    public M3LevelType      iType;
    public bool             bWeekly;
    public int 			    numOfTiles;
    public String[]         battle;
    public String 		    next;
    public String 		    unlock;
    public int 			    chancePowerup;
    public int              chanceConstructionTile;
    public int			    chancePrincessTile;
    public int			    requiredPrincessTiles;
    public int 			    fpCake;
    public int              fpTurns;
    public int              fpTurnsAdd;
    public int              fpMultiplier;
    public String           fpAttack;
    public float            diamondMultiplier;
    
    public int              trivialPoints;
    public int              maxPoints;
    public int              minPoints;
    /// <summary>
    /// These weighted lists stay null until UpdateRegionData or CopyToWeekly sets them, so the tile
    /// bonus methods need one of those called first.
    /// </summary>
    public WeightedIntList  m_cakeTileBonusCount;
    public WeightedIntList  m_cakeTileBonusMultiplier;
    public WeightedIntList  m_diamondTileBonusCount;
    public WeightedIntList  m_diamondTileBonusMultiplier;
    
    public String           setup;
    public int[]            setupTiles;
    public int[]            setupHealth;
    public int[]            setupMoves;
    public int              iMaxRank;
    public String[]         backgrounds;
    public String[]         tileBackings;
    
    public int              requiredStamina;
    public int              requiredStone;
    public int              requiredWood;
    public int              requiredLevel;
    public String           requiredItem;
    public int              requiredFriends;
    public int              bridgeIndex;
    public int              requiredGold;
    public int              iDistance;
    public int              iLimit;
    public M3TrophyData     kObjective1;
    public M3TrophyData     kObjective2;
    public M3TrophyData     kObjective3;

    public String           sFeed;

    public float            npcMultiplier;         // computed to balance weekly battles
    public float            npcDamageMultiplier;         // computed to balance weekly battles

    public bool             m_weather;
    
    [NonSerialized]
    public  static float[]  REQUIRED_CAKE_MULTIPLIER = new float[]  { 1f, 1.5f, 2f, 2.5f, 3f, 5f }; 

    public M3LevelData( String key )
    {
        float in_weather = 1;
        sId 	               = key;
        battle                 = null;
        iType                  = M3LevelType.NORMAL;
        bWeekly                = false;
        npcMultiplier          = 1f;
        npcDamageMultiplier    = 1f;
        next			       = String.Empty;
        unlock			       = String.Empty;

        sFeed                  = String.Empty;

        // Stamina cost is 5 unless a "stamina" key is parsed.
        requiredStamina		   = 5;
        requiredWood	       = 0;
        requiredStone	       = 0;
        requiredFriends        = 0;
        bridgeIndex	           = -1;
        requiredGold	       = 0;
        
        chancePowerup		   = 0;
        chancePrincessTile	   = 0;
        // M3Model.instance must exist before a level is built, since several defaults are read
        // from its data.
        chanceConstructionTile = M3Model.instance.GetData("ConstructionChance", 0);
        requiredPrincessTiles  = 0;

        backgrounds            = null;
        tileBackings           = null;
        iDistance              = 0;
        iLimit                 = 0;
        iLevel                 = 0;
        requiredLevel          = 0;
        requiredItem           = String.Empty;
        
        setup                  = String.Empty;
        setupTiles             = null;
        setupHealth            = null;
        setupMoves             = null;
        iMaxRank               = -1;

        numOfTiles	           = M3Model.instance.GetData("NUM_TILE_TYPES", 6);
        fpCake                 = M3Model.instance.GetData("FPCake", 3);
        fpTurns	               = M3Model.instance.GetData("FPTurns", 2);
        fpTurnsAdd             = M3Model.instance.GetData("FPTurnsAdd", 1);
        // fpMultiplier starts at 1 through the local in_weather.
        fpMultiplier           = (int)in_weather;
        fpAttack               = String.Empty;
        kObjective1            = null;
        kObjective2            = null;
        kObjective3            = null;

        // -1 marks these as not set, so UpdateRegionData takes the region's values for them.
        diamondMultiplier      = -1;
        trivialPoints          = -1;
        maxPoints              = -1;
        minPoints              = -1;
    }

    public virtual int GetRequiredCake( int fpLevel, int cakeBonus )
    {
        float fMult;
        // fpLevel 0 gives 1x and 5 gives 5x; any fpLevel past the table also uses the last entry,
        // 5x.
        if ( fpLevel < REQUIRED_CAKE_MULTIPLIER.Length )
            fMult = REQUIRED_CAKE_MULTIPLIER[fpLevel];
        else
            fMult = REQUIRED_CAKE_MULTIPLIER[REQUIRED_CAKE_MULTIPLIER.Length-1];
        // Example: fpCake 3, fpLevel 2 (2x) and cakeBonus 25 give floor(3 * 2 * 0.75) = 4; a bonus
        // of 100 or more would give 0 or less, so the result is raised to 1.
        return Mathf.Max( 1, (int) Math.Floor( fpCake * fMult * (1-cakeBonus/100f) ) );       
    }

    public virtual float GetDiamondMultiplier()
    {
        return diamondMultiplier;
    }

    public virtual bool ShowDistance()
    {
        // Every level type except PRINCESS shows distance.
        return (iType != M3LevelType.PRINCESS);
    }
    
    public virtual void Parse(Hashtable data)
    {
        String   sKey 		    = null;
        String   sValue		    = null;
        
        foreach( object o in data.Keys )
        {
            sKey    = o.ToString();
            sValue  = data[sKey].ToString();
            
            switch( sKey )
            {
                // Each numeric key passes the field's current value as OlMathUtils.TryParse's
                // second argument.
                case "level"		    : iLevel                = OlMathUtils.TryParse(sValue, iLevel); break;
                case "requiredLevel"    : requiredLevel         = OlMathUtils.TryParse(sValue, requiredLevel); break;
                case "numOfTiles"	    : numOfTiles 		    = OlMathUtils.TryParse(sValue, numOfTiles); break;
                case "setup"		    : setup 			    = sValue; break;
                case "setupTiles"	    :
                    // Strings of one character or fewer leave setupTiles null; longer ones pass
                    // half their length as the second argument.
                    if (sValue.Length>1)
                        setupTiles          = GameModel.ParseIntArray(sValue, sValue.Length/2, -1); 
                    break;
                case "setupHealth"	    : setupHealth 		    = GameModel.ParseIntArray(sValue, 4, 25); break;
                // The "moves" key fills setupMoves.
                case "moves"	    : setupMoves 		    = GameModel.ParseIntArray(sValue, -1, -1); break;
                case "maxRank"          : iMaxRank              = OlMathUtils.TryParse(sValue, iMaxRank); break;
                case "feed"             : sFeed                 = sValue; break;
                case "type"             :
                    // Unrecognised type names leave iType as it was.
                    switch( sValue )
                    {
                        case "boss"     : iType = M3LevelType.BOSS;                     break;
                        case "outpost"  : iType = M3LevelType.OUTPOST;                  break;
                        case "princess" : iType = M3LevelType.PRINCESS;                 break;
                        case "bonus"    : iType = M3LevelType.BONUS;                    break;
                        
                    }
                    break;
                // Any value, even "false", marks the level weekly, since only the key's presence
                // is checked.
                case "weekly"           : bWeekly               = true;                 break;
                case "weather"          : m_weather             = OlMathUtils.TryParse(sValue, m_weather); break;
                
                // default cake is 3 over a double turn
                case "fpCake"		    : fpCake    = OlMathUtils.TryParse(sValue, fpCake); break;
                case "fpTurns"	        : fpTurns   = OlMathUtils.TryParse(sValue, fpTurns); break;
                // The "fpDamage" key sets fpMultiplier.
                case "fpDamage"         : fpMultiplier  = OlMathUtils.TryParse(sValue, fpMultiplier); break;
                case "fpAttack"         : fpAttack  = sValue; break;
                case "diamondMultiplier": diamondMultiplier = OlMathUtils.TryParse(sValue, diamondMultiplier); break;
                case "trivialPoints"    : trivialPoints     = OlMathUtils.TryParse(sValue, trivialPoints);  break;
                case "maxPoints"        : maxPoints         = OlMathUtils.TryParse(sValue, maxPoints);      break;
                case "minPoints"        : minPoints         = OlMathUtils.TryParse(sValue, minPoints);      break;

                // Split takes the first character of the one-character string, so battle entries
                // are separated by semicolons.
                case "battle"		    : battle 	        = sValue.Split(";"[0]); break;
                case "stamina"		    : requiredStamina   = OlMathUtils.TryParse(sValue, requiredStamina);   break;
                case "wood"		        : requiredWood 	    = OlMathUtils.TryParse(sValue, requiredWood); break;
                case "stone"		    : requiredStone     = OlMathUtils.TryParse(sValue, requiredStone); break;
                case "gold"		        : requiredGold      = OlMathUtils.TryParse(sValue, requiredGold); break;
                case "friends"	        : requiredFriends   = OlMathUtils.TryParse(sValue, requiredFriends); break;
                case "bridge"	        : bridgeIndex       = OlMathUtils.TryParse(sValue, bridgeIndex); break;
                
                case "next"		        : next 			    = sValue; break;
                case "unlock"		    : unlock 		    = sValue; break;
                case "chancePowerup"    : chancePowerup     = OlMathUtils.TryParse(sValue, chancePowerup); break;
                case "chanceConstructionTile" : chanceConstructionTile = OlMathUtils.TryParse(sValue, chanceConstructionTile); break;
                case "chancePrincessTile"   :
                    chancePrincessTile  = OlMathUtils.TryParse(sValue, chancePrincessTile);
                    // A princess tile chance or a princess tile count forces the PRINCESS type,
                    // whatever "type" says and in whichever order the keys come.
                    iType               = M3LevelType.PRINCESS;
                    break;
                case "princess"     :
                    requiredPrincessTiles  = OlMathUtils.TryParse(sValue, requiredPrincessTiles);
                    iType                  = M3LevelType.PRINCESS;
                    break;
                case "distance"     : iDistance = OlMathUtils.TryParse(sValue, iDistance, 1000f);  break;

                case "limit"        : iLimit            = OlMathUtils.TryParse(sValue, iLimit);  break;
                // backgrounds and, under the "grid" key, tileBackings are comma-separated lists.
                case "backgrounds"  : backgrounds       = sValue.Split(","[0]);     break;
                case "grid"         : tileBackings      = sValue.Split(","[0]);     break;
                // Objective keys are resolved to trophy data through
                // M3Model.instance.GetObjective.
                case "obj1"         : kObjective1       = M3Model.instance.GetObjective( sValue );      break;
                case "obj2"         : kObjective2       = M3Model.instance.GetObjective( sValue );      break;
                case "obj3"         : kObjective3       = M3Model.instance.GetObjective( sValue );      break;
                case "diamondLimit" : break; // unused
                // Unknown keys are logged and skipped.
                default             : DebugInternal.LogError("M3LevelData: Unknown JSON property: " + sKey    ); break;
            }
        }
        // Runs after the loop so key order doesn't matter: level 12 with no requiredLevel needs
        // level 11. An explicit 0 is treated the same as a missing value.
        if (requiredLevel == 0) requiredLevel = iLevel-1;
    }

    public virtual void UpdateRegionData( M3MapRegion kRegion )
    {
        // Only fields still at their markers take the region's value, so values parsed for the
        // level win; this must run after Parse. The !(x >= 0) test also catches NaN.
        if (fpAttack == String.Empty)       fpAttack        = kRegion.fpAttack;
        if (!(diamondMultiplier >= 0))      diamondMultiplier = kRegion.diamondMultiplier;
        if (trivialPoints < 0)              trivialPoints = kRegion.trivialPoints;
        if (maxPoints < 0)                  maxPoints = kRegion.maxPoints;
        if (minPoints < 0)                  minPoints = kRegion.minPoints;

        // The four bonus lists are always replaced by new lists built from the region's, whatever
        // the level parsed.
        m_cakeTileBonusCount            = new WeightedIntList( kRegion.m_cakeTileBonusCount );
        m_cakeTileBonusMultiplier       = new WeightedIntList( kRegion.m_cakeTileBonusMultiplier );
        m_diamondTileBonusCount         = new WeightedIntList( kRegion.m_diamondTileBonusCount );
        m_diamondTileBonusMultiplier    = new WeightedIntList( kRegion.m_diamondTileBonusMultiplier );
    }

    public virtual String GetName()
    {
        String sName = null;
        // Lookup order: a localised "<id>_Full" string, then for weekly levels the plain id
        // string, then the "levelFullName" template with the id's localised text as its name
        // parameter.
        if ( Mgr<LocalizationMgr>.inst.HasKey( sId + "_Full" ) )
        {
            sName = Mgr<LocalizationMgr>.inst.StringLookup( sId + "_Full" );
        }
        else if ( bWeekly )
        {
            sName = Mgr<LocalizationMgr>.inst.StringLookup(sId);
        }
        else
        {
            sName =	Mgr<LocalizationMgr>.inst.StringLookup("levelFullName", new Boo.Lang.Hash() { {"name", Mgr<LocalizationMgr>.inst.StringLookup(sId)} } );
        }
        return sName;
    }

    public  M3LevelCon m_con;    
    public  virtual M3LevelCon GetCon( int rankPoints )
    {
        // Checked from the highest threshold down and the first match wins: with trivial 500, max
        // 300 and min 100, ranks 600, 400, 50 and 200 give TRIVIAL, EASY, HARD and NORMAL. The
        // result is also kept in m_con.
        m_con = M3LevelCon.NORMAL;
        if ( rankPoints > trivialPoints )
        {
            m_con = M3LevelCon.TRIVIAL;
        }
        else if ( rankPoints > maxPoints )
        {
            m_con = M3LevelCon.EASY;
        }
        else if ( rankPoints < minPoints )
        {
            m_con = M3LevelCon.HARD;
        }
        return m_con;
    }

    public virtual int GetTileBonusCount( TileType iTileType )
    {
        int iResult;
        if ( iTileType == TileType.TILE_CAKE )
        {
            // Draws a weighted value from the cake list out of 1000; princess levels never get
            // cake bonuses.
            iResult = m_cakeTileBonusCount.Chance( 1000 );
            if ( iType == M3LevelType.PRINCESS )
                iResult = 0;
        }
        else if ( iTileType == TileType.TILE_WOOD )
        {
            // Wood tiles read the diamond lists.
            iResult = m_diamondTileBonusCount.Chance( 1000 );
        }
        else
            iResult = 0;
        // Negative draws count as no bonus.
        if ( iResult < 0 )  iResult = 0;
        return iResult;
    }

    public virtual int GetTileBonusMultiplier( TileType iTileType )
    {
        int iChance = 1000;
        int iResult;
        if ( iTileType == TileType.TILE_CAKE )
        {
            iResult = m_cakeTileBonusMultiplier.Chance( 1000 );
            if ( iType == M3LevelType.PRINCESS )
                iResult = 0;
        }
        else if ( iTileType == TileType.TILE_WOOD )
        {
            iResult = m_diamondTileBonusMultiplier.Chance( iChance );
        }
        else
            iResult = 0;
        // Here a negative draw becomes 1, a neutral multiplier, while princess cake tiles and
        // other tile types still return 0.
        if ( iResult < 0 )  iResult = 1;
        return iResult;
    }

    public virtual void CopyToWeekly( M3LevelData source, int playerRankPoints, int playerWeeklyWins )
    {
        // Copies board and reward settings from source but clears the next and unlock links, the
        // bridge and the gold cost, and fixes the diamond multiplier at 1. Arrays and weighted
        // lists are assigned by reference, so the weekly level shares them with source.
        iType                   = source.iType;
        numOfTiles              = source.numOfTiles;
        battle                  = source.battle;
        next                    = String.Empty;
        unlock                  = String.Empty;
        chancePowerup           = source.chancePowerup;
        chanceConstructionTile  = source.chanceConstructionTile;
        chancePrincessTile      = source.chancePrincessTile;
        requiredPrincessTiles   = source.requiredPrincessTiles;
        fpCake                  = source.fpCake;
        fpTurns                 = source.fpTurns;
        fpTurnsAdd              = source.fpTurnsAdd;
        fpMultiplier            = source.fpMultiplier;
        fpAttack                = source.fpAttack;
        diamondMultiplier       = 1;
        trivialPoints           = source.trivialPoints;
        maxPoints               = source.maxPoints;
        minPoints               = source.minPoints;
        m_cakeTileBonusCount         = source.m_cakeTileBonusCount;
        m_cakeTileBonusMultiplier    = source.m_cakeTileBonusMultiplier;
        m_diamondTileBonusCount      = source.m_diamondTileBonusCount;
        m_diamondTileBonusMultiplier = source.m_diamondTileBonusMultiplier;
        setup                   = source.setup;
        setupTiles              = source.setupTiles;
        setupHealth             = source.setupHealth;
        setupMoves              = source.setupMoves;
        iMaxRank                = source.iMaxRank;
        backgrounds             = source.backgrounds;
        tileBackings            = source.tileBackings;
        bridgeIndex             = 0;
        requiredGold            = 0;
        iDistance               = source.iDistance;
        iLimit                  = source.iLimit;
        // minPoints here is the value just copied from source. Example: 3 weekly wins, 1200 rank
        // points and minPoints 1000 give 1.3 * 1200 / 1000 = 1.56 for both multipliers.
        npcMultiplier           = (1f + playerWeeklyWins * .1f) * playerRankPoints / minPoints;
        npcDamageMultiplier     = (1f + playerWeeklyWins * .1f) * playerRankPoints / minPoints;
        
        // The inputs and result are logged as warnings each time a weekly level is built.
        DebugInternal.LogWarning( "player = " + playerRankPoints + " min = " + minPoints );
        DebugInternal.LogWarning( "npc multiplier = " + npcMultiplier + " wins=" + playerWeeklyWins );
    }
    
}
