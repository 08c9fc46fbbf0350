using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An icon that the data names by sprite and atlas (first-time hints, trophies, daily quests): Set
/// finds the atlas by its name and shows the sprite from it. The atlas is looked for among the
/// atlases given in the inspector, the one the sprite already uses, the atlases loaded in the
/// scene and, last, Resources. An empty image name hides the icon.
/// </summary>
[System.Serializable]
public class Match3Sprite : MonoBehaviour
{
	/// <summary>
	/// The widget showing the icon; when not set, the UISprite on this object or below it.
	/// </summary>
	public UISprite sprite;

	/// <summary>
	/// Atlases the data may name (e.g. "tile", "TrophyAtlas").
	/// </summary>
	public UIAtlas[] atlases;

	/// <summary>
	/// Atlases found before, by the name the data uses.
	/// </summary>
	[NonSerialized]
	protected static Dictionary<string, UIAtlas> s_atlasCache = new Dictionary<string, UIAtlas>();

	public Match3Sprite()
	{
	}

	public virtual void Set(string imageName, string atlasName)
	{
		UISprite kSprite = GetSprite();
		if (kSprite == null)
		{
			Debug.LogWarning("Match3Sprite " + name + ": no UISprite to show " + imageName);
			return;
		}

		if (string.IsNullOrEmpty(imageName))
		{
			kSprite.spriteName = string.Empty;
			kSprite.enabled = false;
			return;
		}

		UIAtlas kAtlas = FindAtlas(atlasName, kSprite);
		if (kAtlas != null) kSprite.atlas = kAtlas;
		else if (!string.IsNullOrEmpty(atlasName)) Debug.LogWarning("Match3Sprite: no atlas " + atlasName + " for " + imageName);
		kSprite.spriteName = imageName;
		kSprite.enabled = true;
	}

	protected virtual UISprite GetSprite()
	{
		if (sprite == null) sprite = GetComponent<UISprite>();
		if (sprite == null)
		{
			UISprite[] aSprites = GetComponentsInChildren<UISprite>(true);
			if (aSprites.Length > 0) sprite = aSprites[0];
		}
		return sprite;
	}

	/// <summary>
	/// The atlas of that name. A data name matches an atlas called the same or the same with
	/// "Atlas" after it, in any case ("tile" finds "TileAtlas").
	/// </summary>
	protected virtual UIAtlas FindAtlas(string atlasName, UISprite kSprite)
	{
		if (string.IsNullOrEmpty(atlasName)) return null;

		UIAtlas kAtlas;
		if (s_atlasCache.TryGetValue(atlasName, out kAtlas) && kAtlas != null) return kAtlas;

		kAtlas = null;
		if (atlases != null)
			foreach (UIAtlas kCandidate in atlases)
				if (IsNamed(kCandidate, atlasName)) { kAtlas = kCandidate; break; }

		if (kAtlas == null && IsNamed(kSprite.atlas, atlasName)) kAtlas = kSprite.atlas;

		if (kAtlas == null)
			foreach (UIAtlas kCandidate in FindObjectsOfType<UIAtlas>())
				if (IsNamed(kCandidate, atlasName)) { kAtlas = kCandidate; break; }

		if (kAtlas == null)
		{
			GameObject kPrefab = Resources.Load(atlasName, typeof(GameObject)) as GameObject;
			if (kPrefab != null) kAtlas = kPrefab.GetComponent<UIAtlas>();
		}

		if (kAtlas != null) s_atlasCache[atlasName] = kAtlas;
		return kAtlas;
	}

	protected static bool IsNamed(UIAtlas kAtlas, string atlasName)
	{
		if (kAtlas == null) return false;
		return string.Equals(kAtlas.name, atlasName, StringComparison.OrdinalIgnoreCase)
			|| string.Equals(kAtlas.name, atlasName + "Atlas", StringComparison.OrdinalIgnoreCase);
	}
}
