using System;
using System.Collections;
using DordaZo;
using CyvoRa;

/**
 * Data structure for defense unit spawner attacks/defenses
 */
[System.Serializable]
public class M3DefenseData
{
    public string sId;				// this is the attack/defense key
    public string sAttack;			// this is the asset to spawn to attack this monster
    public string sSpawn;			// this is what to spawn at death of monster
    public int iStealWood;		// amount to decrement wood when this defender spawns
    /// <summary>
    /// Parsed values are stored as given; the sign is not checked here.
    /// </summary>
    public int iStealCake;		// amount to decrement cake when this defender spawns

    public M3DefenseData(string key)
    {
        sId = key;
        sAttack = String.Empty;
        sSpawn = String.Empty;
        iStealWood = 0;
        iStealCake = 0;
    }

	public virtual void Parse(Hashtable data)
	{
		string key = null;
		string value = null;
		
        foreach ( object k in data.Keys )
        {
            key = k.ToString();
            value = data[ key ].ToString();

			switch (key)
			{
				case "attack":
					sAttack = value;
					break;
				case "spawn":
					sSpawn = value;
					break;
				case "stealwood":
					iStealWood = OlMathUtils.TryParse(value, iStealWood);
					break;
				case "stealcake":
					iStealCake = OlMathUtils.TryParse(value, iStealCake);
					break;
                default:
	        		// Unlike the consumable parser, any key not listed here is logged with no
	        		// fallback.
	        		DebugInternal.LogError("M3DefenseData: Unknown JSON property: "+key);
					break;
			}
        }

	}
	
			
}
