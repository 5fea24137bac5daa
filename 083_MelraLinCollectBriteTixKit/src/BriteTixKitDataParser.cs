using EltaZa.LaunchMonitor;
using MelraLin.Collect.Core.LaunchMonitor;
using System.Collections.Generic;
using UnitsNet;
using UnitsNet.Units;

using SystemMath = System.Math;

namespace MelraLin.Collect.BriteTixKit;

/// <summary>
/// Parser for BriteTix Kit SDK data into StrokeData.
/// </summary>
public static class BriteTixKitDataParser
{
    /// <summary>
    /// Parses launch data from a BriteTix Shot.
    /// </summary>
    public static LaunchData ParseLaunchData(Shot shot)
    {
        // Speeds are converted to m/s first so the smash factor is a ratio of like units; 1 mph is
        // 0.44704 m/s, so 100 mph becomes 44.704 m/s.
        var clubSpeedMs = ConvertMphToMs(shot.ClubSpeed);
        var ballSpeedMs = ConvertMphToMs(shot.BallSpeed);

        // Prefer the calculated smash factor; fall back to the device value
        var smashFactor = CalculateSmashFactor(ballSpeedMs, clubSpeedMs) ?? SanitizeNullable(shot.SmashFactor);

        // SpinAxisHorizontal is fixed at 90 for every shot, and fields the device never reports
        // are set to null rather than zero so consumers can tell them apart from measured values.
        return new LaunchData
        {
            ClubSpeed = clubSpeedMs,
            BallSpeed = ballSpeedMs,
            SmashFactor = smashFactor,
            AttackAngle = SanitizeNullable(shot.AttackAngle),
            ClubPath = SanitizeNullable(shot.ClubPath),
            BallVerticalAngle = SanitizeNullable(shot.VerticalLaunchAngle),
            BallHorizontalAngle = SanitizeNullable(shot.HorizontalLaunchAngle),
            FaceAngle = SanitizeNullable(shot.FaceAngle),
            SpinRate = SanitizeNullable(shot.SpinRate),
            SpinAxisVertical = SanitizeNullable(shot.SpinAxis),
            SpinAxisHorizontal = 90,
            // BriteTix doesn't provide these fields
            DynamicLoft = null,
            SwingPlaneHorizontal = null,
            SwingPlaneVertical = null,
            DCOR = null,
            BackspinMagnitude = null,
            SidespinMagnitude = null,
            ImpactElevation = null
        };
    }

    /// <summary>
    /// Parses complete stroke data from a BriteTix Shot.
    /// </summary>
    public static StrokeData ParseStrokeData(Shot shot, PointCloud? pointCloud = null)
    {
        var launchData = ParseLaunchData(shot);

        // Convert distances from yards to meters
        var carryMeters = ConvertYardsToMeters(shot.CarryDistance);
        var totalMeters = ConvertYardsToMeters(shot.TotalDistance);
        var sideMeters = ConvertYardsToMeters(shot.Side);

        // A missing or invalid carry still produces a landing record at distance 0, with Valid
        // false so readers can ignore it.
        var landingFlat = new LandingDataFlatImpact
        {
            ForwardDistance = carryMeters ?? 0,
            SideDistance = sideMeters ?? 0,
            Valid = carryMeters.HasValue
        };

        // Total distance is checked for Valid on its own, so a shot can have a valid carry and an
        // invalid total, or the other way round.
        var landingTotal = new LandingDataTotal
        {
            ForwardDistance = totalMeters ?? 0,
            SideDistance = ConvertYardsToMeters(shot.SideTotal) ?? 0,
            Valid = totalMeters.HasValue
        };

        // Without a point cloud the stroke has no trajectory, rather than an empty list.
        var trajectory = ParseBallTrajectory(pointCloud);

        return new StrokeData(
            launchData,
            (LandingDataLastMeasured?)null,
            landingFlat,
            landingTotal,
            trajectory,
            (IReadOnlyList<ClubTrajectoryPoint>?)null
        );
    }

    /// <summary>
    /// Converts the SDK point format to domain trajectory points.
    /// Both formats use the same coordinate system (meters, +X right, +Y up, +Z forward).
    /// </summary>
    private static List<BallTrajectoryPoint>? ParseBallTrajectory(PointCloud? pointCloud)
    {
        // A null cloud, a null point list and an empty list all map to null, so callers only ever
        // see null or at least one point.
        if (pointCloud?.Points == null || pointCloud.Points.Count == 0)
        {
            return null;
        }

        var points = new List<BallTrajectoryPoint>(pointCloud.Points.Count);
        foreach (var p in pointCloud.Points)
        {
            // Values are copied as they are, with no axis or unit change, since both formats use
            // meters with +X right, +Y up, +Z forward.
            points.Add(new BallTrajectoryPoint(p.Offset, p.X, p.Y, p.Z));
        }

        return points;
    }

