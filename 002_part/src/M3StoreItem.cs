/*
 * Describes one store entry read from a key/value table. The constructor sets defaults (gold
 * category, unlimited purchases, count shown, for sale). Parse feeds each key to ParseData and,
 * once all keys are applied, registers the item's category with the shared model if the item is on
 * sale. GetCategoryFromString turns category names into the numeric codes declared at the top.
 */
using System;
using System.Collections;
using CyvoRa;

[System.Serializable]
public class M3StoreItem 
{
    public static int CAT_NONE = 0;

    public static int CAT_GOLD = 1;

    /// <summary>
    /// Codes are grouped by hundreds: 1 for gold, the 100s for powerup-like items and the 200s for
    /// resources. INSTANT is 100, below POWERUP's 101, and 102 is not used.
    /// </summary>
    public static int CAT_POWERUP = 101;
    public static int CAT_INSTANT = 100;
    public static int CAT_BOOST = 103;
    public static int CAT_RENTAL = 104;
    public static int CAT_TURN = 105;
    
    public static int CAT_HEALTH = 200;
    public static int CAT_DAMAGE = 201;
    public static int CAT_DIAMOND = 202;
    public static int CAT_CAKE = 203;
    public static int CAT_GEMS = 204;
    public static int CAT_REVIVE = 205;
    public static int CAT_STAMINA = 206;
    
    /// <summary>
    /// Default purchase limit for items whose data sets no limit.
    /// </summary>
    public static int UNLIMITED = 9999;
    
    public string m_sId;
    public int m_cost;
    public int m_keys;
    public string m_label;
    public int m_category;
    public float m_order;
    public int m_limit;
    public string m_image;
    public bool m_showcount;
    public bool m_forsale;
    public bool m_onsale;
    public int m_quantity;
    
    public M3StoreItem(string sKey)
    {
        m_showcount = true;
        m_forsale = true;
        m_sId = sKey;
        m_category = CAT_GOLD;
        m_limit = UNLIMITED;
    }

    virtual public void Parse( Hashtable data )
    {
        string sKey = null;
        string sValue = null;
        object keyLabel = null;

        IEnumerator eItem = data.Keys.GetEnumerator();
        while(eItem.MoveNext())
        {
            keyLabel = eItem.Current;
            sKey = keyLabel.ToString();
            sValue = data[sKey].ToString();
            ParseData(sKey, sValue);
        }
        // Checked after the loop so that the category registered is the final one, whatever order
        // the table yields its keys in.
        if (m_onsale)
            M3Model.instance.AddSaleItem(m_category);
    }

    virtual protected bool ParseData( string sKey, string sValue )
    {
        switch(sKey)
        {
			case "cost":
			    m_cost = OlMathUtils.TryParse(sValue, m_cost);
			    // If the integer reading yields 0, the value is read again as a float and scaled
			    // to hundredths, so a float reading of 2.5 becomes a cost of 250. The cast
			    // truncates, so 0.015 becomes 1.
			    if (m_cost == 0)
			    	m_cost = (int)(100*OlMathUtils.TryParse(sValue, 0f));
				break;
			case "keys":
				m_keys = OlMathUtils.TryParse(sValue, m_keys);
				break;
			case "quantity":
				m_quantity = OlMathUtils.TryParse(sValue, m_quantity);
				break;
			case "label":
				m_label = sValue;
				break;
			case "order":
				m_order = OlMathUtils.TryParse(sValue, m_order);
				break;
			case "category":
				m_category = GetCategoryFromString(sValue);
				break;
			case "limit":
				m_limit = OlMathUtils.TryParse(sValue, m_limit);
				break;
			case "image":
				m_image = sValue;
				break;
			case "showcount":
				m_showcount = OlMathUtils.TryParse(sValue, m_showcount);
				break;
			case "forsale":
				m_forsale = OlMathUtils.TryParse(sValue, m_forsale);
				break;
			case "onsale":
				m_onsale = OlMathUtils.TryParse(sValue, m_onsale);
				break;
			// Accepted so they are not logged as unknown, but their values are discarded.
			case "discount":
			case "bonus":
			    break;
			default:
				// Unknown keys are logged and reported with false; Parse ignores the return value
				// and keeps going.
				DebugInternal.LogError("M3StoreItem: Unknown JSON property: " + sKey);
				return false;
		}
		return true;
    }
    
    /// <summary>
    /// Any name not listed, including one that differs only in letter case, maps to CAT_NONE (0).
    /// </summary>
    static public int GetCategoryFromString( string sValue )
    {
        int result = CAT_NONE;
	    switch(sValue)
	    {
		    case "gold":
			    result = CAT_GOLD;
			    break;
		    case "powerup":
			    result = CAT_POWERUP;
			    break;
		    case "instant":
			    result = CAT_INSTANT;
			    break;
		    case "boost":
                result = CAT_BOOST;
                break;
            case "rental":
                result = CAT_RENTAL;
                break;
            case "turn":
                result = CAT_TURN;
                break;
            case "stamina":
                result = CAT_STAMINA;
                break;
		    case "health":
			    result = CAT_HEALTH;
			    break;
		    case "damage":
			    result = CAT_DAMAGE;
			    break;
		    case "diamond":
			    result = CAT_DIAMOND;
			    break;
		    case "cake":
			    result = CAT_CAKE;
			    break;
		    case "gems":
			    result = CAT_GEMS;
			    break;
		    case "revive":
			    result = CAT_REVIVE;
			    break;
	    }
	    return result;
    }
}
