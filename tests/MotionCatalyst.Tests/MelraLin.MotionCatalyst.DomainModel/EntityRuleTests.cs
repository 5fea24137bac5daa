/*
 * These tests pin down small domain rules using plain objects and no database. They cover how a
 * take resolves its handedness, when two bookmarks count as equal, the text of an application
 * version, turning a point about a centre, and disposing a cached trajectory through its base
 * type.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Components;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MelraLin.MotionCatalyst.DomainModel.Types;
using Xunit;

namespace MotionCatalyst.Tests.DomainModel;

/// <summary>
/// Take and bookmark rules that the take/session jobs rest on.
/// </summary>
public class TakeEntityRuleTests
{
    /// <summary>
    /// When the override is null, the hardware's left-handed flag decides. When it is set, the
    /// override wins, even where the flag says the opposite.
    /// </summary>
    [Theory]
    [InlineData(null, false, Handedness.Right)]
    [InlineData(null, true, Handedness.Left)]
    [InlineData(Handedness.Right, true, Handedness.Right)]
    [InlineData(Handedness.Left, false, Handedness.Left)]
    public void ResolvedHandedness_OverrideWins_ElseHardwareFlag(Handedness? over, bool leftHanded, Handedness expected)
    {
        var take = new Take { HandednessOverride = over };
        take.Data.IsLeftHanded = leftHanded;
        Assert.Equal(expected, take.ResolvedHandedness);
    }

    [Fact]
    public void Bookmarks_EqualByValue_IgnoringTheirTake()
    {
        var typeId = Guid.NewGuid();
        // Both bookmarks share the same Id, time and type, so only the take id and the name can
        // differ.
        Bookmark Make(int? takeId, string name) => new Bookmark { Id = 3, Name = name, Time = TimeSpan.FromSeconds(1), TypeID = typeId, TakeId = takeId };

        Assert.Equal(Make(1, "Impact"), Make(2, "Impact"));
        Assert.Equal(Make(1, "Impact").GetHashCode(), Make(2, "Impact").GetHashCode());
        Assert.NotEqual(Make(1, "Impact"), Make(1, "Top"));
        // Two bookmarks that differ only in TakeId are equal and hash alike, so the set keeps one
        // of them.
        Assert.Single(new HashSet<Bookmark> { Make(1, "Impact"), Make(5, "Impact") });
    }

    [Fact]
    public void ApplicationVersion_PrintsRecordAndExport()
    {
        var text = new ApplicationVersion { Record = "5.1", Export = "5.2" }.ToString();
        // The expected text is a header line, then one indented line for Record and one for
        // Export, each ending in the platform newline.
        Assert.Equal($"Application version:{Environment.NewLine} - Record: 5.1{Environment.NewLine} - Export: 5.2{Environment.NewLine}", text);
    }
}

/// <summary>
/// Turning a point in the plane about a centre.
/// </summary>
public class Length2dRotationTests
{
    [Fact]
    public void RotateAround_TurnsTheOffsetFromTheCentreByTheAngle()
    {
        // The offset from the centre (1,1) to the point (2,1) is (1,0). Turned by 90 degrees it
        // becomes (0,1), and adding back the centre gives (1,2).
        var rotated = Length2d.FromMeters(2, 1).RotateAround(Length2d.FromMeters(1, 1), UnitsNet.Angle.FromDegrees(90));

        // The comparison uses nine decimal places, which absorbs the rounding error of the sine
        // and cosine of 90 degrees.
        Assert.Equal(1, rotated.X.Meters, 9);
        Assert.Equal(2, rotated.Y.Meters, 9);
    }
}

/// <summary>
/// The live joint trajectory that keeps its points in a memory cache for a fixed time.
/// </summary>
public class JointTrajectoryWithCacheTests
{
    [Fact]
    public void Disposing_through_the_base_trajectory_disposes_the_point_cache()
    {
        var cached = new JointTrajectoryWithCache(TimeSpan.FromMinutes(1));
        var published = new List<Line[]>();
        using var subscription = cached.GetTrajectoryObservable().Subscribe(published.Add);
        cached.AddPoint(new Point3D(1, 2, 3));
        // After one added point, the single line published last holds that one point.
        Assert.Single(published.Last().Single().Points);

        // Dispose is called through the base type, so it must still reach the cache.
        JointTrajectory trajectory = cached;
        trajectory.Dispose();

        // Disposing the cache drops its point, so the line published last is empty.
        Assert.Empty(published.Last().Single().Points);
    }
}
