/*
 * Covers the screen with a black 1x1 texture stretched over a slightly oversized rectangle, drawn
 * in each OnGUI with alpha from FadeMgr's current value, or fully opaque while no FadeMgr instance
 * exists.
 */
using UnityEngine;
using System;

[Serializable]
public class FadeCamera : MonoBehaviour {
    protected Texture2D fadeTexture;
    protected Rect rectScreen;

    protected virtual void Awake() {
        fadeTexture = new Texture2D(1, 1);
        fadeTexture.filterMode = FilterMode.Point;
        fadeTexture.SetPixel(0, 0, Color.black);
        fadeTexture.Apply();
        // Extends 20 pixels past every screen edge.
        rectScreen = new Rect(-20, -20, Screen.width + 40, Screen.height + 40);
    }

    protected virtual void OnGUI() {
        float alpha = Mgr<FadeMgr>.inst == null ? 1.0f : Mgr<FadeMgr>.inst.current;
        if(alpha > 0.001f){
            GUI.BeginGroup(rectScreen);
            GUI.depth = -9999;
            Color kTemp = GUI.color;
            kTemp.a = alpha;
            GUI.color = kTemp;
            GUI.DrawTexture(rectScreen, fadeTexture);
            GUI.EndGroup();
        };
    }

}
