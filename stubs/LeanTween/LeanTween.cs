// Stand-in for LeanTween (chained tweens): position, local x/y, scale and material alpha move over game time, driven each frame by a hidden updater object, and call the completion delegate at the end.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType { linear, easeInQuad, easeOutQuad, easeSpring }

/// <summary>One running tween; the setters chain.</summary>
public class LTDescr
{
    internal enum Kind { Move, MovePath, MoveLocalX, MoveLocalY, Scale, Alpha }

    internal GameObject target;
    internal Kind kind;
    internal float time, elapsed;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal Action onComplete;
    internal bool started;
    internal Vector3 from, to;
    internal Vector3[] path;

    public LTDescr setEase(LeanTweenType ease) { this.ease = ease; return this; }
    /// <summary>Waits this long (game time) before the tween takes its start value and moves.</summary>
    public LTDescr setDelay(float delay) { elapsed = -delay; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
}

public class LeanTween : MonoBehaviour
{
    static readonly List<LTDescr> s_tweens = new List<LTDescr>();
    static LeanTween s_updater;

    /// <summary>Sets up the updater; there is no fixed limit on simultaneous tweens here.</summary>
    public static void init(int maxSimultaneousTweens) { Updater(); }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time) { return Add(gameObject, LTDescr.Kind.Move, to, time); }
    /// <summary>Moves along cubic Bézier segments read from the points in groups of four (start, control, control, end).</summary>
    public static LTDescr move(GameObject gameObject, Vector3[] path, float time)
    {
        LTDescr d = Add(gameObject, LTDescr.Kind.MovePath, path.Length > 0 ? path[path.Length - 1] : gameObject.transform.position, time);
        d.path = (Vector3[])path.Clone();
        return d;
    }
    public static LTDescr moveLocalX(GameObject gameObject, float to, float time) { return Add(gameObject, LTDescr.Kind.MoveLocalX, new Vector3(to, 0f, 0f), time); }
    public static LTDescr moveLocalY(GameObject gameObject, float to, float time) { return Add(gameObject, LTDescr.Kind.MoveLocalY, new Vector3(to, 0f, 0f), time); }
    public static LTDescr scale(GameObject gameObject, Vector3 to, float time) { return Add(gameObject, LTDescr.Kind.Scale, to, time); }
    /// <summary>Fades the alpha of the object's renderer material.</summary>
    public static LTDescr alpha(GameObject gameObject, float to, float time) { return Add(gameObject, LTDescr.Kind.Alpha, new Vector3(to, 0f, 0f), time); }

    /// <summary>Drops every tween of the object without calling its completion.</summary>
    public static void cancel(GameObject gameObject) { s_tweens.RemoveAll(d => ReferenceEquals(d.target, gameObject)); }

    static LTDescr Add(GameObject target, LTDescr.Kind kind, Vector3 to, float time)
    {
        Updater();
        var d = new LTDescr { target = target, kind = kind, to = to, time = time };
        s_tweens.Add(d);
        return d;
    }

    /// <summary>The hidden object whose Update drives the tweens; made again after the world was emptied.</summary>
    static void Updater()
    {
        if (s_updater) return;
        s_tweens.Clear();
        var go = new GameObject("~LeanTween");
        go.hideFlags = HideFlags.HideAndDontSave;
        DontDestroyOnLoad(go);
        s_updater = go.AddComponent<LeanTween>();
    }

    void Update()
    {
        float dt = Time.deltaTime;
        foreach (LTDescr d in s_tweens.ToArray())
        {
            if (!s_tweens.Contains(d)) continue;
            if (!d.target) { s_tweens.Remove(d); continue; }
            d.elapsed += dt;
            if (d.elapsed < 0f) continue;
            if (!d.started) Begin(d);
            float p = d.time > 0f ? Mathf.Clamp01(d.elapsed / d.time) : 1f;
            Apply(d, p >= 1f ? 1f : Ease(d.ease, p));
            if (p < 1f) continue;
            s_tweens.Remove(d);
            if (d.onComplete == null) continue;
            try { d.onComplete(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    static void Begin(LTDescr d)
    {
        d.started = true;
        Transform t = d.target.transform;
        switch (d.kind)
        {
            case LTDescr.Kind.Move: d.from = t.position; break;
            case LTDescr.Kind.MoveLocalX: d.from = new Vector3(t.localPosition.x, 0f, 0f); break;
            case LTDescr.Kind.MoveLocalY: d.from = new Vector3(t.localPosition.y, 0f, 0f); break;
            case LTDescr.Kind.Scale: d.from = t.localScale; break;
            case LTDescr.Kind.Alpha:
                Renderer r = d.target.renderer;
                d.from = new Vector3(r != null && r.material != null ? r.material.color.a : 1f, 0f, 0f);
                break;
        }
    }

    static void Apply(LTDescr d, float e)
    {
        Transform t = d.target.transform;
        Vector3 v = d.from + (d.to - d.from) * e;
        Vector3 p;
        switch (d.kind)
        {
            case LTDescr.Kind.Move: t.position = v; break;
            case LTDescr.Kind.MovePath: t.position = OnPath(d.path, e, t.position); break;
            case LTDescr.Kind.MoveLocalX: p = t.localPosition; p.x = v.x; t.localPosition = p; break;
            case LTDescr.Kind.MoveLocalY: p = t.localPosition; p.y = v.x; t.localPosition = p; break;
            case LTDescr.Kind.Scale: t.localScale = v; break;
            case LTDescr.Kind.Alpha:
                Renderer r = d.target.renderer;
                if (r == null || r.material == null) break;
                Color c = r.material.color;
                c.a = v.x;
                r.material.color = c;
                break;
        }
    }

    static Vector3 OnPath(Vector3[] pts, float e, Vector3 current)
    {
        int segments = pts.Length / 4;
        if (segments == 0) return pts.Length > 0 ? Vector3.Lerp(current, pts[pts.Length - 1], e) : current;
        float s = Mathf.Clamp01(e) * segments;
        int k = Mathf.Min((int)s, segments - 1);
        float u = s - k, w = 1f - u;
        Vector3 a = pts[4 * k], b = pts[4 * k + 1], c = pts[4 * k + 2], d = pts[4 * k + 3];
        return a * (w * w * w) + b * (3f * w * w * u) + c * (3f * w * u * u) + d * (u * u * u);
    }

    static float Ease(LeanTweenType ease, float p)
    {
        switch (ease)
        {
            case LeanTweenType.easeInQuad: return p * p;
            case LeanTweenType.easeOutQuad: return p * (2f - p);
            // Overshoots past the end and settles back, like a spring.
            case LeanTweenType.easeSpring: return 1f - Mathf.Exp(-6f * p) * Mathf.Cos(3f * Mathf.PI * p);
            default: return p;
        }
    }
}
