// Stand-in for NGUI (UIPanel, UIDrawCall.Clipping): the panel that holds widgets, with its clip rectangle; nothing is drawn.
using UnityEngine;

public partial class UIDrawCall : MonoBehaviour
{
    public enum Clipping { None = 0, SoftClip = 3, ConstrainButDontClip = 4 }
}

public partial class UIPanel : MonoBehaviour
{
    [SerializeField] protected UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
    [SerializeField] protected Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
    [SerializeField] protected Vector2 mClipSoftness = new Vector2(4f, 4f);
    [SerializeField] protected Vector2 mClipOffset = Vector2.zero;

    public UIDrawCall.Clipping clipping { get { return mClipping; } set { mClipping = value; } }
    /// <summary>The clip rectangle in the panel's local space: centre (x, y) and size (z, w).</summary>
    public Vector4 baseClipRegion { get { return mClipRange; } set { mClipRange = value; } }
    public Vector2 clipSoftness { get { return mClipSoftness; } set { mClipSoftness = value; } }
    /// <summary>How far the clip rectangle is moved, the opposite of the content's scroll.</summary>
    public Vector2 clipOffset { get { return mClipOffset; } set { mClipOffset = value; } }

    /// <summary>The clip rectangle after its offset: centre (x, y) and size (z, w).</summary>
    public Vector4 finalClipRegion
    {
        get { return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w); }
    }

    /// <summary>Rebuilds the panel's draw calls at once; with nothing drawn there is nothing to rebuild.</summary>
    public void Refresh() { }
}
