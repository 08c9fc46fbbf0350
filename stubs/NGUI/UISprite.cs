// Stand-in for NGUI (UISprite, UISpriteAnimation): a widget showing a named sprite of an atlas, and the
// component that steps a sprite through an atlas's frames; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public partial class UISprite : UIWidget
{
    [SerializeField] protected UIAtlas mAtlas;
    [SerializeField] protected string mSpriteName = "";

    public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }
    public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }

    /// <summary>Takes the sprite's size from the atlas (when the atlas knows it) and snaps to whole pixels.</summary>
    public override void MakePixelPerfect()
    {
        UISpriteData sd = mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
        if (sd != null)
        {
            mWidth = sd.width;
            mHeight = sd.height;
        }
        base.MakePixelPerfect();
    }
}

/// <summary>Steps the sprite on its object through the atlas sprites whose names start with <see cref="namePrefix"/>, in name order.</summary>
public partial class UISpriteAnimation : MonoBehaviour
{
    [SerializeField] protected int mFPS = 30;
    [SerializeField] protected string mPrefix = "";
    [SerializeField] protected bool mLoop = true;

    protected UISprite mSprite;
    protected float mDelta;
    protected int mIndex;
    protected List<string> mFrames = new List<string>();

    /// <summary>Frames a second; 0 stops the animation on its current frame.</summary>
    public int framesPerSecond { get { return mFPS; } set { mFPS = value; } }
    public string namePrefix { get { return mPrefix; } set { mPrefix = value; mFrames.Clear(); } }
    public bool loop { get { return mLoop; } set { mLoop = value; } }

    protected virtual void Update()
    {
        if (mFPS <= 0) return;
        if (mSprite == null) mSprite = GetComponent<UISprite>();
        if (mSprite == null || mSprite.atlas == null) return;
        if (mFrames.Count == 0)
        {
            mFrames = mSprite.atlas.GetListOfSprites(mPrefix);
            mIndex = Mathf.Max(0, mFrames.IndexOf(mSprite.spriteName));
        }
        if (mFrames.Count < 2) return;
        mDelta += Time.deltaTime;
        float rate = 1f / mFPS;
        while (mDelta >= rate)
        {
            mDelta -= rate;
            if (mIndex + 1 >= mFrames.Count && !mLoop) { enabled = false; return; }
            mIndex = (mIndex + 1) % mFrames.Count;
        }
        mSprite.spriteName = mFrames[mIndex];
    }
}
