/*
 * Defines a board cell type from a Hashtable: its next cell, sprite, front and empty flags, melt
 * value, category, match action, powerup and tile type. Unlisted keys are ignored. M3CellEvent
 * carries an action together with either a cell or a mob.
 */
using System.Collections;
using CyvoRa;

[System.Serializable]
public class M3CellData 
{	
	[System.NonSerialized]
	public static string TYPE_ALL = "all";
	public string sId;
	public string sNext;
	public string sOnMatch;
	public string sPowerup;
	public string sTileType;
	/// <summary>
	/// Only "boss", "gate" and "ice" change the category. Any other value leaves TYPE_NONE.
	/// </summary>
	public M3CellCategory category;
	public string sSprite;
	public bool bFront;
	public bool bEmpty;
	public int iMelt;		
	
	public M3CellData(string key)
	{		
		sId = key;
		sNext = string.Empty;
		sSprite = string.Empty;
		bFront = false;
		bEmpty = false;
		category = M3CellCategory.TYPE_NONE;
		// "any" is the default tile type until the data gives "tile".
		sTileType = "any";
		sOnMatch = string.Empty;				
		sPowerup = string.Empty;
		iMelt = 0;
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
				case "next": sNext = sValue; break;
				case "front": bFront = (bool)OlMathUtils.TryParse(sValue, bFront); break;
				case "melt": iMelt = (int) OlMathUtils.TryParse(sValue, iMelt); break;
				case "category":
						switch(sValue)
						{
							case "boss":  category = M3CellCategory.TYPE_BOSS; break;
							case "gate":  category = M3CellCategory.TYPE_GATE; break;
							case "ice":  category = M3CellCategory.TYPE_ICE; break;
							default: break;
						}
					break;
				case "empty": bEmpty = (bool)OlMathUtils.TryParse(sValue, bEmpty); break;
				case "anim": sSprite = sValue; break;
				case "onMatch": sOnMatch = sValue; break;
				case "powerup": sPowerup = sValue; break;
				case "tile": sTileType = sValue; break;

				default: break;
			}
		}
	}
}




[System.Serializable]
public class M3CellEvent : EventData
{
	public M3CombatCell m_cell;
	public M3Mob m_mob;
	public M3CellAction m_action;
	
	/// <summary>
	/// Each constructor leaves the other target null, so handlers can tell a cell event from a mob
	/// event.
	/// </summary>
	public M3CellEvent(M3CellAction action, M3CombatCell cell)
	{
		m_action = action;
		m_cell = cell;
		m_mob = null;
	}
	
	public M3CellEvent(M3CellAction action, M3Mob mob)
	{
		m_action = action;
		m_cell = null;
		m_mob = mob;
	}
}
