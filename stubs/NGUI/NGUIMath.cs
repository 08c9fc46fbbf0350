// Stand-in for NGUI's math helpers (NGUIMath): the bounds of the widgets under a transform.
using UnityEngine;

public static partial class NGUIMath
{
    /// <summary>World-space bounds of every active widget under the transform; a point at the transform when it has none.</summary>
    public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
    {
        UIWidget[] widgets = trans.GetComponentsInChildren<UIWidget>();
        if (widgets.Length == 0) return new Bounds(trans.position, Vector3.zero);
        Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
        foreach (UIWidget w in widgets)
        {
            if (!w.enabled) continue;
            foreach (Vector3 c in w.worldCorners)
            {
                min = Vector3.Min(min, c);
                max = Vector3.Max(max, c);
            }
        }
        var b = new Bounds();
        b.SetMinMax(min, max);
        return b;
    }
}
