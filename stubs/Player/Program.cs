// Stand-in for the Unity player (the host program): it creates the boot scene's one object, _BootMgr
// with GameBootMgr (VitaBootMgr when given --vita), then runs frames in real time until the game quits
// or the frame limit is reached. The game's log goes to the console.
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string limit = Array.Find(args, arg => int.TryParse(arg, out _));
        int frameLimit = limit != null ? int.Parse(limit) : int.MaxValue;
        const float frameSeconds = 1f / 30f;

        new GameObject("_BootMgr").AddComponent(Array.IndexOf(args, "--vita") < 0 ? typeof(GameBootMgr) : typeof(VitaBootMgr));

        var clock = Stopwatch.StartNew();
        double last = 0;
        string level = Application.loadedLevelName;
        bool ready = false;
        int frame = 0;
        for (; frame < frameLimit && !Host.quitRequested; ++frame)
        {
            double wait = frameSeconds - (clock.Elapsed.TotalSeconds - last);
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            double now = clock.Elapsed.TotalSeconds;
            Host.Step((float)(now - last));
            last = now;
            if (level != Application.loadedLevelName)
            {
                level = Application.loadedLevelName;
                Console.WriteLine("[Player] level loaded: " + level);
            }
            if (!ready && BootMgr.inst != null && BootMgr.inst.ready)
            {
                ready = true;
                Console.WriteLine("[Player] boot completed at frame " + Time.frameCount);
            }
        }
        Console.WriteLine("[Player] stopped after " + frame + " frames");
        Application.Quit();
        return 0;
    }
}
