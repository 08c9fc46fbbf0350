// Stand-in for the Boo runtime (Boo.Lang.Hash): Boo's hash literal type, a plain Hashtable.
using System;
using System.Collections;

namespace Boo.Lang
{
    // Anything that takes a Hashtable takes a Hash; Add from Hashtable gives the collection initializer.
    [Serializable]
    public class Hash : Hashtable
    {
        public Hash() { }
    }
}
