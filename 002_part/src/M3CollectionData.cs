/*
 * Definition of an item collection: its name, visibility, reward id, required type, list of
 * required items, and how many of them are needed. IsComplete counts how many listed items appear
 * in the held set.
 */
using System.Collections;
using System.Collections.Generic;
using CyvoRa;

[System.Serializable]
public class M3CollectionData 
{
	
	[System.NonSerialized]
	public static int COUNT_ALL = -1;
	protected string m_collectionId;
	protected string m_name;	
	protected bool m_visible;
	protected int m_requiredCount;
	protected string m_requiredType;
	protected string[] m_requiredItems ;
	protected string m_rewardId;
	
	public M3CollectionData(string sId)
	{			
		m_collectionId = sId;		
		m_visible = true;
		m_requiredCount = COUNT_ALL;
		m_requiredType = string.Empty;
		m_requiredItems = null;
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
				case "name" 			: m_name = sValue; break;
				case "reward" 			: m_rewardId = sValue; break;
				case "count": m_requiredCount = (int)OlMathUtils.TryParse(sValue,m_requiredCount); break;
				case "type" :  m_requiredType	= sValue; break;
				case "items": m_requiredItems	= sValue.Split(','); break;
				
				default: break;
			}
		}
	}

	public virtual string GetReward()
	{
		return m_rewardId;
	}

	/// <summary>
	/// Whether the held items include the required count of the listed items.
	/// </summary>
	public virtual bool IsComplete(HashSet<string> items)
	{
		// With no item list the collection can never complete.
		if (m_requiredItems == null)
			return false;
		int held = 0;
		foreach (string sItem in m_requiredItems)
			if (items.Contains(sItem))
				++held;
		// Say the items are a, b and c and the held set is {a, c}. A count of 2 completes with 2
		// >= 2, but COUNT_ALL needs all 3. An item listed twice is counted twice.
		return held >= (m_requiredCount == COUNT_ALL ? m_requiredItems.Length : m_requiredCount);
	}
}
