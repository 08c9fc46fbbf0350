/*
 * Settings for one block: type, duration, slot, starting turn, boss flag and a grid of tile
 * backings. The NPC type is attached afterwards through SetNPCType rather than parsed. In Parse,
 * the int and bool values use the standard TryParse, which writes 0 or false when parsing fails.
 * So a bad "slot" gives 0, not SLOT_ANY.
 */
using System.Collections;
using System.Globalization;

[System.Serializable]
public class M3BlockData 
{
	public string sId;
	public float duration;
	public string type;
	
	// slot
	[System.NonSerialized]
	public static int SLOT_ANY = -1;
	public int slot;
	
	public bool boss;
	
	[System.NonSerialized]
	public static int STARTING_TURN_DEFAULT = -1;
	public int startingActionInterval;
	
	public M3TypeData m_typeData;
	
	public string[] tileBackings;
	
	public M3BlockData(string key)
	{				
		sId = key;
		type = string.Empty;
		duration = 1.0f;
		tileBackings = null;
		startingActionInterval = STARTING_TURN_DEFAULT;
		slot = SLOT_ANY;		
		boss = false;		
	}	
	
	public virtual M3TypeData GetNPCType()
	{
		return m_typeData;
	}
	
	public virtual void SetNPCType(M3TypeData data)
	{
		m_typeData = data;
	}

	public virtual void Parse(Hashtable data)
	{
		string key = null;
		string sValue = null;		
		foreach(object oKey in data.Keys)
		{		
			key = oKey.ToString();			
			sValue = data[key].ToString();
			
			switch(key)
			{
				case "type": type = sValue; break;
				// Invariant culture makes "1.5" parse the same on every device locale, and
				// thousands separators are accepted.
				case "duration": float.TryParse(sValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out duration); break;
				// slot = -1 slot = any other int specific
				case "slot": int.TryParse(sValue,out slot); break;				
				case "startingTurn": int.TryParse(sValue,out startingActionInterval); break;
				case "boss": bool.TryParse(sValue,out boss); break;
				// The grid string is split into an array of backing names by
				// GameModel.ParseStringArray.
				case "grid": tileBackings = GameModel.ParseStringArray(sValue,-1,string.Empty); break;
				
				default: break;
			}
		}
	}
}
