// Stand-in for iTween (Hashtable-driven tweens): each call adds an iTween component to the target that moves its position, scale, rotation or a value over game time and calls back by name.
using System;
using System.Collections;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Each call adds a component that reads its keys from the table in lower case, waits out the
/// delay, then moves position, scale, rotation, a punch of scale or one float over the time and
/// sends the onupdate and oncomplete messages by name. Only these five kinds and eight ease types
/// exist in this stub, fewer than iTween offers.
/// </summary>
public class iTween : MonoBehaviour
{
    public enum EaseType { linear, easeInQuad, easeOutQuad, easeInOutQuad, easeInQuint, easeOutExpo, easeOutBounce, easeOutElastic }

    enum Kind { Move, Scale, Rotate, Punch, Value }

    Kind m_kind;
    Hashtable m_args;
    EaseType m_ease;
    float m_time, m_delay, m_delayLeft, m_elapsed, m_lastReal, m_value;
    bool m_local, m_realTime, m_pingPong, m_begun, m_running, m_reverse, m_stopped;
    Vector3 m_from, m_to;

    // ---- calls ------------------------------------------------------------------------------
    /// <summary>A table from alternating keys and values.</summary>
    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable(args.Length / 2);
        // With an odd number of arguments, this stub silently drops the last key and returns a
        // table, unlike iTween, which logs an error and returns null.
        for (int ii = 0; ii + 1 < args.Length; ii += 2) table[args[ii]] = args[ii + 1];
        return table;
    }

    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, Kind.Move, args); }
    public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, Kind.Scale, args); }
    public static void RotateTo(GameObject target, Hashtable args) { Launch(target, Kind.Rotate, args); }
    public static void PunchScale(GameObject target, Hashtable args) { Launch(target, Kind.Punch, args); }
    public static void ValueTo(GameObject target, Hashtable args) { Launch(target, Kind.Value, args); }

    /// <summary>Stops and removes every tween on the object, leaving it where it is.</summary>
    public static void Stop(GameObject target)
    {
        foreach (iTween t in target.GetComponents<iTween>()) t.Dispose();
    }

    /// <summary>Places the object (world position) at a fraction of a smooth curve through the points.</summary>
    public static void PutOnPath(GameObject target, Vector3[] path, float percent) { target.transform.position = PointOnPath(path, percent); }
    public static void PutOnPath(GameObject target, Transform[] path, float percent)
    {
        var points = new Vector3[path.Length];
        for (int ii = 0; ii < path.Length; ++ii) points[ii] = path[ii].position;
        PutOnPath(target, points, percent);
    }

    /// <summary>Editor gizmo of a path: nothing is drawn here.</summary>
    public static void DrawPath(Transform[] path) { }

    static void Launch(GameObject target, Kind kind, Hashtable args)
    {
        var clean = new Hashtable();
        foreach (DictionaryEntry e in args) clean[e.Key.ToString().ToLowerInvariant()] = e.Value;
        iTween t = target.AddComponent<iTween>();
        t.m_kind = kind;
        t.m_args = clean;
        t.m_time = clean.Contains("time") ? Num(clean["time"]) : 1f;
        t.m_delay = t.m_delayLeft = clean.Contains("delay") ? Num(clean["delay"]) : 0f;
        t.m_ease = ParseEase(clean["easetype"]);
        t.m_local = clean["islocal"] is bool && (bool)clean["islocal"];
        t.m_realTime = clean["ignoretimescale"] is bool && (bool)clean["ignoretimescale"];
        // Only pingpong repeats in this stub. A looptype of loop runs once and the component is
        // removed, unlike iTween, which restarts the tween from its start.
        t.m_pingPong = clean["looptype"] != null && clean["looptype"].ToString().Equals("pingpong", StringComparison.OrdinalIgnoreCase);
        t.m_lastReal = Time.realtimeSinceStartup;
    }

    static float Num(object o) { return Convert.ToSingle(o, CultureInfo.InvariantCulture); }

    static EaseType ParseEase(object o)
    {
        if (o == null) return EaseType.easeOutExpo;
        if (o is EaseType) return (EaseType)o;
        EaseType ease;
        if (Enum.TryParse(o.ToString(), true, out ease)) return ease;
        Debug.LogWarning("iTween: unknown ease type " + o + ", using linear");
        return EaseType.linear;
    }

    // ---- frames ------------------------------------------------------------------------------
    void Update()
    {
        if (m_args == null) Dispose(); // a copy made by Instantiate carries no tween
        if (m_stopped) return;
        float real = Time.realtimeSinceStartup;
        float dt = m_realTime ? real - m_lastReal : Time.deltaTime;
        m_lastReal = real;
        if (!m_running)
        {
            m_delayLeft -= dt;
            if (m_delayLeft > 0f) return;
            dt = -m_delayLeft;
            if (m_begun) m_running = true;
            else if (!Begin()) return;
        }
        m_elapsed += dt;
        float p = m_time > 0f ? Mathf.Clamp01(m_elapsed / m_time) : 1f;
        Apply(m_reverse ? 1f - p : p);
        CallBack("onupdate");
        if (p < 1f) return;

        // One leg is over: the last value is set, then the completion is called by name.
        m_running = false;
        if (!m_pingPong) Dispose();
        else
        {
            m_reverse = !m_reverse;
            m_elapsed = 0f;
            m_delayLeft = m_delay;
        }
        CallBack("oncomplete");
    }

    /// <summary>Takes the start values; a newer tween of the same kind replaces a running one.</summary>
    bool Begin()
    {
        if (m_kind != Kind.Value)
        {
            foreach (iTween other in GetComponents<iTween>())
            {
                if (other == this || other.m_stopped || !other.m_running || other.m_kind != m_kind) continue;
                if (SameArgs(other.m_args, m_args)) { Dispose(); return false; }
                other.Dispose();
            }
        }
        Transform t = transform;
        switch (m_kind)
        {
            case Kind.Move:
                m_from = m_local ? t.localPosition : t.position;
                m_to = Target("position", m_from, m_local);
                break;
            case Kind.Scale:
                m_from = t.localScale;
                m_to = Target("scale", m_from, true);
                break;
            case Kind.Rotate:
                m_from = m_local ? t.localEulerAngles : t.eulerAngles;
                m_to = Target("rotation", m_from, m_local);
                for (int ii = 0; ii < 3; ++ii) m_to[ii] = m_from[ii] + Mathf.Repeat(m_to[ii] - m_from[ii] + 180f, 360f) - 180f;
                break;
            case Kind.Punch:
                m_from = t.localScale;
                m_to = Target("amount", Vector3.zero, true);
                break;
            case Kind.Value:
                m_from = new Vector3(Num(m_args["from"]), 0f, 0f);
                m_to = new Vector3(Num(m_args["to"]), 0f, 0f);
                break;
        }
        m_begun = m_running = true;
        return true;
    }

    Vector3 Target(string key, Vector3 start, bool local)
    {
        Vector3 v = start;
        object o = m_args[key];
        if (o is Vector3) v = (Vector3)o;
        else if (o is Transform)
        {
            var tr = (Transform)o;
            v = key == "scale" ? tr.localScale : key == "rotation" ? (local ? tr.localEulerAngles : tr.eulerAngles) : (local ? tr.localPosition : tr.position);
        }
        if (m_args.Contains("x")) v.x = Num(m_args["x"]);
        if (m_args.Contains("y")) v.y = Num(m_args["y"]);
        if (m_args.Contains("z")) v.z = Num(m_args["z"]);
        return v;
    }

    static bool SameArgs(Hashtable a, Hashtable b)
    {
        if (a.Count != b.Count) return false;
        foreach (DictionaryEntry e in a) if (!b.Contains(e.Key) || !Equals(e.Value, b[e.Key])) return false;
        return true;
    }

    void Apply(float p)
    {
        Transform t = transform;
        if (m_kind == Kind.Punch)
        {
            t.localScale = m_from + m_to * Punch(p);
            return;
        }
        Vector3 v = m_from + (m_to - m_from) * Ease(m_ease, p);
        switch (m_kind)
        {
            case Kind.Move: if (m_local) t.localPosition = v; else t.position = v; break;
            case Kind.Scale: t.localScale = v; break;
            case Kind.Rotate: if (m_local) t.localRotation = Quaternion.Euler(v); else t.rotation = Quaternion.Euler(v); break;
            case Kind.Value: m_value = v.x; break;
        }
    }

    /// <summary>Sends the method named under key (onupdate, oncomplete) to key+"target", by default this object.</summary>
    void CallBack(string key)
    {
        string method = m_args[key] as string;
        if (string.IsNullOrEmpty(method)) return;
        object to = m_args[key + "target"];
        GameObject target = to == null ? gameObject : to as GameObject;
        object arg = key == "onupdate" && m_kind == Kind.Value ? m_value : m_args[key + "params"];
        if (target) target.SendMessage(method, arg, SendMessageOptions.DontRequireReceiver);
    }

    void Dispose()
    {
        if (m_stopped) return;
        m_stopped = true;
        m_running = false;
        Destroy(this);
    }

    // ---- curves ------------------------------------------------------------------------------
    static float Ease(EaseType ease, float p)
    {
        switch (ease)
        {
            case EaseType.easeInQuad: return p * p;
            case EaseType.easeOutQuad: return p * (2f - p);
            case EaseType.easeInOutQuad: return p < 0.5f ? 2f * p * p : 1f - 2f * (1f - p) * (1f - p);
            case EaseType.easeInQuint: return p * p * p * p * p;
            case EaseType.easeOutExpo: return p >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * p);
            case EaseType.easeOutBounce: return Bounce(p);
            case EaseType.easeOutElastic:
                if (p <= 0f || p >= 1f) return p <= 0f ? 0f : 1f;
                return Mathf.Pow(2f, -10f * p) * Mathf.Sin((p - 0.075f) * 2f * Mathf.PI / 0.3f) + 1f;
            default: return p;
        }
    }

    static float Bounce(float p)
    {
        const float k = 7.5625f;
        if (p < 1f / 2.75f) return k * p * p;
        if (p < 2f / 2.75f) { p -= 1.5f / 2.75f; return k * p * p + 0.75f; }
        if (p < 2.5f / 2.75f) { p -= 2.25f / 2.75f; return k * p * p + 0.9375f; }
        p -= 2.625f / 2.75f;
        return k * p * p + 0.984375f;
    }

    /// <summary>A damped wobble that starts and ends at 0.</summary>
    static float Punch(float p)
    {
        if (p <= 0f || p >= 1f) return 0f;
        return Mathf.Pow(2f, -10f * p) * Mathf.Sin(p * 2f * Mathf.PI / 0.3f);
    }

    /// <summary>Catmull-Rom curve through the points, end segments mirrored; percent spreads evenly over the segments.</summary>
    static Vector3 PointOnPath(Vector3[] pts, float percent)
    {
        int n = pts.Length;
        if (n == 0) return Vector3.zero;
        if (n == 1) return pts[0];
        float t = Mathf.Clamp01(percent) * (n - 1);
        int i = Mathf.Min((int)t, n - 2);
        float u = t - i;
        Vector3 p1 = pts[i], p2 = pts[i + 1];
        Vector3 p0 = i > 0 ? pts[i - 1] : p1 + (p1 - p2);
        Vector3 p3 = i + 2 < n ? pts[i + 2] : p2 + (p2 - p1);
        return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u));
    }
}
