/*
 * Gizmo drawing helpers that offset icons in screen space and draw arrows whose heads scale with
 * camera distance. They read Camera.current, so they must run while a camera is set, such as
 * during gizmo drawing.
 */
using UnityEngine;

[System.Serializable]
public class GizmoUtils2
{
	protected static int CHAR_TEXTURE_HEIGHT = 8;
	protected static int CHAR_TEXTURE_WIDTH = 6;
	
	public static void DrawIcon(string strIcon, Vector3 vPos, Vector3 vOffset)
	{
		if (strIcon != string.Empty)
		{
			Vector3 vScreenPos = Camera.current.WorldToScreenPoint(vPos);
			// The round trip through screen space applies the offset's x and y in pixels and its z
			// along depth before returning a world point.
			Vector3 vLabelpos = Camera.current.ScreenToWorldPoint(new Vector3(vScreenPos.x + vOffset.x, vScreenPos.y + vOffset.y, vScreenPos.z + vOffset.z));
			
			// Gizmos.DrawIcon looks the name up under Assets/Gizmos, here in its DordaZo
			// subfolder.
			Gizmos.DrawIcon(vLabelpos, "DordaZo/" + strIcon, false);
		}
	}
	
	public static void DrawIcon(string strIcon, Vector3 vPos)
	{
		DrawIcon(strIcon, vPos, Vector3.zero);
	}
	
	public static void DrawText(string strText, Vector3 vPos, Vector3 vOffset)
	{
		Vector3 vScreenPos = Camera.current.WorldToScreenPoint(vPos);
		Vector3 vLabelpos = Camera.current.ScreenToWorldPoint(new Vector3(vScreenPos.x + vOffset.x, vScreenPos.y + vOffset.y, vScreenPos.z + vOffset.z));
	}
	
	public static void DrawText(string strText, Vector3 vPos)
	{
		DrawText(strText, vPos, Vector3.zero);
	}
	
	// Gizmo drawing utility to draw an arrow between the given points.
	public static void DrawArrowGizmo(Vector3 vPos1, Vector3 vPos2)
	{
		Gizmos.DrawLine(vPos1, vPos2);

		// vDir points from the tip back toward the start, so both barbs trail behind vPos2.
		Vector3 vDir = (vPos1 - vPos2).normalized;
		Vector3 disp = Camera.current.transform.position - vPos2;
		Vector3 d = disp.normalized;
		// This axis is perpendicular to both the view line and the shaft, so the barbs splay
		// sideways as seen from the camera.
		Vector3 cross = Vector3.Cross(d, vDir).normalized;
		Vector3 left = (vDir + cross * 0.33f);
		Vector3 right = (vDir + cross * -0.33f);

		// Barb scale is a tenth of the camera distance, capped at 100; at 50 units s is 5, giving
		// barbs about 5.3 units long.
		float s = Mathf.Min(disp.magnitude / 10.0f, 100.0f);
		left *= s;
		right *= s;

		Gizmos.DrawRay(vPos2, left);
		Gizmos.DrawRay(vPos2, right);
	}
}
