/*
 * Battle definition made of an id and a sequence list split on semicolons. Other keys are ignored.
 */
using System.Collections;

[System.Serializable]
public class M3BattleData 
{
	public string sId;	
	public string[] sequence;		
			
	public M3BattleData(string key)
	{		
		sId = key;		
		sequence = null;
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
				case "sequence": sequence = sValue.Split(';'); break;				

				default: break;
			}
		}
	}

}
