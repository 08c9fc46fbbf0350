// Stand-in for NGUI (UIScrollView): content that scrolls inside its panel's clip rectangle.
using UnityEngine;

public partial class UIScrollView : MonoBehaviour
{
    public delegate void OnDragNotification();

    /// <summary>Called when a drag of the content ends.</summary>
    public OnDragNotification onDragFinished;

    protected UIPanel mPanel;

    public UIPanel panel
    {
        get { if (mPanel == null) mPanel = GetComponent<UIPanel>(); return mPanel; }
    }

    /// <summary>Moves the content by the amount, keeping the clip rectangle where it is on screen.</summary>
    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition = transform.localPosition + relative;
        UIPanel p = panel;
        if (p != null) p.clipOffset = new Vector2(p.clipOffset.x - relative.x, p.clipOffset.y - relative.y);
    }

    /// <summary>
    /// Scrolls back to the start: the top left of the content meets the top left of the clip
    /// rectangle. Without a clipping panel the content cannot scroll and nothing moves.
    /// </summary>
    public void ResetPosition()
    {
        UIPanel p = panel;
        if (p == null || p.clipping == UIDrawCall.Clipping.None) return;
        Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform);
        Vector4 clip = p.finalClipRegion;
        float left = clip.x - clip.z * 0.5f, top = clip.y + clip.w * 0.5f;
        MoveRelative(new Vector3(left - b.min.x, top - b.max.y, 0f));
    }

    /// <summary>Ends a drag of the content (the release of a real press): calls onDragFinished.</summary>
    public void Press(bool pressed)
    {
        if (!pressed && onDragFinished != null) onDragFinished();
    }
}
