// Stand-in for the Facebook sign-in SDK (FB, FBResult, Facebook delegates). Nobody is signed in here:
// Init reports ready at once, and API calls answer with an error unless a test's own call signs a user in.
using System.Collections.Generic;

namespace Facebook
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate(FBResult result);
    public enum HttpMethod { GET, POST, DELETE }
}

public class FBResult
{
    public FBResult(string text, string error = null) { this.text = text; this.error = error; }
    public string text { get; private set; }
    public string error { get; private set; }
}

public static partial class FB
{
    static bool s_initialized;
    static string s_userId = "";

    public static bool IsInitialized { get { return s_initialized; } }
    public static bool IsLoggedIn { get { return s_userId != ""; } }
    public static string UserId { get { return s_userId; } }

    /// <summary>For a test's own call only: signs a user in, or out with an empty id.</summary>
    public static void SignInForTest(string userId) { s_userId = userId ?? ""; }

    public static void Init(Facebook.InitDelegate onInitComplete, Facebook.HideUnityDelegate onHideUnity = null, string authResponse = null)
    {
        s_initialized = true;
        if (onInitComplete != null) onInitComplete();
    }

    public static void API(string query, Facebook.HttpMethod method, Facebook.FacebookDelegate callback = null, Dictionary<string, string> formData = null)
    {
        if (callback != null) callback(IsLoggedIn ? new FBResult("{}") : new FBResult("", "Not signed in"));
    }
}
