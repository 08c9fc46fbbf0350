// Stand-in for NGUI's math helpers (NGUIMath): the bounds of the widgets under a transform.
using UnityEngine;

public static partial class NGUIMath
{
    /// <summary>World-space bounds of every active, enabled widget under the transform; a point at the transform when it has none.</summary>
    public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
    {
        Bounds b;
        return Encapsulate(trans, null, out b) ? b : new Bounds(trans.position, Vector3.zero);
    }

    /// <summary>The same bounds in the transform's own local space; a point at its origin when it has none.</summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform trans)
    {
        Bounds b;
        return Encapsulate(trans, trans, out b) ? b : new Bounds(Vector3.zero, Vector3.zero);
    }

    /// <summary>Bounds of the widgets' corners, in world space or in the local space of <paramref name="space"/>.</summary>
    static bool Encapsulate(Transform trans, Transform space, out Bounds bounds)
    {
        bounds = new Bounds();
        bool any = false;
        Vector3 min = Vector3.zero, max = Vector3.zero;
        foreach (UIWidget w in trans.GetComponentsInChildren<UIWidget>())
        {
            if (!w.enabled) continue;
            foreach (Vector3 world in w.worldCorners)
            {
                Vector3 c = space != null ? space.InverseTransformPoint(world) : world;
                if (!any) { min = c; max = c; any = true; }
                else { min = Vector3.Min(min, c); max = Vector3.Max(max, c); }
            }
        }
        if (any) bounds.SetMinMax(min, max);
        return any;
    }
}
