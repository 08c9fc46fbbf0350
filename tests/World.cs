using System;
using System.IO;
using UnityEngine;
using Xunit;

// The game and the engine stand-in hold static singletons, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: a fresh engine world, an empty save folder, and a frame helper.
/// </summary>
public abstract class WorldTest : IDisposable
{
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected WorldTest()
    {
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dataPath);
        Host.Reset();
        GameCoroutineMgr.inst.Clear();
    }

    public void Dispose()
    {
        Host.Reset();
        if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
    }

    /// <summary>Runs frames of a tenth of a second each.</summary>
    protected static void Frames(int count, float seconds = 0.1f)
    {
        for (int ii = 0; ii < count; ++ii) Host.Step(seconds);
    }
}
