// Stand-in for NGUI's widget base (UIWidget): size, pivot, corners, colour, alpha and depth of a widget; nothing is drawn.
using UnityEngine;

public partial class UIWidget : MonoBehaviour
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected int mDepth = 0;

    public int width { get { return mWidth; } set { mWidth = value; } }
    public int height { get { return mHeight; } set { mHeight = value; } }
    public Pivot pivot { get { return mPivot; } set { mPivot = value; } }

    /// <summary>Tint; its alpha is the widget's alpha.</summary>
    public Color color { get { return mColor; } set { mColor = value; } }
    public float alpha { get { return mColor.a; } set { mColor.a = Mathf.Clamp01(value); } }
    /// <summary>Draw order within the panel (higher is drawn on top).</summary>
    public int depth { get { return mDepth; } set { mDepth = value; } }

    /// <summary>Snaps the widget to whole pixels; sub-classes also take their content's native size.</summary>
    public virtual void MakePixelPerfect()
    {
        Vector3 p = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), p.z);
    }

    /// <summary>Where the pivot sits in the widget: (0,0) bottom left to (1,1) top right.</summary>
    public Vector2 pivotOffset
    {
        get
        {
            int p = (int)mPivot;
            return new Vector2((p % 3) * 0.5f, 1f - (p / 3) * 0.5f);
        }
    }

    /// <summary>Bottom left, top left, top right, bottom right, in the widget's local space.</summary>
    public Vector3[] localCorners
    {
        get
        {
            Vector2 o = pivotOffset;
            float x0 = -o.x * mWidth, y0 = -o.y * mHeight, x1 = x0 + mWidth, y1 = y0 + mHeight;
            return new[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
        }
    }

    public Vector3[] worldCorners
    {
        get
        {
            Vector3[] corners = localCorners;
            for (int ii = 0; ii < 4; ++ii) corners[ii] = transform.TransformPoint(corners[ii]);
            return corners;
        }
    }
}
