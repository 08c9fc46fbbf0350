/*
 * Weapon record that holds only an id. Parse walks a key/value table, accepts reviveMultiplier
 * without storing its value, and logs an error for every other key, so no parsed value changes the
 * weapon.
 */
using System;
using System.Collections;

[System.Serializable]
public class M3Weapon 
{
	public string sId;		// Type for asset loading

    public M3Weapon( string key )
    {
        sId = key;
    }

    virtual public void Parse( Hashtable data )
    {
        string sLabel = null;
        string sValue = null;
        object keyLabel;

	    IEnumerator eItem = data.Keys.GetEnumerator();
	    while(eItem.MoveNext())
	    {
	        keyLabel = eItem.Current;
	        sLabel = keyLabel.ToString();
	        sValue = data[sLabel].ToString();
	        switch(sLabel)
	        {
			case "reviveMultiplier":
				break;
			default:
				DebugInternal.LogError("M3Weapon: Unknown JSON property: " + sLabel);
				break;
			}
        }
    }
}
