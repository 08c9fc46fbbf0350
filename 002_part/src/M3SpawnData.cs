/*
 * Holds one spawn list read from a key/value table. Parse copies the known keys and expands the
 * block list. FirstSpawnIndex links a base spawn and finds the starting slot in it, and NextSpawn
 * picks a block by index, handing the call to the linked base when there is one. FirstSpawnIndex
 * must run before NextSpawn, or the base link is not used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CyvoRa;

[System.Serializable]
public class M3SpawnData 
{
    public string id;
    public int delay = 1;
    public string[] blocks;
    public int max = 1;
    public string sFirst;
    public string sBase;
    public M3SpawnData @base;
    
    public M3SpawnData(string sKey)
    {
        id = sKey;
        sFirst = String.Empty;
        sBase = String.Empty;
        @base = null;
    }
    
    virtual public void Parse( Hashtable data )
    {
        object key;
        string sLabel;
        string sValue;

        IEnumerator enumerator = data.Keys.GetEnumerator();
        while(enumerator.MoveNext())
        {
            key = enumerator.Current;
            sLabel = key.ToString();
            sValue = data[key].ToString();
		    switch(sLabel)
		    {
			case "delay":
				delay = OlMathUtils.TryParse(sValue, delay);
				break;
			case "blocks":
				ParseBlocks(sValue);
				break;
			case "max":
				max = OlMathUtils.TryParse(sValue, max);
				break;
			case "first":
				sFirst = sValue;
				break;
			case "base":
			    sBase = sValue;
			    break;
			default:
				break;
			}
		}
    }
    
    virtual protected void ParseBlocks( string sValue )
    {
        String[] vValues;
        List<String> vBlocks;
        string[] vEntry;
        int i, j;

        vBlocks = new List<String>();
        
        // Splits "a:2;b" into ["a","a","b"]. An entry with a count repeats its name that many
        // times, a count of 0 adds nothing, and an entry without a colon is added once.
        vValues = sValue.Split(";"[0]);
        for(i = 0; i < vValues.Length; i++)
        {
            vEntry = vValues[i].Split(":"[0]);
            if (vEntry.Length > 1)
            {
                int iCount = OlMathUtils.TryParse(vEntry[1], 0);
                for(j = 0; j < iCount; j++)
                    vBlocks.Add(vEntry[0]);
            }
            else
            {
                vBlocks.Add(vEntry[0]);
            }
        }
        
        blocks = new string[vBlocks.Count];
        for(i = vBlocks.Count-1; i >= 0; i--)
            blocks[i] = vBlocks[i];
    }
    
    virtual public int FirstSpawnIndex(M3SpawnData kBase)
    {
        @base = kBase;
        // Searches only when a base is linked and a first block is named; a miss logs an error and
        // falls back to index 0.
        if (@base != null && sFirst != String.Empty)
        {
            for(var i = 0; i < @base.blocks.Length; i++)
            {
                if (sFirst == @base.blocks[i])
                    return i;
            }
            DebugInternal.LogError("Spawn: didn't find starting spawn " + sFirst);
        }
        return 0;
    }
    
    virtual public string NextSpawn(int next)
    {
        // Indexes past the end clamp to the last block: with three blocks, next 5 returns
        // blocks[2]. With a base set, the base's blocks are used instead.
        return @base == null ? blocks[next < blocks.Length ? next : blocks.Length-1] : @base.NextSpawn(next);
    }
}
