// Stand-in for the UnityScript runtime (UnityScript.Lang.UnityRuntimeServices): the empty enumerator of finished coroutines.
using System.Collections;

namespace UnityScript.Lang
{
    public static class UnityRuntimeServices
    {
        // An enumerator that yields nothing (a new one each time, so no state is shared).
        public static IEnumerator EmptyEnumerator
        {
            get { return new object[0].GetEnumerator(); }
        }
    }
}
