// Stand-in for NGUI (UIToggle): a check box with its checked state, optional group and onChange list.
using System.Collections.Generic;
using UnityEngine;

public partial class UIToggle : MonoBehaviour
{
    static readonly List<UIToggle> s_list = new List<UIToggle>();

    /// <summary>The toggle whose onChange list is running.</summary>
    public static UIToggle current;

    /// <summary>Toggles sharing a group number above 0 are exclusive: checking one unchecks the others.</summary>
    public int group = 0;
    /// <summary>The check mark; it is shown (alpha 1) when checked and hidden (alpha 0) when not.</summary>
    public UIWidget activeSprite;
    /// <summary>The state the toggle takes when it starts.</summary>
    public bool startsActive = false;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] protected bool mIsActive = true;
    protected bool mStarted;

    /// <summary>Checked or not; a change runs onChange. Before Start it only changes what <see cref="startsActive"/> will give.</summary>
    public bool value
    {
        get { return mStarted ? mIsActive : startsActive; }
        set
        {
            if (!mStarted) startsActive = value;
            else Set(value);
        }
    }

    protected virtual void OnEnable() { if (!s_list.Contains(this)) s_list.Add(this); }
    protected virtual void OnDisable() { s_list.Remove(this); }

    protected virtual void Start()
    {
        mStarted = true;
        mIsActive = !startsActive;
        Set(startsActive);
    }

    /// <summary>A click flips the state (a checked toggle in a group stays checked).</summary>
    protected virtual void OnClick()
    {
        if (!enabled) return;
        if (group > 0 && value) return;
        value = !value;
    }

    protected void Set(bool state)
    {
        if (mIsActive == state) return;
        if (state && group > 0)
            foreach (UIToggle other in s_list.ToArray())
                if (other != this && other.group == group && other.mStarted) other.Set(false);
        mIsActive = state;
        if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
        UIToggle previous = current;
        current = this;
        try { EventDelegate.Execute(onChange); }
        finally { current = previous; }
    }
}
