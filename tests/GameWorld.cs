using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// Base of the game's tests: boots the game as the console player does, _BootMgr with GameBootMgr.
/// </summary>
public abstract class GameTest : WorldTest
{
    protected GameBootMgr boot;
    /// <summary>The boot object's class, as the console player's --vita picks it.</summary>
    protected Type bootClass = typeof(GameBootMgr);

    /// <summary>Creates the boot object and runs frames until boot has completed.</summary>
    protected GameBootMgr Boot(int maxFrames = 200)
    {
        boot = (GameBootMgr)new GameObject("_BootMgr").AddComponent(bootClass);
        for (int ii = 0; ii < maxFrames && !boot.ready; ++ii) Host.Step(1f / 30f);
        return boot;
    }

    /// <summary>Quits without saving (PlayerPrefs come back from their file) and boots again.</summary>
    protected void Reboot()
    {
        Host.Reset();
        GameCoroutineMgr.inst.Clear();
        Assert.True(Boot().ready);
    }

    /// <summary>Lays a config delta over the shipped config at the next boot, as the server's stored delta is (archive slot 0, "delta").</summary>
    protected static void Delta(string json)
    {
        PlayerPrefs.SetString("0.delta", DordaZoCrypto.Encrypt("{" + json + "}", M3Server.DELTA_KEY));
    }

    /// <summary>What the game writes to the log while the action runs.</summary>
    protected static string Log(Action action)
    {
        TextWriter was = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); } finally { Console.SetOut(was); }
        return log.ToString();
    }

    /// <summary>
    /// Short frames in about real time (a server answers over real HTTP in the background) until the
    /// condition holds or the real seconds have passed; whether it holds.
    /// </summary>
    protected static bool StepUntil(Func<bool> condition, float frame = 0.02f, double seconds = 5)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.Elapsed.TotalSeconds > seconds) return false;
            Thread.Sleep(5);
            Host.Step(frame);
        }
        return true;
    }
}
