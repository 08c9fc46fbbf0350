// Stand-in for NGUI (UITexture): a widget showing a whole texture (downloaded avatars, warnings); nothing is drawn.
using UnityEngine;

public partial class UITexture : UIWidget
{
    [SerializeField] protected Texture mTexture;

    public Texture mainTexture { get { return mTexture; } set { mTexture = value; } }

    /// <summary>Takes the texture's size and snaps to whole pixels.</summary>
    public override void MakePixelPerfect()
    {
        if (mTexture != null && mTexture.width > 0 && mTexture.height > 0)
        {
            mWidth = mTexture.width;
            mHeight = mTexture.height;
        }
        base.MakePixelPerfect();
    }
}
