using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>Records each manager hook with the frame it ran in.</summary>
public class LogMgr<T> : Mgr<T>
{
    /// <summary>
    /// Every LogMgr&lt;T&gt; shares this one list, so it shows how the hooks of all managers
    /// interleave. The test constructor clears it before each test.
    /// </summary>
    public static List<string> log { get { return BootMgrTests.log; } }
    string tag { get { return typeof(T).Name; } }

    /// <summary>
    /// Registration happens in OnInit, so a manager takes part in update and late update from the
    /// frame it is initialised.
    /// </summary>
    public override void OnInit() { base.OnInit(); log.Add(tag + ".OnInit@" + Time.frameCount); BootMgr.inst.RegisterUpdate(this); BootMgr.inst.RegisterLateUpdate(this); }
    public override void OnAwake() { log.Add(tag + ".OnAwake@" + Time.frameCount); }
    public override void OnStart() { log.Add(tag + ".OnStart@" + Time.frameCount); }
    public override void OnUpdate() { log.Add(tag + ".OnUpdate@" + Time.frameCount); }
    public override void OnLateUpdate() { log.Add(tag + ".OnLateUpdate@" + Time.frameCount); }
    public override void OnPreLoadLevel(bool bAdditive) { log.Add(tag + ".OnPreLoadLevel:" + bAdditive); }
    public override void OnPostLoadLevel() { log.Add(tag + ".OnPostLoadLevel"); }
}
public class FirstMgr : LogMgr<FirstMgr> { }
public class SecondMgr : LogMgr<SecondMgr> { }

/// <summary>A boot object that initialises two managers before the base start-up, as the game's boot does.</summary>
public class TwoMgrBootMgr : BootMgr
{
    protected override IEnumerator JobInitMgrs()
    {
        IMgr.InitMgr<FirstMgr>();
        IMgr.InitMgr<SecondMgr>();
        yield return StartCoroutine(base.JobInitMgrs());
    }
}

public class BootMgrTests : WorldTest
{
    public static readonly List<string> log = new List<string>();

    public BootMgrTests() { log.Clear(); }

    /// <summary>
    /// The "@" in the match keeps only frame-stamped entries of this hook, such as
    /// "SecondMgr.OnStart@4".
    /// </summary>
    static List<string> Hooks(string hook) { return FirstMgr.log.FindAll(s => s.Contains("." + hook + "@")); }

    [Fact]
    public void BootInitialisesAwakesThenStartsEachManagerOneFrameApartThenCompletes()
    {
        var boot = new GameObject("_BootMgr").AddComponent<TwoMgrBootMgr>();
        int completedAt = -1;
        boot.eventBootCompleted += new DordaZo.EventDelegate(e => completedAt = Time.frameCount);

        // Six frames are enough for init at 0, awakes at 1 and 2, starts at 3 and 4, and
        // completion at 5.
        Frames(6);

        Assert.Same(FirstMgr.inst, FirstMgr.inst);
        Assert.NotNull(SecondMgr.inst);
        Assert.Equal(new[] { "FirstMgr.OnInit@0", "SecondMgr.OnInit@0" }, Hooks("OnInit"));
        // Each manager is awoken and then started in a frame of its own, in init order, never two
        // in one frame.
        Assert.Equal(new[] { "FirstMgr.OnAwake@1", "SecondMgr.OnAwake@2" }, Hooks("OnAwake"));
        Assert.Equal(new[] { "FirstMgr.OnStart@3", "SecondMgr.OnStart@4" }, Hooks("OnStart"));
        Assert.Equal(5, completedAt);
        Assert.True(boot.ready);
    }

    [Fact]
    public void RegisteredManagersUpdateEveryFrameAndLateUpdateAfterAllUpdates()
    {
        new GameObject("_BootMgr").AddComponent<TwoMgrBootMgr>();
        // This drops the OnInit entries from the construction frame, so only frame 1 is compared.
        FirstMgr.log.Clear();

        Frames(1);

        // FirstMgr's awake is expected after every update and before every late update of frame 1.
        Assert.Equal(new[] { "FirstMgr.OnUpdate@1", "SecondMgr.OnUpdate@1", "FirstMgr.OnAwake@1", "FirstMgr.OnLateUpdate@1", "SecondMgr.OnLateUpdate@1" },
                     FirstMgr.log);
    }

