/*
 * Checks the aspect and performance handlers. On Awake, an AspectHandler picks the entry whose
 * aspect best matches the screen, a PerformanceHandler picks by the device performance tier, and
 * the chosen entry's OnSet runs. The recording subclasses log every OnSet into static lists that
 * the DeviceTests constructor clears, and the test handlers serve static entry arrays that each
 * test replaces.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>Aspect entries that record which one was applied.</summary>
public class RecordingAspect : AspectProperties
{
    /// <summary>
    /// Static so the record outlives the handler objects; cleared per test by the DeviceTests
    /// constructor.
    /// </summary>
    public static List<DeviceAspects> applied = new List<DeviceAspects>();
    /// <summary>
    /// Returning true reports the setting as applied.
    /// </summary>
    public override bool OnSet(DeviceHandler kDeviceHandler) { applied.Add(aspect); return true; }
}

public class RecordingPerformance : PerformanceProperties
{
    public static List<DevicePerformance> applied = new List<DevicePerformance>();
    public override bool OnSet(DeviceHandler kDeviceHandler) { applied.Add(performance); return true; }
}

public class TestAspectHandler : AspectHandler
{
    public static RecordingAspect[] entries = new RecordingAspect[0];
    protected override IEnumerable GetDevicePropertiesArray() { return entries; }
}

public class TestPerformanceHandler : PerformanceHandler
{
    public static RecordingPerformance[] entries = new RecordingPerformance[0];
    protected override IEnumerable GetDevicePropertiesArray() { return entries; }
}

public class DeviceTests : WorldTest
{
    public DeviceTests() { RecordingAspect.applied.Clear(); RecordingPerformance.applied.Clear(); }

    static RecordingAspect Aspect(DeviceAspects a) { return new RecordingAspect { aspect = a }; }

    [Fact]
    public void TheEntryWhoseAspectIsClosestToTheScreenIsAppliedOnAwake()
    {
        // Aspects are width over height (640x1136 gives 640/1136). 960x640 is 1.5, nearer 4/3 than
        // 16/9 or 2/3, so iPad_4x3 applies; 960x544 is about 1.765, nearest 16/9.
        Screen.SetResolution(960, 640, true);
        TestAspectHandler.entries = new[] { Aspect(DeviceAspects.iPhone_2x3), Aspect(DeviceAspects.Device_16x9), Aspect(DeviceAspects.iPad_4x3) };

        new GameObject("Hud").AddComponent<TestAspectHandler>();
        Screen.SetResolution(960, 544, true);
        new GameObject("Hud").AddComponent<TestAspectHandler>();

        Assert.Equal(new[] { DeviceAspects.iPad_4x3, DeviceAspects.Device_16x9 }, RecordingAspect.applied);
    }

    [Fact]
    public void OnATieTheEarlierEntryWinsAndNoEntryAppliesNothing()
    {
        // A square screen is off by the same factor 4/3 from 3/4 and from 4/3, so the first
        // listed, iPad_3x4, wins; the empty list then applies nothing.
        Screen.SetResolution(1000, 1000, true);
        TestAspectHandler.entries = new[] { Aspect(DeviceAspects.iPad_3x4), Aspect(DeviceAspects.iPad_4x3) };
        new GameObject("Hud").AddComponent<TestAspectHandler>();
        TestAspectHandler.entries = new RecordingAspect[0];
        new GameObject("Hud").AddComponent<TestAspectHandler>();

        Assert.Equal(new[] { DeviceAspects.iPad_3x4 }, RecordingAspect.applied);
    }

    [Fact]
    public void AspectsAndViewSizesFollowTheDeviceTable()
    {
        Assert.Equal(640f / 1136f, AspectHandler.GetAspect(DeviceAspects.iPhone5_640x1136));
        // An aspect value outside the table gives 1.
        Assert.Equal(1f, AspectHandler.GetAspect((DeviceAspects)99));
        // Ratio entries give an AspectRatio size, while fixed ones give a FixedResolution size
        // labelled with the enum name.
        OlGameViewSize ratio = AspectHandler.GetGameViewSize(DeviceAspects.Device_9x16);
        Assert.Equal(GameViewSizeType.AspectRatio, ratio.sizeType);
        Assert.Equal(9, ratio.width);
        OlGameViewSize fixedSize = AspectHandler.GetGameViewSize(DeviceAspects.Vita_960x544);
        Assert.Equal(GameViewSizeType.FixedResolution, fixedSize.sizeType);
        Assert.Equal(544, fixedSize.height);
        Assert.Equal("Vita_960x544", fixedSize.baseText);
    }

    [Fact]
    public void APerformanceTierSetsTheQualityLevelAndPicksTheLastEntryAtOrAboveIt()
    {
        int changes = 0;
        EventPerformanceChanged onChange = () => changes++;
        PerformanceHandler.eventPerformanceChanged += onChange;
        try
        {
            // Setting the same tier twice fires the event once, so Low, Low, Medium counts two
            // changes; Low maps to quality level 0 and Medium to 1.
            PerformanceHandler.devicePerformance = DevicePerformance.Low;
            PerformanceHandler.devicePerformance = DevicePerformance.Low;
            Assert.Equal(0, QualitySettings.GetQualityLevel());
            PerformanceHandler.devicePerformance = DevicePerformance.Medium;
            Assert.Equal(1, QualitySettings.GetQualityLevel());
            Assert.Equal(2, changes);

            // With the tier at Medium, High and Medium are at or above it, and the last of those
            // in list order, Medium, is applied.
            TestPerformanceHandler.entries = new[] {
                new RecordingPerformance { performance = DevicePerformance.High },
                new RecordingPerformance { performance = DevicePerformance.Medium },
                new RecordingPerformance { performance = DevicePerformance.Low } };
            new GameObject("Shaders").AddComponent<TestPerformanceHandler>();

            Assert.Equal(new[] { DevicePerformance.Medium }, RecordingPerformance.applied);
        }
        finally
        {
            PerformanceHandler.eventPerformanceChanged -= onChange;
        }
    }
}
