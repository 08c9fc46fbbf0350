/*
 * Builds or extends a Hashtable from a flat list of alternating keys and values. Both public entry
 * points reject odd-length lists with a logged error and share one pairing loop.
 */
using System.Collections;
using UnityEngine;

namespace CyvoRa
{
	public class ObjectUtils
	{
	    public static Hashtable Hash(params object[] args)
	    {
	        Hashtable hashTable = null;

	        // An odd count logs an error and returns null instead of a table, so callers must
	        // check the result.
	        if ((args.Length & 1) == 1)
	        {
	             DebugInternal.LogError("ObjectUtils Error: Hash requires an even number of arguments!");
	        }
	        else
	        {
	            hashTable = new Hashtable();
	
	            HashAddInternal(hashTable, args);
	        }

	        return hashTable;
	    }

	    public static void HashAdd(Hashtable hash, object[] args)
	    {
	        if ((args.Length & 1) == 1)
	        {
	             DebugInternal.LogError("ObjectUtils Error: Hash requires an even number of arguments!");
	        }
	        else
	        {
	            HashAddInternal(hash, args);
	        }
	    }

	    protected static void HashAddInternal(Hashtable hash, object[] args)
	    {
	        for (int nIndex = 0; nIndex < args.Length; nIndex += 2)
	        {
	            // Hashtable.Add throws on a duplicate or null key; Hash("a", 1, "b", 2) yields two
	            // entries.
	            hash.Add(args[nIndex], args[nIndex + 1]);
	        }
	    }
	}
}
