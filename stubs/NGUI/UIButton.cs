// Stand-in for NGUI (UIButton, UIImageButton): a clickable button with its enabled state, tint and onClick list.
using System.Collections.Generic;
using UnityEngine;

public partial class UIButton : MonoBehaviour
{
    public enum State { Normal, Hover, Pressed, Disabled }

    /// <summary>The button being clicked while its onClick list runs.</summary>
    public static UIButton current;

    /// <summary>The object whose widget is tinted by the state (this object when unset).</summary>
    public GameObject tweenTarget;
    public Color disabledColor = Color.grey;
    public List<EventDelegate> onClick = new List<EventDelegate>();

    [SerializeField] protected bool mIsEnabled = true;
    [SerializeField] protected Color mDefaultColor = Color.white;
    [SerializeField] protected State mState = State.Normal;

    /// <summary>
    /// Whether the button takes clicks. Disabling turns its collider off, greys its widget with
    /// <see cref="disabledColor"/> and stops its onClick list; enabling undoes that.
    /// </summary>
    public bool isEnabled
    {
        get { return mIsEnabled && enabled; }
        set
        {
            if (mIsEnabled == value) return;
            UIWidget w = TargetWidget();
            if (!value && w != null) mDefaultColor = w.color;
            mIsEnabled = value;
            Collider col = GetComponent<Collider>();
            if (col != null) col.enabled = value;
            state = value ? State.Normal : State.Disabled;
        }
    }

    public State state
    {
        get { return mState; }
        set
        {
            mState = value;
            UIWidget w = TargetWidget();
            if (w != null) w.color = value == State.Disabled ? disabledColor : mDefaultColor;
        }
    }

    UIWidget TargetWidget()
    {
        GameObject go = tweenTarget != null ? tweenTarget : gameObject;
        return go.GetComponent<UIWidget>();
    }

    protected virtual void Awake()
    {
        UIWidget w = TargetWidget();
        if (w != null && mIsEnabled) mDefaultColor = w.color;
    }

    /// <summary>The click message (sent by UICamera, or by the game itself): runs the onClick list when enabled.</summary>
    protected virtual void OnClick()
    {
        if (current != null || !isEnabled) return;
        current = this;
        try { EventDelegate.Execute(onClick); }
        finally { current = null; }
    }
}

/// <summary>NGUI's older image button: swaps the target sprite between its normal and disabled images.</summary>
public partial class UIImageButton : MonoBehaviour
{
    public UISprite target;
    public string normalSprite;
    public string disabledSprite;

    [SerializeField] protected bool mIsEnabled = true;

    public bool isEnabled
    {
        get { return mIsEnabled && enabled; }
        set
        {
            mIsEnabled = value;
            if (target != null) target.spriteName = value || string.IsNullOrEmpty(disabledSprite) ? normalSprite : disabledSprite;
        }
    }
}
