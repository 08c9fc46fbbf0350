// Stand-in for NGUI (UISlider): a progress bar or slider holding a value from 0 to 1, with its onChange list.
using System.Collections.Generic;
using UnityEngine;

public partial class UISlider : MonoBehaviour
{
    /// <summary>The slider whose onChange list is running.</summary>
    public static UISlider current;

    /// <summary>Steps the value snaps to (0 or 1: continuous).</summary>
    public int numberOfSteps = 0;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] protected float mValue = 1f;

    /// <summary>Fill from 0 to 1; values outside are clamped. A change runs onChange.</summary>
    public float value
    {
        get
        {
            float v = Mathf.Clamp01(mValue);
            return numberOfSteps > 1 ? Mathf.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1) : v;
        }
        set
        {
            float before = this.value;
            mValue = Mathf.Clamp01(value);
            if (before == this.value) return;
            UISlider previous = current;
            current = this;
            try { EventDelegate.Execute(onChange); }
            finally { current = previous; }
        }
    }
}
