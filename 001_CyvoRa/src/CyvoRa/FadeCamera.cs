/*
 * Draws a black overlay a little larger than the screen, with alpha taken from FadeMgr.current. A
 * value of 1 hides the scene and 0 reveals it. While no FadeMgr exists, the screen stays fully
 * black.
 */
using UnityEngine;

namespace CyvoRa
{
  public class FadeCamera : MonoBehaviour
  {
    /////////////////////////////////
    // Protected Members
    /////////////////////////////////
    protected Texture2D fadeTexture;
    protected Rect rectScreen;

    /////////////////////////////////
    // MonoBehaviour
    /////////////////////////////////
    protected void Awake()
    {
      fadeTexture = new Texture2D(1, 1);
      fadeTexture.filterMode = FilterMode.Point;
      fadeTexture.SetPixel(0, 0, Color.black);
      fadeTexture.Apply();

      // The rectangle overhangs each edge by 20 pixels. It is computed only once in Awake, so
      // later resolution changes are not picked up.
      rectScreen = new Rect(-20.0f, -20.0f, (float)Screen.width + 40, (float)Screen.height + 40);
    }

    protected void OnGUI()
    {
      float nAlpha = Mgr<FadeMgr>.inst != null ? Mgr<FadeMgr>.inst.current : 1.0f;

      // Nothing is drawn once the fade is effectively transparent.
      if (nAlpha > 0.001f)
      {
        GUI.BeginGroup(rectScreen);

        Color kColor = GUI.color;
        kColor.a = nAlpha;
        GUI.color = kColor;

        GUI.depth = -9999;
        GUI.DrawTexture(rectScreen, fadeTexture);
        GUI.EndGroup();
      }
    }
  }
}
