using UnityEngine;

/// <summary>
/// Base of the game's tests: boots the game as the console player does, _BootMgr with GameBootMgr.
/// </summary>
public abstract class GameTest : WorldTest
{
    protected GameBootMgr boot;

    /// <summary>Creates the boot object and runs frames until boot has completed.</summary>
    protected GameBootMgr Boot(int maxFrames = 200)
    {
        boot = new GameObject("_BootMgr").AddComponent<GameBootMgr>();
        for (int ii = 0; ii < maxFrames && !boot.ready; ++ii) Host.Step(1f / 30f);
        return boot;
    }
}
