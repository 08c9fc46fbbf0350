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
    /// <summary>The reply body (JSON); may be null.</summary>
    public string Text { get { return text; } }
    /// <summary>Null or empty on success.</summary>
    public string Error { get { return error; } }
}

public static partial class FB
{
    const string NotSignedIn = "Not signed in";
    static bool s_initialized;
    static string s_userId = "";
    static string s_firstName = "";

    public static bool IsInitialized { get { return s_initialized; } }
    public static bool IsLoggedIn { get { return s_userId != ""; } }
    public static string UserId { get { return s_userId; } }
    public static string AccessToken { get { return IsLoggedIn ? "test-token-" + s_userId : ""; } }

    /// <summary>For a test's own call only: signs a user in (with an optional first name), or out with an empty id.</summary>
    public static void SignInForTest(string userId, string firstName = null)
    {
        s_userId = userId ?? "";
        s_firstName = firstName ?? s_userId;
    }

    public static void Init(Facebook.InitDelegate onInitComplete, Facebook.HideUnityDelegate onHideUnity = null, string authResponse = null)
    {
        s_initialized = true;
        if (onInitComplete != null) onInitComplete();
    }

    /// <summary>No login dialog here: answers with an error unless a test signed a user in.</summary>
    public static void Login(string scope = "", Facebook.FacebookDelegate callback = null)
    {
        if (callback != null) callback(IsLoggedIn ? new FBResult("{}") : new FBResult("", NotSignedIn));
    }

    public static void Logout() { s_userId = s_firstName = ""; }

    /// <summary>
    /// Graph requests: not signed in gives an error; for a test's signed-in user, "/me" answers with its id and
    /// first name (and an empty friend list when friends are asked for), anything else with an empty object.
    /// </summary>
    public static void API(string query, Facebook.HttpMethod method, Facebook.FacebookDelegate callback = null, Dictionary<string, string> formData = null)
    {
        if (callback == null) return;
        if (!IsLoggedIn) { callback(new FBResult("", NotSignedIn)); return; }
        string reply = "{}";
        if (query != null && query.StartsWith("/me"))
        {
            var me = new System.Collections.Hashtable { { "id", s_userId }, { "first_name", s_firstName } };
            if (query.Contains("friends")) me["friends"] = new System.Collections.Hashtable { { "data", new System.Collections.ArrayList() } };
            reply = MiniJSON.JsonEncode(me);
        }
        callback(new FBResult(reply));
    }

    /// <summary>The share dialog: nothing can be posted here, so it answers with an error.</summary>
    public static void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "", string linkDescription = "",
        string picture = "", string mediaSource = "", string actionName = "", string actionLink = "", string reference = "",
        Dictionary<string, string[]> properties = null, Facebook.FacebookDelegate callback = null)
    {
        if (callback != null) callback(new FBResult("", IsLoggedIn ? "Dialogs are not available" : NotSignedIn));
    }

    /// <summary>The invite dialog: nobody can be invited here, so it answers with an error and no text.</summary>
    public static void AppRequest(string message, string[] to = null, List<object> filters = null, string[] excludeIds = null,
        int? maxRecipients = null, string data = "", string title = "", Facebook.FacebookDelegate callback = null)
    {
        if (callback != null) callback(new FBResult(null, IsLoggedIn ? "Dialogs are not available" : NotSignedIn));
    }
}
