// Stand-in for the UnityScript runtime (UnityScript.Lang.Extensions): the JavaScript-style length of strings and arrays.
namespace UnityScript.Lang
{
    public static class Extensions
    {
        public static int get_length(string value) { return value.Length; }

        public static int get_length(System.Array value) { return value.Length; }
    }
}
