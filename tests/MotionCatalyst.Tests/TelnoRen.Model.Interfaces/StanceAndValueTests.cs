/*
 * Exercises the stance samples of the interfaces layer and a few value helpers. StanceSampleForce
 * and StanceInfoPressure both take a left and a right foot centre; for the pressure sample these
 * come from each footprint's outline analysis. Both measure width as the X distance and depth as
 * left Y minus right Y, and map the depth to an orientation. PhaseStanceAnalysisResult pairs
 * bookmark phases with stance samples keyed by bookmark type ID, and answers which phase and which
 * stance a time falls in.
 */
using System.Collections.ObjectModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.Data;
using TelnoRen.Model.Interfaces.Analysis.DataViews.AngularMomentum;
using TelnoRen.Model.Interfaces.Analysis.FootPrints;
using TelnoRen.Model.Interfaces.Analysis.Stance;
using UnitsNet;
using Xunit;

namespace MotionCatalyst.Tests.ModelInterfaces;

/// <summary>
/// Stance measures from the two foot centres, and the phase each time falls in.
/// </summary>
public class StanceTests
{
    [Theory]
    [InlineData(0.10, StanceOrientation.Front)]
    [InlineData(0.02, StanceOrientation.Neutral)]
    public void ForceStance_WidthDepthAndOrientation(double depthMeters, StanceOrientation expected)
    {
        var left = Length2d.FromMeters(0.6, depthMeters);
        var right = Length2d.FromMeters(0, 0);

        // With the left foot at (0.6, depth) and the right at the origin, width is 0.6 m, depth
        // equals the input, and the centre is (0.3, depth / 2). A depth of 0.10 m maps to Front
        // and 0.02 m to Neutral.
        var stance = new StanceSampleForce(TimeSpan.Zero, left, right, isLeftHanded: false);

        Assert.Equal(0.6, stance.StanceWidth!.Value.Meters, 9);
        Assert.Equal(depthMeters, stance.StanceDepth!.Value.Meters, 9);
        Assert.Equal(expected, stance.Orientation);
        Assert.Equal(Length2d.FromMeters(0.3, depthMeters / 2), stance.Center);
    }

    [Fact]
    public void ForceStance_LeftHanded_SwapsTheFeet()
    {
        var a = Length2d.FromMeters(0.6, 0.1);
        var b = Length2d.FromMeters(0, 0);

        var right = new StanceSampleForce(TimeSpan.Zero, a, b, isLeftHanded: false);
        // With the left-handed flag set, the first centre becomes the right foot and the second
        // the left, yet width and depth must match the right-handed sample.
        var left = new StanceSampleForce(TimeSpan.Zero, a, b, isLeftHanded: true);

        Assert.Equal(a, left.RightFootCenter);
        Assert.Equal(b, left.LeftFootCenter);
        Assert.Equal(right.StanceWidth, left.StanceWidth);
        Assert.Equal(right.StanceDepth, left.StanceDepth);
    }

    [Fact]
    public void ForceStance_OneFoot_IsCentredOnIt_WithNoMeasures()
    {
        var foot = Length2d.FromMeters(0.2, 0.3);

        // A missing left foot still counts as valid: the centre falls on the one foot, width is
        // null and the orientation is NotAvailable.
        var stance = new StanceSampleForce(TimeSpan.Zero, null, foot, isLeftHanded: false);

        Assert.True(stance.IsValid);
        Assert.Equal(foot, stance.Center);
        Assert.Null(stance.StanceWidth);
        Assert.Equal(StanceOrientation.NotAvailable, stance.Orientation);
    }

    [Fact]
    public void PressureStance_MeasuresBetweenTheFootOutlines()
    {
        FootPrint Foot(double x, double y) => new() { OutlineAnalysis = new FootprintOutlineAnalysis { Center = Length2d.FromMeters(x, y) } };

        // Outline centres (0.5, 0.2) and (0.1, 0) give a width of 0.4 m, a depth of 0.2 m (Open)
        // and a centre of (0.3, 0.1).
        var stance = new StanceInfoPressure(TimeSpan.Zero, Foot(0.5, 0.2), Foot(0.1, 0), new PressureStats(), isLeftHanded: false);

        Assert.True(stance.IsValid);
        Assert.Equal(0.4, stance.StanceWidth!.Value.Meters, 9);
        Assert.Equal(0.2, stance.StanceDepth!.Value.Meters, 9);
        Assert.Equal(StanceOrientation.Open, stance.Orientation);
        Assert.Equal(Length2d.FromMeters(0.3, 0.1), stance.Center);

        // Unlike the one-foot force sample, a footprint without an outline analysis makes the
        // pressure stance invalid and leaves the width null.
        var oneFoot = new StanceInfoPressure(TimeSpan.Zero, Foot(0.5, 0.2), new FootPrint(), new PressureStats(), isLeftHanded: false);
        Assert.False(oneFoot.IsValid);
        Assert.Null(oneFoot.StanceWidth);
    }

