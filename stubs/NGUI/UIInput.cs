// Stand-in for NGUI (UIInput): a text field holding its value (shown on its label), length limit and onChange/onSubmit lists.
using System.Collections.Generic;
using UnityEngine;

public partial class UIInput : MonoBehaviour
{
    /// <summary>The input whose onChange or onSubmit list is running.</summary>
    public static UIInput current;

    /// <summary>The label that shows the value.</summary>
    public UILabel label;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public List<EventDelegate> onSubmit = new List<EventDelegate>();

    [SerializeField] protected string mValue = "";
    [SerializeField] protected int mCharacterLimit = 0;

    /// <summary>Longest value in characters; 0 means no limit. Lowering it cuts the current value.</summary>
    public int characterLimit
    {
        get { return mCharacterLimit; }
        set { mCharacterLimit = value; this.value = mValue; }
    }

    /// <summary>The text, cut to the character limit; a change shows it on the label and runs onChange.</summary>
    public string value
    {
        get { return mValue; }
        set
        {
            string v = value ?? "";
            if (mCharacterLimit > 0 && v.Length > mCharacterLimit) v = v.Substring(0, mCharacterLimit);
            if (label != null) label.text = v;
            if (v == mValue) return;
            mValue = v;
            Run(onChange);
        }
    }

    /// <summary>Submits the current value (the Return key of a real field): runs onSubmit.</summary>
    public void Submit() { Run(onSubmit); }

    void Run(List<EventDelegate> list)
    {
        UIInput previous = current;
        current = this;
        try { EventDelegate.Execute(list); }
        finally { current = previous; }
    }
}
