// Stand-in for NGUI (UIGrid, UITable): containers that lay their children out, in fixed cells or by each child's widget bounds.
using System.Collections.Generic;
using UnityEngine;

public partial class UIGrid : MonoBehaviour
{
    public enum Arrangement { Horizontal, Vertical }

    public Arrangement arrangement = Arrangement.Horizontal;
    /// <summary>Cells per row (per column when vertical); 0 puts every child on one line.</summary>
    public int maxPerLine = 0;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    /// <summary>Order the children by name rather than by their order under the grid.</summary>
    public bool sorted = false;
    /// <summary>Leave inactive children out of the layout.</summary>
    public bool hideInactive = true;

    protected bool mReposition;

    /// <summary>Setting it lays the children out on the next update.</summary>
    public bool repositionNow { get { return mReposition; } set { mReposition = value; } }

    protected virtual void Start() { Reposition(); }
    protected virtual void Update() { if (mReposition) Reposition(); }

    /// <summary>Children to lay out, in layout order.</summary>
    public List<Transform> GetChildList() { return UITable.ChildList(transform, sorted, hideInactive); }

    /// <summary>Puts the children in cells from the grid's origin: right then down (down then right when vertical), keeping each one's z.</summary>
    public void Reposition()
    {
        mReposition = false;
        int x = 0, y = 0;
        foreach (Transform t in GetChildList())
        {
            float z = t.localPosition.z;
            t.localPosition = arrangement == Arrangement.Horizontal
                ? new Vector3(cellWidth * x, 0f - cellHeight * y, z)
                : new Vector3(cellWidth * y, 0f - cellHeight * x, z);
            if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
        }
    }
}

public partial class UITable : MonoBehaviour
{
    public enum Direction { Down, Up }

    /// <summary>Children per row; 0 puts every child on one row.</summary>
    public int columns = 0;
    public Direction direction = Direction.Down;
    /// <summary>Space on each side of every child.</summary>
    public Vector2 padding = Vector2.zero;
    public bool sorted = false;
    public bool hideInactive = true;

    protected bool mReposition;

    /// <summary>Setting it lays the children out on the next update.</summary>
    public bool repositionNow { get { return mReposition; } set { mReposition = value; } }

    protected virtual void Start() { Reposition(); }
    protected virtual void Update() { if (mReposition) Reposition(); }

    public List<Transform> GetChildList() { return ChildList(transform, sorted, hideInactive); }

    internal static List<Transform> ChildList(Transform parent, bool sorted, bool hideInactive)
    {
        var list = new List<Transform>();
        for (int ii = 0; ii < parent.childCount; ++ii)
        {
            Transform t = parent.GetChild(ii);
            if (t == null || (hideInactive && !t.gameObject.activeSelf)) continue;
            list.Add(t);
        }
        if (sorted) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        return list;
    }

    /// <summary>
    /// Lays the children out in rows of <see cref="columns"/>, each measured by the widgets under it
    /// (scaled by its local scale): every column is as wide as its widest child and every row as
    /// tall as its tallest, with the padding around each child. Each child's left edge meets its
    /// column's left; its top meets the row's top (its bottom meets the row's bottom when the
    /// table grows up). The first child is at the table's origin; z is kept.
    /// </summary>
    public void Reposition()
    {
        mReposition = false;
        List<Transform> list = GetChildList();
        if (list.Count == 0) return;
        int cols = columns > 0 ? columns : list.Count;
        int rows = (list.Count + cols - 1) / cols;
        var bounds = new Bounds[list.Count];
        var colWidth = new float[cols];
        var rowHeight = new float[rows];
        for (int ii = 0; ii < list.Count; ++ii)
        {
            Transform t = list[ii];
            Bounds b = NGUIMath.CalculateRelativeWidgetBounds(t);
            Vector3 s = t.localScale;
            b.SetMinMax(Vector3.Scale(b.min, s), Vector3.Scale(b.max, s));
            bounds[ii] = b;
            colWidth[ii % cols] = Mathf.Max(colWidth[ii % cols], b.size.x);
            rowHeight[ii / cols] = Mathf.Max(rowHeight[ii / cols], b.size.y);
        }
        float yOffset = 0f;
        for (int r = 0; r < rows; ++r)
        {
            float xOffset = 0f;
            for (int c = 0; c < cols && r * cols + c < list.Count; ++c)
            {
                int ii = r * cols + c;
                Bounds b = bounds[ii];
                Transform t = list[ii];
                float x = xOffset + padding.x - b.min.x;
                float y = direction == Direction.Down ? -yOffset - padding.y - b.max.y : yOffset + padding.y - b.min.y;
                t.localPosition = new Vector3(x, y, t.localPosition.z);
                xOffset += colWidth[c] + padding.x * 2f;
            }
            yOffset += rowHeight[r] + padding.y * 2f;
        }
    }
}