    [Fact]
    public void PhaseStance_TimeFallsInTheLastPhaseStartedBeforeIt()
    {
        var golf = BookmarkPresets.Golf.GolfSwing3PointsPreset;
        var list = new BookmarkList(golf.StartOfTakeAway.Create(TimeSpan.FromSeconds(1)), golf.TopOfSwing.Create(TimeSpan.FromSeconds(2)));
        var topStance = new StanceSampleForce(TimeSpan.FromSeconds(2), Length2d.FromMeters(0.5, 0), Length2d.Zero, false);
        // Bookmarks sit at 1 s (start of take-away) and 2 s (top of swing). Only the top-of-swing
        // phase has a stance, keyed by its bookmark type ID.
        var result = new PhaseStanceAnalysisResult(list,
            new ReadOnlyDictionary<Guid, IStanceSample>(new Dictionary<Guid, IStanceSample> { [golf.TopOfSwing.TypeID] = topStance }));

        // Before the first bookmark counts as the first phase.
        var early = result.GetPhaseStanceForTime(TimeSpan.FromSeconds(0.2))!.Value;
        Assert.Equal(golf.StartOfTakeAway.TypeID, early.Phase.TypeID);
        Assert.Null(early.Stance);

        // 5 s lies after the last bookmark, so it falls in the top-of-swing phase and returns the
        // very same stance instance; the early time got a null stance because its phase has no
        // entry.
        var late = result.GetPhaseStanceForTime(TimeSpan.FromSeconds(5))!.Value;
        Assert.Equal(golf.TopOfSwing.TypeID, late.Phase.TypeID);
        Assert.Same(topStance, late.Stance);

        // A default bookmark list yields no phase at all, so the lookup returns null instead of a
        // pair.
        Assert.Null(new PhaseStanceAnalysisResult(default, new ReadOnlyDictionary<Guid, IStanceSample>(new Dictionary<Guid, IStanceSample>()))
            .GetPhaseStanceForTime(TimeSpan.FromSeconds(1)));
    }
}

/// <summary>
/// Unit and value helpers: force aggregates, angular acceleration units, result-type descriptions.
/// </summary>
public class ValueHelperTests
{
    [Fact]
    public void ForceMax_AndSum_OverASequence()
    {
        var forces = new[] { 2.0, 7.5, -3.0 };

        Assert.Equal(7.5, ForceExtensions.Max(forces, f => Force.FromNewtons(f)).Newtons);
        // Worked sum: 2 + 7.5 - 3 = 6.5 N; negative forces are summed as they are.
        Assert.Equal(6.5, ForceExtensions.Sum(forces, f => Force.FromNewtons(f)).Newtons, 9);
        Assert.Equal(Force.Zero, ForceExtensions.Sum(Array.Empty<double>(), f => Force.FromNewtons(f)));
        // Max over an empty sequence throws, while Sum over an empty one gives zero.
        Assert.Throws<InvalidOperationException>(() => ForceExtensions.Max(Array.Empty<Force>()));
    }

    [Fact]
    public void AngularAcceleration_GivesDegrees_AndNegates()
    {
        var a = AngularAcceleration.FromRadiansPerSecondSquared(Math.PI);

        // π rad/s² converts to 180 deg/s², and unary minus flips the sign.
        Assert.Equal(180, a.DegreesPerSecondSquared, 9);
        Assert.Equal(-180, (-a).DegreesPerSecondSquared, 9);
    }

    [Theory]
    [InlineData(AnalysisResultTypeEnum.CopBack, "Center of Pressure on Back Plate in Each Axis")]
    [InlineData(AnalysisResultTypeEnum.BrakingStartTime, "Braking Phase Start Timestamp")]
    public void ResultTypes_CarryTheirDisplayDescription(AnalysisResultTypeEnum type, string expected)
    {
        Assert.Equal(expected, type.GetDescription());
    }
}
