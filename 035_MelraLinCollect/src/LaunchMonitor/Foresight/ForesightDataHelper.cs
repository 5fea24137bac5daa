/*
 * Builds one StrokeData for a given shot ID by merging the latest shot, spin, head-measurement and
 * simulator-file records, and computes ball trajectories through the flight-equation library.
 * GetStrokeData applies the sources in a fixed order, so later steps overwrite fields set by
 * earlier ones; each source is skipped unless its ShotID equals the requested one.
 * Trajectory-derived carry and side only fill landing values that are still non-positive. Points
 * from either SDK are mapped into BallTrajectoryPoint and cut off before the first point whose Y
 * drops below zero.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.LaunchMonitor.Foresight.FlightEquationLib;
using MelraLin.Collect.LaunchMonitor.Foresight.Usb;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Math;
using MelraLin.Utils.Matrix;
using JetBrains.Annotations;
using TelnoRen.Services.Logging;
using UnitsNet;
using static MelraLin.Collect.LaunchMonitor.Foresight.Sim.ForesightClientSim;
using static MoreLinq.Extensions.TakeUntilExtension;

namespace MelraLin.Collect.LaunchMonitor.Foresight;

public static class ForesightDataHelper
{
    public static StrokeData GetStrokeData(
        int shotId,
        [CanBeNull] ShotData lastShotData = null,
        [CanBeNull] SpinData lastSpinData = null,
        [CanBeNull] HeadMeasurementData lastHmtData = null,
        [CanBeNull] [ItemCanBeNull] IList<BallTrajectoryPoint> ballTrajectory = null,
        SimulatorShotFileData? lastSimulatorShotFileData = null)
    {
        // The horizontal spin axis starts at 90 and none of the steps below change it.
        var strokeData = new StrokeData(
            new() { SpinAxisHorizontal = 90 },
            null,
            new(),
            new(),
            ballTrajectory);

        TryAddShotData(strokeData, lastShotData, shotId);

        TryAddSpinData(strokeData, lastSpinData, shotId);

        // The trajectory step runs before the simulator-file step. A matching simulator file
        // therefore always replaces carry and side, and trajectory values remain only when no such
        // file exists.
        TryAddCarryAndSideFromBallTrajectory(strokeData, ballTrajectory);

        TryAddHmtData(strokeData, lastHmtData, shotId);

        TryAddSimulatorShotFileData(strokeData, lastSimulatorShotFileData, shotId);

        return strokeData;
    }

    /// <summary>
    /// Carry is the X difference and side the Z difference between the first and last points. For
    /// example, first (X 0.5, Z 0) and last (X 180.5, Z -4) give carry 180 and side -4. A null
    /// collection throws; an empty one, or a null first or last element, leaves both at 0.
    /// </summary>
    public static void GetCarryAndSideOrDefault(ICollection<BallTrajectoryPoint> ballFlightData, out double carry, out double side)
    {
        if (ballFlightData is null)
        {
            throw new ArgumentNullException(nameof(ballFlightData));
        }

        carry = 0;
        side = 0;

        if (ballFlightData.Count == 0)
        {
            return;
        }

        var first = ballFlightData.First();
        var last = ballFlightData.Last();

        if (first is not null && last is not null)
        {
            carry = last.X - first.X;
            side = last.Z - first.Z;
        }
    }

    private static void TryAddCarryAndSideFromBallTrajectory(StrokeData stroke, IList<BallTrajectoryPoint>? ballTrajectory)
    {
        if (ballTrajectory is null || ballTrajectory.IsEmpty())
        {
            Log.Collect.Debug("No ball trajectory available.");
            return;
        }

        Log.Collect.Debug("Setting missing carry/offline by trajectory data.");
        GetCarryAndSideOrDefault(ballTrajectory, out var carry, out var side);

        // GetValueOrDefault makes null, zero and negative values all count as missing. A negative
        // side distance is therefore replaced as well.
        if (stroke.LandingFlatImpact.ForwardDistance.GetValueOrDefault() <= 0)
        {
            stroke.LandingFlatImpact.ForwardDistance = carry;
        }

        if (stroke.LandingFlatImpact.SideDistance.GetValueOrDefault() <= 0)
        {
            stroke.LandingFlatImpact.SideDistance = side;
        }
    }

    private static void TryAddHmtData(
        StrokeData stroke,
        HeadMeasurementData? lastHmtData,
        int shotId)
    {
        if (lastHmtData is null || lastHmtData.ShotID != shotId)
        {
            Log.Collect.Debug("No HMT data available.");
            return;
        }

        var hmtData = lastHmtData;

        var launchData = stroke.LaunchData;

        // The device reports club speed in mph, while ball speed is stored in m/s, so the club
        // speed is converted before the ratio. For example, 100 mph is 44.704 m/s, and a ball
        // speed of 67 m/s gives a smash factor of about 1.50.
        var clubSpeedMetersPerSecond = Speed.FromMilesPerHour(hmtData.ClubSpeedMph).MetersPerSecond;

        // The smash factor uses whatever ball speed shot data has set by now. The simulator-file
        // step later replaces ball speed and club speed but does not recompute this ratio.
        if (launchData.BallSpeed is not null)
        {
            launchData.SmashFactor = launchData.BallSpeed / clubSpeedMetersPerSecond;
        }

        launchData.ClubSpeed = clubSpeedMetersPerSecond;
        launchData.AttackAngle = hmtData.VerticalPathDegrees;
        launchData.ClubPath = hmtData.HorizontalPathDegrees;
        launchData.FaceAngle = hmtData.FaceAngleDegrees;
        launchData.DynamicLoft = hmtData.EffectiveLoftDegrees;
    }

    private static void TryAddShotData(StrokeData stroke, ShotData? lastShotData, int shotId)
    {
        // Missing shot data is logged as a warning, while the other missing sources are logged
        // only at debug level.
        if (lastShotData is null || lastShotData.ShotID != shotId)
        {
            Log.Collect.Warn($"No shot data available for shot ID [{shotId}].");
            return;
        }

        var launchData = stroke.LaunchData;
        launchData.BallSpeed = lastShotData.SpeedMetersPerSecond;
        launchData.BallVerticalAngle = lastShotData.ElevationDegrees;
        launchData.BallHorizontalAngle = lastShotData.AzimuthDegrees;
        // These spin values can be overwritten afterwards by spin data and then by the simulator
        // file.
        stroke.LaunchData.SpinRate = lastShotData.TotalSpinRpm;
        stroke.LaunchData.BackspinMagnitude = lastShotData.BackSpinRpm;
        stroke.LaunchData.SidespinMagnitude = lastShotData.SideSpinRpm;
    }

    private static void TryAddSimulatorShotFileData(StrokeData strokeData, SimulatorShotFileData? lastSimulatorShotFileData, int shotId)
    {
        // The pattern binds simFileData only when a value is present, so a null and a mismatched
        // shot ID both end here.
        if (lastSimulatorShotFileData is not { } simFileData || simFileData.ShotID != shotId)
        {
            Log.Collect.Debug("No simulator shot file available.");
            return;
        }

        var landingFlat = strokeData.LandingFlatImpact;
        // Unlike the trajectory step, these landing values are assigned unconditionally.
        landingFlat.ForwardDistance = simFileData.Carry;
        landingFlat.SideDistance = simFileData.Offline;

        var landingTotal = strokeData.LandingTotal;
        landingTotal.ForwardDistance = simFileData.Totaldistance;

        var launchData = strokeData.LaunchData;
        launchData.SpinRate = simFileData.TotalSpin;
        launchData.BackspinMagnitude = simFileData.BackSpin;
        launchData.SidespinMagnitude = simFileData.SideSpin;
        launchData.BallSpeed = simFileData.BallSpeed;
        launchData.ClubSpeed = simFileData.ClubHeadSpeed;
        launchData.BallVerticalAngle = simFileData.LaunchAngle;
        launchData.BallHorizontalAngle = simFileData.Azimuth;
        launchData.AttackAngle = simFileData.VerticalPath;
        launchData.ClubPath = simFileData.HorizontalPath;
        launchData.FaceAngle = simFileData.FaceToTarget;
        launchData.DynamicLoft = simFileData.Loft;

        // Prefer simulator API value
        launchData.BallVerticalAngle = simFileData.LaunchAngle;
    }

    private static void TryAddSpinData(
        StrokeData stroke,
        SpinData? lastSpinData,
        int shotId)
    {
        if (lastSpinData is null || lastSpinData.ShotID != shotId)
        {
            Log.Collect.Debug("No spin data available.");
            return;
        }

        var launchData = stroke.LaunchData;
        launchData.SidespinMagnitude = lastSpinData.SideSpinRpm;
        launchData.BackspinMagnitude = lastSpinData.BackSpinRpm;

        // Side and back spin are always taken from spin data. Total spin replaces the shot-data
        // value only when it is positive, so a zero reading keeps the earlier figure.
        if (lastSpinData.TotalSpinRpm > 0)
        {
            launchData.SpinRate = lastSpinData.TotalSpinRpm;
        }
    }

    /// <summary>
    /// Simulator-file data drives the calculation when its ShotID matches the pipe shot data;
    /// otherwise the pipe shot and spin data are used. A false return from GetTrajectory, or any
    /// exception (which is logged), yields an empty list.
    /// </summary>
    public static List<BallTrajectoryPoint> GetBallTrajectoryFromSimulatorData(
        ShotData pipeApiShotData,
        SpinData pipeApiSpinData,
        SimulatorShotFileData simFileData)
    {
        try
        {
            // The library fills this fixed 5000-slot buffer. Its capacity goes in through
            // ballPositionCount by reference.
            var ballPositions = new FlightEquationLib.BallPosition[5000];
            var ballPositionCount = ballPositions.Length;

            BallTrajectoryInput trajInput;

            if (simFileData.ShotID == pipeApiShotData.ShotID)
            {
                Log.Collect.Debug("Calculating based on simulator shot file API data.");
                trajInput = GetBallTrajectoryInputForFileApiData(simFileData);
            }
            else
            {
                Log.Collect.Debug("Calculating based on simulator pipe API data.");
                trajInput = GetBallTrajectoryInputForPipeApiData(pipeApiShotData, pipeApiSpinData);
            }

            // Carry is passed by reference. It holds the file's carry for file data and 0 for pipe
            // data.
            var carry = trajInput.CarryMeters;

            if (FlightEquationAPI.GetTrajectory(
                    trajInput.BallSpeedMps,
                    trajInput.ElevationDeg,
                    trajInput.AzimuthDeg,
                    trajInput.TotalSpinRpm,
                    trajInput.SpinAxisDeg,
                    ref carry,
                    ballPositions, // 3D ball position [z, y, x] in meters
                    ref ballPositionCount))
            {
                return GetBallTrajectoryUntilImpactFromForesightTrajectorySdk(ballPositions);
            }
        }
        catch (Exception ex)
        {
            Log.Collect.Error(ex, "Unexpected error.");
        }

        return [];
    }

    private static BallTrajectoryInput GetBallTrajectoryInputForPipeApiData(ShotData shotData, SpinData spinData)
    {
        double totalSpin;
        double spinAxis;

        // Spin data is used when it belongs to the same shot, because it is a separate record;
        // otherwise the spin fields embedded in the shot data are used.
        if (spinData.ShotID == shotData.ShotID)
        {
            totalSpin = spinData.TotalSpinRpm;
            spinAxis = GetSpinAxisDegForTrajectoryInput(spinData.SideSpinRpm, spinData.BackSpinRpm);
        }
        else
        {
            totalSpin = shotData.TotalSpinRpm;
            spinAxis = GetSpinAxisDegForTrajectoryInput(shotData.SideSpinRpm, shotData.BackSpinRpm);
        }

        return new BallTrajectoryInput(
            shotData.SpeedMetersPerSecond,
            shotData.ElevationDegrees,
            shotData.AzimuthDegrees,
            totalSpin,
            spinAxis,
            carryMeters: 0.0f);
    }

    private static BallTrajectoryInput GetBallTrajectoryInputForFileApiData(SimulatorShotFileData simFileData)
    {
        var spinAxisDeg = GetSpinAxisDegForTrajectoryInput(simFileData.SideSpin, simFileData.BackSpin);

        return new BallTrajectoryInput(
            simFileData.BallSpeed,
            simFileData.LaunchAngle,
            simFileData.Azimuth,
            simFileData.TotalSpin,
            spinAxisDeg,
            (float)simFileData.Carry);
    }

    private static double GetSpinAxisDegForTrajectoryInput(
        double sideSpin,
        double backSpin)
    {
        // The axis is the negated angle of the side-spin versus back-spin vector. For example,
        // side 500 rpm with back 2500 rpm gives atan2 of about 11.31 degrees, so the axis is
        // -11.31. Zero side spin gives 0.
        var spinAxisDeg = -Math.Atan2(sideSpin, backSpin).ToDegrees();
        return spinAxisDeg;
    }

    [SuppressMessage("ReSharper", "UnusedType.Local")]
    private readonly struct BallTrajectoryInput(
        double ballSpeedMps,
        double elevationDeg,
        double azimuthDeg,
        double totalSpinRpm,
        double spinAxisDeg,
        float carryMeters)
    {
        public readonly double BallSpeedMps = ballSpeedMps;
        public readonly double ElevationDeg = elevationDeg;
        public readonly double AzimuthDeg = azimuthDeg;
        public readonly double TotalSpinRpm = totalSpinRpm;
        public readonly double SpinAxisDeg = spinAxisDeg;
        public readonly float CarryMeters = carryMeters;
    }

    /// <summary>
    /// Each SDK position becomes a BallTrajectoryPoint built from Time, Z, Y, X in that order.
    /// TakeUntil keeps points up to and including the first one with Y below zero, and SkipLast(1)
    /// then drops that point. For example, Y values 0, 6, 3, -0.2, -1 yield the first three. If no
    /// point goes below zero, the final point is dropped instead.
    /// </summary>
    internal static List<BallTrajectoryPoint> GetBallTrajectoryUntilImpactFromDeviceSdk(
        IEnumerable<Usb.ForesightUsbDeviceSdk.BallPosition> ballPositions)
    {
        return ballPositions
            .Select(p => new BallTrajectoryPoint(p.Time, p.Z, p.Y, p.X))
            .TakeUntil(p => p.Y < 0)
            .SkipLast(1)
            .ToList();
    }

    /// <summary>
    /// Uses the same mapping and cut-off as the device SDK variant, applied to the library's
    /// buffer, which is read from its start.
    /// </summary>
    private static List<BallTrajectoryPoint> GetBallTrajectoryUntilImpactFromForesightTrajectorySdk(
        IEnumerable<FlightEquationLib.BallPosition> ballPositions)
    {
        return ballPositions
            .Select(p => new BallTrajectoryPoint(p.Time, p.Z, p.Y, p.X))
            .TakeUntil(p => p.Y < 0)
            .SkipLast(1)
            .ToList();
    }
}
