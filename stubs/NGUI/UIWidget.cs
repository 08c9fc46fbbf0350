// Stand-in for NGUI's widget base (UIWidget): size, pivot and corners of a widget; nothing is drawn.
using UnityEngine;

public partial class UIWidget : MonoBehaviour
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected Pivot mPivot = Pivot.Center;

    public int width { get { return mWidth; } set { mWidth = value; } }
    public int height { get { return mHeight; } set { mHeight = value; } }
    public Pivot pivot { get { return mPivot; } set { mPivot = value; } }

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
