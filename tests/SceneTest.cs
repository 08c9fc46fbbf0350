using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// What the scene jobs' tests share: no scene exists, so a test builds the objects a scene class looks up
/// (each inspector field given an object of its own); online jobs reach a canned loopback server through
/// the game's own config delta (archive slot 0 "delta", read by M3Model.PostProcessConfig).
/// </summary>
public abstract class SceneTest : GameTest, IDisposable
{
    HttpListener server;
    /// <summary>Per call name: the "result" JSON the server answers ("{}" when not given), or an HTTP status when the text is a number.</summary>
    protected readonly Dictionary<string, string> replies = new Dictionary<string, string>();
    protected readonly List<KeyValuePair<string, string>> calls = new List<KeyValuePair<string, string>>();

    protected static M3Model Model { get { return M3Model.instance; } }
    protected static M3PlayerData Player { get { return M3Model.instance.m_kPlayer; } }
    protected static string Text(string key) { return Mgr<LocalizationMgr>.inst.StringLookup(key); }

    /// <summary>Boots with a config delta laid over the shipped config (archive slot 0 "delta", as the server's is); online adds the server's address.</summary>
    protected void BootWith(string delta = null, bool online = false)
    {
        if (online) delta = "\"data\":{\"serverUrl\":\"" + StartServer() + "\"}" + (delta != null ? "," + delta : "");
        if (delta != null) Delta(delta);
        Assert.True(Boot().ready);
        Frames(1);
    }

    protected void LogIn()
    {
        M3Server.inst.CodeAttemptToConnect();
        Assert.True(StepUntil(() => M3Server.inst.IsConnected()));
    }

    string StartServer()
    {
        if (!replies.ContainsKey("login")) replies["login"] = "{\"session\":\"s1\"}";
        string url;
        server = Loopback.Serve((name, request) =>
        {
            string result;
            lock (calls)
            {
                calls.Add(new KeyValuePair<string, string>(name, Uri.UnescapeDataString(request)));
                if (!replies.TryGetValue(name, out result)) result = "{}";
            }
            int status;
            if (!int.TryParse(result, out status)) status = 200;
            return new KeyValuePair<int, string>(status, "{\"serverTime\":" + DateTimeOffset.UtcNow.ToUnixTimeSeconds() + ",\"result\":" + result + "}");
        }, out url);
        return url;
    }

    /// <summary>The form (decoded) of the last call of that name, or null.</summary>
    protected string Called(string name)
    {
        lock (calls) return calls.FindLast(c => c.Key == name).Value;
    }

    /// <summary>The fields of the last call of that name.</summary>
    protected Dictionary<string, string> Form(string name)
    {
        var form = new Dictionary<string, string>();
        foreach (string pair in Called(name).Split('&'))
            if (pair.IndexOf('=') > 0) form[pair.Substring(0, pair.IndexOf('='))] = pair.Substring(pair.IndexOf('=') + 1);
        return form;
    }

    /// <summary>
    /// An object with T as its scene holds it: each empty public field of an engine or NGUI type gets a child of
    /// its own; a game-type field gets the enclosing object of that type, or, for the listed types, a child
    /// built the same way. Woken once whole.
    /// </summary>
    protected static T Build<T>(Transform parent, params Type[] deep) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        if (parent) go.transform.parent = parent;
        T built = (T)go.AddComponent(typeof(T));
        Wire(built, deep);
        go.SetActive(true);
        return built;
    }

    static void Wire(Component c, Type[] deep)
    {
        foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type t = f.FieldType;
            if (f.GetValue(c) != null || !(typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject)) || t.IsAbstract) continue;
            bool engine = t.Assembly == typeof(GameObject).Assembly;
            if (!engine)
                for (Transform p = c.transform.parent; p && f.GetValue(c) == null; p = p.parent) if (p.GetComponent(t)) f.SetValue(c, p.GetComponent(t));
            if (f.GetValue(c) != null || (!engine && Array.IndexOf(deep, t) < 0)) continue;
            var child = new GameObject(f.Name);
            child.transform.parent = c.transform;
            object value = t == typeof(GameObject) ? child : t == typeof(Transform) ? (object)child.transform : child.AddComponent(t);
            f.SetValue(c, value);
            if (!engine) Wire((Component)value, deep);
        }
    }

    /// <summary>The player record as saved (what the next start restores).</summary>
    protected static Hashtable Saved()
    {
        return (Hashtable)MiniJSON.JsonDecode(Player.LoadLocal(ArchiveMgr.Slots.Player, "save"));
    }

    /// <summary>Re-implements IDisposable (WorldTest.Dispose is not virtual): stops the server and signs out of the sign-in stand-in, whose state is static.</summary>
    public new void Dispose()
    {
        base.Dispose();
        if (server != null) server.Close();
        FB.SignInForTest("");
        M3Server.deltaSeconds = 0;
    }
}