    static IEnumerator Job(List<string> log, string name, int frames)
    {
        log.Add(name + "+");
        for (int ii = 0; ii < frames; ++ii) yield return null;
        log.Add(name + "-");
    }

    [Fact]
    public void JobsRunOneAtATimeHighestPriorityFirstWithoutPreemption()
    {
        var boot = new GameObject("_BootMgr").AddComponent<BootMgr>();
        var log = new List<string>();
        boot.PushJob(Job(log, "low", 1));
        boot.PushJob(Job(log, "medium", 1), BootMgr.JobPriority.Medium);
        boot.PushJob(Job(log, "high", 2), BootMgr.JobPriority.High);

        Frames(2);
        // "high" still holds the runner here. A later High job does not pre-empt it, but it does
        // run ahead of the Medium and Low jobs queued before it.
        boot.PushJob(Job(log, "late-high", 0), BootMgr.JobPriority.High);
        Frames(10);

        Assert.Equal(new[] { "high+", "high-", "late-high+", "late-high-", "medium+", "medium-", "low+", "low-" }, log);
    }

    [Fact]
    public void PrefabsAreFoundByNameThroughGroupsFirstNameWinsAndLaterBootMgrsHandThemOn()
    {
        var x = new GameObject("X");
        var y = new GameObject("Y");
        var otherX = new GameObject("X");
        var group = new GameObject("Group").AddComponent<PrefabGroup>();
        group.prefabArray = new[] { y, otherX };

        var bootObject = new GameObject("_BootMgr");
        // The object is inactive while the component is added, so prefabArray is set before the
        // component's awake runs on activation.
        bootObject.SetActive(false);
        var boot = bootObject.AddComponent<BootMgr>();
        boot.prefabArray = new[] { x, group.gameObject };
        bootObject.SetActive(true);

        // Two prefabs are named "X". The one listed first, directly on the boot object, is
        // returned rather than the one in the group.
        Assert.Same(x, boot.FindPrefab("X"));
        Assert.Same(y, boot.FindPrefab("Y"));
        // A group contributes its members, not itself.
        Assert.Null(boot.FindPrefab("Group"));
        Assert.Null(boot.FindPrefab("Missing"));

        GameObject made = boot.InstantiatePrefab("Y");
        Assert.Equal("Y(Clone)", made.name);
        // An instantiated prefab is parented to the boot object.
        Assert.Same(boot.transform, made.transform.parent);

        var z = new GameObject("Z");
        var secondObject = new GameObject("_BootMgr2");
        secondObject.SetActive(false);
        secondObject.AddComponent<BootMgr>().prefabArray = new[] { z };
        secondObject.SetActive(true);
        // A second BootMgr hands its prefabs to the existing instance, and its own object is gone
        // within a frame.
        Frames(1);

        Assert.Same(boot, BootMgr.inst);
        Assert.Same(z, boot.FindPrefab("Z"));
        Assert.True(secondObject == null);
    }

    [Fact]
    public void LoadingALevelTellsManagersClearsInstantiatedPrefabsAndKeepsTheBootObject()
    {
        var prefab = new GameObject("P");
        var bootObject = new GameObject("_BootMgr");
        bootObject.SetActive(false);
        var boot = bootObject.AddComponent<TwoMgrBootMgr>();
        boot.prefabArray = new[] { prefab };
        bootObject.SetActive(true);
        GameObject made = boot.InstantiatePrefab("P");
        var sceneObject = new GameObject("SceneObject");
        FirstMgr.log.Clear();

        boot.LoadLevel("Map");
        Frames(3);

        Assert.Equal("Map", Application.loadedLevelName);
        // "made" is a child of the boot object, yet it is destroyed while its parent survives the
        // load.
        Assert.True(made == null);
        Assert.True(sceneObject == null);
        Assert.True(boot != null);
        Assert.Contains("FirstMgr.OnPreLoadLevel:False", FirstMgr.log);
        Assert.Contains("SecondMgr.OnPostLoadLevel", FirstMgr.log);
    }
}
