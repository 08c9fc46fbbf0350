// Stand-in for NGUI's helpers (NGUITools): adding a prefab's copy under a parent, destroying, and the UI sound volume.
using UnityEngine;

public static partial class NGUITools
{
    static float s_soundVolume = 1f;

    /// <summary>Volume of NGUI's UI sounds, 0 to 1 (nothing is played).</summary>
    public static float soundVolume { get { return s_soundVolume; } set { s_soundVolume = Mathf.Clamp01(value); } }

    /// <summary>A copy of the prefab under the parent, at local position zero, no rotation, scale one, on the parent's layer.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        var go = (GameObject)Object.Instantiate(prefab);
        if (go != null && parent != null)
        {
            Transform t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    /// <summary>Destroys the object at the end of the frame; a game object leaves its parent at once, so a layout done before then ignores it.</summary>
    public static void Destroy(Object obj)
    {
        if (obj == null) return;
        var go = obj as GameObject;
        if (go != null) go.transform.parent = null;
        Object.Destroy(obj);
    }
}
