// Stand-in for NGUI (UIAtlas, UISpriteData, UIFont): the atlas a sprite names its sprite in, and the font a label uses;
// they hold names and sizes only, no images.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>One sprite of an atlas: its name and size in pixels.</summary>
[Serializable]
public class UISpriteData
{
    public string name = "Sprite";
    public int width;
    public int height;
}

public partial class UIAtlas : MonoBehaviour
{
    [SerializeField] protected List<UISpriteData> mSprites = new List<UISpriteData>();

    public List<UISpriteData> spriteList { get { return mSprites; } set { mSprites = value ?? new List<UISpriteData>(); } }

    public UISpriteData GetSprite(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        foreach (UISpriteData sd in mSprites) if (sd.name == name) return sd;
        return null;
    }

    /// <summary>Names of the sprites that start with the given text (all when it is empty), sorted.</summary>
    public List<string> GetListOfSprites(string match)
    {
        var list = new List<string>();
        foreach (UISpriteData sd in mSprites)
            if (string.IsNullOrEmpty(match) || sd.name.StartsWith(match, StringComparison.Ordinal)) list.Add(sd.name);
        list.Sort(string.CompareOrdinal);
        return list;
    }
}

public partial class UIFont : MonoBehaviour
{
    [SerializeField] protected Font mDynamicFont;

    /// <summary>The dynamic font behind this font. The game's fonts are all dynamic, so a font that names none gets a blank one of its own name.</summary>
    public Font dynamicFont
    {
        get
        {
            if (mDynamicFont == null)
            {
                mDynamicFont = (Font)Activator.CreateInstance(typeof(Font), true);
                mDynamicFont.name = name;
            }
            return mDynamicFont;
        }
        set { mDynamicFont = value; }
    }
}
