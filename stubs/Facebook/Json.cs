// Stand-in for the Facebook SDK's JSON coder (Facebook.MiniJSON.Json): Deserialize gives Dictionary<string,object>/List<object>/long/double/string/bool/null and throws on malformed text.
namespace Facebook.MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json) { return JsonText.Parse(json, false); }
    }
}
