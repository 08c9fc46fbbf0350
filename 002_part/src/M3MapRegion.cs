/*
 * Holds the settings of one map region: its level range, unlock requirements, attack name, point
 * limits and the bonus tables for cake and diamond tiles. The constructor fills every field with a
 * default, reading the four bonus tables from M3Model.instance with literal fallbacks. Parse then
 * overwrites fields from a Hashtable of region data, so it must run after construction for that
 * data to take effect. Keys Parse does not recognise are logged as errors and otherwise ignored.
 */
using UnityEngine;
using System.Collections;
using CyvoRa;

[System.Serializable]
public class M3MapRegion
{
    /// <summary>
    /// Map this region belongs to, set once by the constructor.
    /// </summary>
    public M3Map    m_kMap;
    /// <summary>
    /// Key given at construction; Parse has no case that changes it.
    /// </summary>
    public string   sId;

    public int      iRegion;
    public string   content;
    /// <summary>
    /// Both ends of the level range default to 1 and are replaced by the "first" and "last" entries
    /// of the data.
    /// </summary>
    public int      firstLevel;
    public int      lastLevel;
    public string   fpAttack;
	public float	diamondMultiplier;

	public int		trivialPoints;
	public int		maxPoints;
	public int		minPoints;

	/// <summary>
	/// Bonus tables are kept as raw text of comma-separated, colon-joined number pairs, stored
	/// unparsed. They come either from model data or from the region's own bonus keys.
	/// </summary>
	public string	m_cakeTileBonusCount;
	public string	m_cakeTileBonusMultiplier;
	public string	m_diamondTileBonusCount;
	public string	m_diamondTileBonusMultiplier;

	public int		requiredLevel;
    public int      requiredWood;
    public int      requiredStone;
    public int      requiredFriends;
    public int      requiredDaily;
    public int      requiredGold;
    public int      requiredStars;
    /// <summary>
    /// Stays -1 unless the data holds a "bridge" entry.
    /// </summary>
    public int      bridgeIndex;

    public M3MapRegion(M3Map map, string key)
    {
        m_kMap      = map;
        sId = key;

        iRegion     = 0;
        content     = "CANADA";
        fpAttack    = "fpcake1";
        requiredLevel       = 1;
        firstLevel          = 1;
        lastLevel           = 1;
		diamondMultiplier	= 1.0f;
		trivialPoints		= 64;
		maxPoints			= 64;
		minPoints			= 4;

		// Model-wide values are read first so that a region without its own cakeBonusCount and
		// similar keys still has a table. Each call passes a literal default string as its second
		// argument.
		M3Model	kModel		= M3Model.instance;
		m_cakeTileBonusCount		= kModel.GetData("CakeTileBonusCount",			"1:10,2:5,4:1");
		m_cakeTileBonusMultiplier	= kModel.GetData("CakeTileBonusMultiplier",		"2:10,4:5,10:1");
		m_diamondTileBonusCount		= kModel.GetData("DiamondTileBonusCount",		"1:8,2:5,3:3,5:1");
		m_diamondTileBonusMultiplier= kModel.GetData("DiamondTileBonusMultiplier",	"2:5,3:3,4:1");

		requiredWood        = 0;
        requiredStone       = 0;
        requiredFriends     = 0;
        requiredDaily       = 0;
        requiredGold        = 0;
        requiredStars       = 0;
        bridgeIndex = -1;
    }

    /// <summary>
    /// Walks every key of data once. Hashtable order is unspecified, but each case sets a different
    /// field, so order does not change the result. Numeric cases pass the field's current value to
    /// OlMathUtils.TryParse alongside the text. A key that is absent leaves the constructor default
    /// untouched.
    /// </summary>
    virtual public void Parse(Hashtable data)
    {
        string  tag     = null;
        string  value   = null;
        foreach (object key in data.Keys)
        {
            tag   = key.ToString();
            // Every value is turned into text first, so numbers and strings in the data go through
            // the same path before parsing.
            value = data[tag].ToString();
            switch (tag)
            {
                case "region":      iRegion                 = OlMathUtils.TryParse(value, iRegion);                 break;
                case "fpAttack":    fpAttack                = value;                                                break;
                // The "update" key, not a key named "content", fills content.
                case "update":      content                 = value;                                                break;
                case "first":       firstLevel              = OlMathUtils.TryParse(value, firstLevel);              break;
                case "last":        lastLevel               = OlMathUtils.TryParse(value, lastLevel);               break;
                case "level":       requiredLevel           = OlMathUtils.TryParse(value, requiredLevel);           break;
                case "wood":        requiredWood            = OlMathUtils.TryParse(value, requiredWood);            break;
                case "stone":       requiredStone           = OlMathUtils.TryParse(value, requiredStone);           break;
                case "gold":        requiredGold            = OlMathUtils.TryParse(value, requiredGold);            break;
                case "friends":     requiredFriends         = OlMathUtils.TryParse(value, requiredFriends);         break;
                case "daily":       requiredDaily           = OlMathUtils.TryParse(value, requiredDaily);           break;
                case "stars":       requiredStars           = OlMathUtils.TryParse(value, requiredStars);           break;
                case "bridge":      bridgeIndex             = OlMathUtils.TryParse(value, bridgeIndex);             break;
				case "diamondMultiplier":
									diamondMultiplier		= OlMathUtils.TryParse(value, diamondMultiplier);		break;

				case "trivialPoints":
									trivialPoints			= OlMathUtils.TryParse(value, trivialPoints);			break;

				case "maxPoints":
									maxPoints				= OlMathUtils.TryParse(value, maxPoints);				break;

				case "minPoints":
									minPoints				= OlMathUtils.TryParse(value, minPoints);				break;


				case "cakeBonusCount":
									m_cakeTileBonusCount		= value;											break;

				case "cakeBonusMultiplier":
									m_cakeTileBonusMultiplier	= value;											break;

				case "diamondBonusCount":
									m_diamondTileBonusCount		= value;											break;

				case "diamondBonusMultiplier":
									m_diamondTileBonusMultiplier= value;											break;

                // diamondLimit is accepted without storing anything, so it is not logged as
                // unknown.
                case "diamondLimit":																													break;
                // An unknown key is logged and skipped, and parsing continues with the next key.
                default:            Debug.LogError("M3MapRegion: Unknown JSON property: " + tag);                           break;
            }
        }
    }
}
