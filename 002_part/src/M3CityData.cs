/*
 * A city marker on a map with a name, level id and x, y position, parsed from a Hashtable. Its
 * status starts open. Save writes nothing, and Restore ignores its input and sets the status back
 * to open.
 */
using UnityEngine;
using System.Collections;
using CyvoRa;



[System.Serializable]
public class M3CityData 
{
	public M3Map m_kMap;
	
	public string sId;
	public string sName;
	public string sLevel;
	
	public float x;
	public float y;

	public string sStatus;
	
	[System.NonSerialized]
	public static string STATUS_OPEN = "open";
	
	[System.NonSerialized]
	public static string STATUS_CLOSED = "closed";
				
		
	public M3CityData(M3Map map, string key)
	{	
		m_kMap = map;
		
		sStatus = STATUS_OPEN;
		sId = key;	
		sName = string.Empty;
		sLevel = string.Empty;				
	}

	public virtual string GetStatus()
	{
		return sStatus;	
	}
		
	public virtual void Save(Hashtable output)
	{
	
	}
	
	public virtual void Restore(Hashtable input)
	{
		// Every restore reopens the city, whatever was stored.
		sStatus = STATUS_OPEN;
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
				case "name": sName = sValue; break;
				case "level": sLevel = sValue; break;
				// A position value that fails to parse keeps the previous coordinate.
				case "x": x = (float)OlMathUtils.TryParse(sValue, x); break;
				case "y": y = (float)OlMathUtils.TryParse(sValue, y); break;			
				default: break;
			}			
		}
	}	
}
