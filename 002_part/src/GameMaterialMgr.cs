/*
 * After the base start, adds shader name triples used for performance switching between variants.
 * Two triples share the same first two names and differ only in the third.
 */
using UnityEngine;
using System;

[Serializable]
public class GameMaterialMgr : MaterialMgr
{
    public override void OnStart()
    {
        base.OnStart();

        // Register perf transforms, side effect we can upvert/downvert, outlines to non-outlines
        RegisterPerformanceShaders("DordaZo/TextureOutline", "DordaZo/ToonOutline", "DordaZo/ToonOutline");
        RegisterPerformanceShaders("DordaZo/TextureOutlineWithAlpha", "DordaZo/ToonOutlineWithAlpha", "DordaZo/ToonOutlineWithAlpha");

        RegisterPerformanceShaders("DordaZo/Texture", "DordaZo/Texture", "DordaZo/TextureWithShadows");
        RegisterPerformanceShaders("DordaZo/Texture", "DordaZo/Texture", "DordaZo/ToonOutlineWithShadows");
    }
}