    /// <summary>
    /// Parses launch data from saved BriteTixKitShotData.
    /// </summary>
    public static LaunchData ParseLaunchDataFromRecording(BriteTixKitShotData data)
    {
        // This mirrors ParseLaunchData, so live shots and replayed recordings give the same
        // LaunchData for the same inputs.
        var clubSpeedMs = ConvertMphToMs(data.ClubSpeed);
        var ballSpeedMs = ConvertMphToMs(data.BallSpeed);
        var smashFactor = CalculateSmashFactor(ballSpeedMs, clubSpeedMs) ?? SanitizeNullable(data.SmashFactor);

        return new LaunchData
        {
            ClubSpeed = clubSpeedMs,
            BallSpeed = ballSpeedMs,
            SmashFactor = smashFactor,
            AttackAngle = SanitizeNullable(data.AttackAngle),
            ClubPath = SanitizeNullable(data.ClubPath),
            BallVerticalAngle = SanitizeNullable(data.LaunchAngle),
            BallHorizontalAngle = SanitizeNullable(data.LaunchDirection),
            FaceAngle = SanitizeNullable(data.FaceAngle),
            SpinRate = SanitizeNullable(data.SpinRate),
            SpinAxisVertical = SanitizeNullable(data.SpinAxis),
            SpinAxisHorizontal = 90,
            DynamicLoft = null,
            SwingPlaneHorizontal = null,
            SwingPlaneVertical = null,
            DCOR = null,
            BackspinMagnitude = null,
            SidespinMagnitude = null,
            ImpactElevation = null
        };
    }

    /// <summary>
    /// Parses complete stroke data from saved BriteTixKitShotData (recording replay).
    /// </summary>
    public static StrokeData ParseStrokeDataFromRecording(BriteTixKitShotData data, bool includeTrajectory)
    {
        var launchData = ParseLaunchDataFromRecording(data);

        // Convert distances from yards to meters
        var carryMeters = ConvertYardsToMeters(data.CarryDistance);
        var totalMeters = ConvertYardsToMeters(data.TotalDistance);
        var sideMeters = ConvertYardsToMeters(data.Side);

        var landingFlat = new LandingDataFlatImpact
        {
            ForwardDistance = carryMeters ?? 0,
            SideDistance = sideMeters ?? 0,
            Valid = carryMeters.HasValue
        };

        var landingTotal = new LandingDataTotal
        {
            ForwardDistance = totalMeters ?? 0,
            SideDistance = ConvertYardsToMeters(data.SideTotal) ?? 0,
            Valid = totalMeters.HasValue
        };

        // Replay can leave out the trajectory even when the recording holds one.
        IReadOnlyList<BallTrajectoryPoint>? trajectory = null;
        if (includeTrajectory)
        {
            trajectory = ParseBallTrajectoryFromRecording(data.Trajectory);
        }

        return new StrokeData(
            launchData,
            (LandingDataLastMeasured?)null,
            landingFlat,
            landingTotal,
            trajectory,
            (IReadOnlyList<ClubTrajectoryPoint>?)null
        );
    }

    /// <summary>
    /// Parses trajectory points from saved BriteTixKitShotData.
    /// </summary>
    public static IReadOnlyList<BallTrajectoryPoint>? ParseBallTrajectoryFromRecording(List<BriteTixKitShotData.TrajectoryPoint>? points)
    {
        if (points == null || points.Count == 0)
        {
            return null;
        }

        var result = new List<BallTrajectoryPoint>(points.Count);
        foreach (var p in points)
        {
            result.Add(new BallTrajectoryPoint(p.Offset, p.X, p.Y, p.Z));
        }

        return result;
    }

    /// <summary>
    /// Converts miles per hour to meters per second using UnitsNet.
    /// Returns null when the source value is null or not a valid number.
    /// </summary>
    private static double? ConvertMphToMs(double? mph)
    {
        if (!mph.HasValue)
        {
            return null;
        }

        // A value the sanitizer rejects becomes NaN here, so both a null result and a NaN result
        // return null.
        double? sanitized = LaunchMonitorDataSanitizer.Sanitize(mph.Value);
        double clean = sanitized ?? double.NaN;
        if (double.IsNaN(clean))
        {
            return null;
        }

        // Conversion happens only after sanitizing, so NaN never reaches UnitsNet.
        return Speed.FromMilesPerHour(clean).MetersPerSecond;
    }

    /// <summary>
    /// Converts yards to meters using UnitsNet.
    /// Returns null when the source value is null or not a valid number.
    /// </summary>
    private static double? ConvertYardsToMeters(double? yards)
    {
        if (!yards.HasValue)
        {
            return null;
        }

        double? sanitized = LaunchMonitorDataSanitizer.Sanitize(yards.Value);
        double clean = sanitized ?? double.NaN;
        if (double.IsNaN(clean))
        {
            return null;
        }

        // 1 yard is 0.9144 m, so a 200-yard carry becomes 182.88 m.
        return Length.FromYards(clean).Meters;
    }

    /// <summary>
    /// Sanitizes a nullable double, returning null if the value is null or invalid.
    /// </summary>
    private static double? SanitizeNullable(double? value)
    {
        if (!value.HasValue)
        {
            return null;
        }

        return LaunchMonitorDataSanitizer.Sanitize(value.Value);
    }

    /// <summary>
    /// Calculates smash factor (ball speed / club speed).
    /// Returns null if either value is null or invalid.
    /// </summary>
    private static double? CalculateSmashFactor(double? ballSpeedMs, double? clubSpeedMs)
    {
        // A zero or negative club speed returns null instead of dividing by it, so the caller
        // falls back to the device value.
        if (!ballSpeedMs.HasValue || !clubSpeedMs.HasValue || clubSpeedMs.Value <= 0)
        {
            return null;
        }

        return ballSpeedMs.Value / clubSpeedMs.Value;
    }
}
