/*
 * Multipliers that a match chain of a given length applies to damage, healing, revive, knockback,
 * stun and items. Parse fills them from a Hashtable and logs unknown keys. Combine folds another
 * chain's multipliers into this one in place, so one object can accumulate several chains.
 */
using System.Collections;
using CyvoRa;

[System.Serializable]
public class M3ChainData 
{
	public string sId;
	public int length;
	public float damageMultiplier;
	public float healthMultiplier;
	public float reviveMultiplier;
	public float knockbackMultiplier;
	public float stunMultiplier;
	public float itemMultiplier;
		
	public M3ChainData(string key)
	{		
		sId = key;
		length = 0;
		damageMultiplier = 1.0f;
		healthMultiplier = 1.0f;
		reviveMultiplier = 1.0f;
		knockbackMultiplier = 1.0f;
		stunMultiplier = 1.0f;
		itemMultiplier = 1.0f;
	}

	public virtual void Combine(M3ChainData kChain)
	{
		// A null chain leaves the values untouched.
		if (kChain==null) return;
		
		// Multipliers compound. Damage 1.5 combined with 2.0 becomes 3.0. The length is not
		// combined.
		damageMultiplier *= kChain.damageMultiplier;
		healthMultiplier *= kChain.healthMultiplier;
		knockbackMultiplier *= kChain.knockbackMultiplier;			
		stunMultiplier *= kChain.stunMultiplier;
		itemMultiplier *= kChain.itemMultiplier;
		reviveMultiplier *= kChain.reviveMultiplier;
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
				case "len": length = (int)OlMathUtils.TryParse(sValue, length); break;
				case "damageMultiplier": damageMultiplier = (float)OlMathUtils.TryParse(sValue, damageMultiplier); break;
				
				case "itemMultiplier": itemMultiplier = (float)OlMathUtils.TryParse(sValue, itemMultiplier); break;
				
				case "healthMultiplier": healthMultiplier = (float)OlMathUtils.TryParse(sValue, healthMultiplier); break;
				case "knockbackMultiplier": knockbackMultiplier = (float)OlMathUtils.TryParse(sValue, knockbackMultiplier); break;
				case "stunMultiplier": stunMultiplier = (float)OlMathUtils.TryParse(sValue, stunMultiplier); break;
				case "reviveMultiplier": reviveMultiplier = (float)OlMathUtils.TryParse(sValue, reviveMultiplier); break;
								
 
				default: DebugInternal.LogError("M3ChainData: Unknown JSON property: " + key); break;
			}
		}
	}
}
