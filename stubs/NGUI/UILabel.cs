// Stand-in for NGUI (UILabel): a text widget that keeps its text and font and sizes itself to the text; nothing is drawn.
using System.Text.RegularExpressions;
using UnityEngine;

public partial class UILabel : UIWidget
{
    public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

    [SerializeField] protected string mText = "";
    [SerializeField] protected Object mFont;
    [SerializeField] protected int mFontSize = 20;
    [SerializeField] protected Overflow mOverflow = Overflow.ResizeFreely;

    static readonly Regex s_markup = new Regex(@"\[(?:[0-9A-Fa-f]{6}|[0-9A-Fa-f]{8}|-|/?[biusc]|/?sub|/?sup|url=[^\]]*|/url)\]");

    /// <summary>The text, with NGUI's [RRGGBB] ... [-] colour markup kept as given.</summary>
    public string text
    {
        get { return mText; }
        set { mText = value ?? ""; ProcessText(); }
    }

    /// <summary>The font: a UIFont or a dynamic Font.</summary>
    public Object ambigiousFont { get { return mFont; } set { mFont = value; } }
    public int fontSize { get { return mFontSize; } set { mFontSize = value; ProcessText(); } }
    public Overflow overflowMethod { get { return mOverflow; } set { mOverflow = value; ProcessText(); } }

    /// <summary>The text as shown: markup removed.</summary>
    public string processedText { get { return s_markup.Replace(mText, ""); } }

    /// <summary>
    /// A label that resizes freely takes the size of its text, measured with a fixed advance of
    /// half the font size per character and one font size per line; ResizeHeight keeps the width.
    /// </summary>
    protected void ProcessText()
    {
        if (mOverflow != Overflow.ResizeFreely && mOverflow != Overflow.ResizeHeight) return;
        string[] lines = processedText.Replace("\r", "").Split('\n');
        int longest = 0;
        foreach (string line in lines) longest = Mathf.Max(longest, line.Length);
        if (mOverflow == Overflow.ResizeFreely) mWidth = Mathf.Max(2, Mathf.RoundToInt(longest * mFontSize * 0.5f));
        mHeight = Mathf.Max(2, lines.Length * mFontSize);
    }

    public override void MakePixelPerfect()
    {
        ProcessText();
        base.MakePixelPerfect();
    }
}
