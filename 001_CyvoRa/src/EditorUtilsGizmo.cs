using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

/// <summary>
/// Editor utilities gizmo.
/// </summary>
public class EditorUtilsGizmo
{
    public EditorUtilsGizmo()
    {

    }

    #region Editor Methods
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    static public void DrawText(string strText, Vector3 vWorld)
    {
#if UNITY_EDITOR
        Vector3 screenPoint = Camera.main.WorldToScreenPoint(vWorld);
        Handles.Label(screenPoint, strText);
        Handles.BeginGUI();
        {
            GUI.skin = null;
            GUI.Label(new Rect(screenPoint.x, (Screen.height - screenPoint.y) - 1, 200, 20), strText);
        }
        Handles.EndGUI();
#endif
    }
	#endregion
}
