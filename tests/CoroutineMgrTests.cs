/*
 * Checks GameCoroutineMgr, which advances each started enumerator once per Update. A nested
 * YieldCoroutine runs to its end before its parent resumes, finished coroutines drop out without
 * stopping the rest, and WaitForSeconds counts time that ignores the time scale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CoroutineMgrTests : WorldTest
{
    static IEnumerator Inner(List<string> log)
    {
        log.Add("inner1@" + Time.frameCount);
        yield return null;
        log.Add("inner2@" + Time.frameCount);
    }

    /// <summary>
    /// Each log entry carries Time.frameCount, so the test can check which frame each step ran on.
    /// </summary>
    static IEnumerator Outer(List<string> log)
    {
        log.Add("outer1@" + Time.frameCount);
        yield return GameCoroutineMgr.inst.YieldCoroutine(Inner(log));
        log.Add("outer2@" + Time.frameCount);
    }

    [Fact]
    public void ANestedEnumeratorRunsToItsEndBeforeItsParentResumesOnTheNextUpdate()
    {
        new GameObject("_BootMgr").AddComponent<BootMgr>();
        var log = new List<string>();
        GameCoroutineMgr.inst.StartCoroutine(Outer(log));

        Frames(5);

        // One step per frame: outer starts on frame 1, the inner enumerator's two halves take
        // frames 2 and 3, and outer resumes on frame 4.
        Assert.Equal(new[] { "outer1@1", "inner1@2", "inner2@3", "outer2@4" }, log);
    }

    [Fact]
    public void FinishedCoroutinesLeaveTheOthersRunning()
    {
        var mgr = GameCoroutineMgr.inst;
        var log = new List<string>();
        mgr.StartCoroutine(Inner(log));
        mgr.StartCoroutine(Outer(log));
        mgr.StartCoroutine(Inner(log));

        // Each iteration advances the host clock and calls Update by hand, giving every live
        // coroutine one step.
        for (int ii = 0; ii < 4; ++ii) { Host.Step(0.1f); mgr.Update(); }

        Assert.Equal(3, log.FindAll(s => s.StartsWith("inner1")).Count);
        Assert.Equal(3, log.FindAll(s => s.StartsWith("inner2")).Count);
        Assert.Single(log.FindAll(s => s.StartsWith("outer2")));
    }

    [Fact]
    public void WaitForSecondsCountsRealTimeWhateverTheTimeScale()
    {
        var mgr = GameCoroutineMgr.inst;
        bool done = false;
        Time.timeScale = 0f;
        mgr.StartCoroutine(Wait(mgr, () => done = true));

        // With timeScale 0, nine steps of 0.1s give 0.9s, short of the 1s wait; six more of 0.2s
        // carry it past 1s, while Time.time stays 0 throughout.
        for (int ii = 0; ii < 9; ++ii) { Host.Step(0.1f); mgr.Update(); }
        Assert.False(done);
        for (int ii = 0; ii < 6; ++ii) { Host.Step(0.2f); mgr.Update(); }
        Assert.True(done);
        Assert.Equal(0f, Time.time);
    }

    static IEnumerator Wait(CoroutineMgr mgr, System.Action then)
    {
        yield return mgr.YieldCoroutine(mgr.WaitForSeconds(1f));
        then();
    }
}
