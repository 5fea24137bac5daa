/*
 * Builds a StrokeData for one shot ID from the latest Foresight messages, and separately computes
 * a ball flight path with the flight-equation library. GetStrokeData starts from empty launch and
 * landing records and runs five steps in a fixed order. Each message step changes nothing unless
 * its record's ShotID equals the requested one. Later steps overwrite fields set earlier, so
 * simulator shot-file values replace spin-message values, which replace shot-message values.
 * Trajectories from either source are cut at the first point below ground, and their first and
 * last points give carry and side.
 */
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.ForesightGC2.FlightEquationLib;
using static MelraLin.Collect.ForesightGC2.Sim.Receiver;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Math;

using MoreLinq;

using UnitsNet;

using BallPositionUsbDevice = MelraLin.Collect.ForesightGC2.Usb.ForesightUsbDeviceSdk.BallPosition;

using Log = MotionCatalyst.Logging.Log;

namespace MelraLin.Collect.ForesightGC2;

public static class ForesightDataHelper
{
	public static StrokeData GetStrokeData(
						 int shotId,
						 ShotData? lastShotData = null,
						 SpinData? lastSpinData = null,
						 HeadMeasurementData? lastHmtData = null,
						 IReadOnlyList<BallTrajectoryPoint>? ballTrajectory = null,
						 SimulatorShotFileData? lastSimulatorShotFileData = null)
	{
		// SpinAxisHorizontal starts at 90, and no step in this class changes it.
		var stroke = new StrokeData(
			new LaunchData
			{
				SpinAxisHorizontal = 90
			},
			null, // we don't have a measurement of the height at landing by Foresight
			new LandingDataFlatImpact(),
			new LandingDataTotal(),
			ballTrajectory,
			null);

		// Order matters: TryAddHmtData needs the ball speed set here to compute smash factor, and
		// the shot-file step runs last so its values replace measured ones and the trajectory
		// estimate.
		TryAddShotData(stroke, lastShotData, shotId);
		TryAddSpinData(stroke, lastSpinData, shotId);
		TryAddCarryAndSideFromBallTrajectory(stroke, ballTrajectory);
		TryAddHmtData(stroke, lastHmtData, shotId);
		TryAddSimulatorShotFileData(stroke, lastSimulatorShotFileData, shotId);

		return stroke;
	}

	/// <summary>
	/// Calculate carry distance and offline distance. 
	/// </summary>
	public static void GetCarryAndSideOrDefault(
		IReadOnlyList<BallTrajectoryPoint> ballFlightData,
		out double carry,
		out double side)
	{
		// A null list throws, but an empty one returns carry and side of 0.
		ArgumentNullException.ThrowIfNull(ballFlightData);

		carry = 0;
		side = 0;

		if (ballFlightData.Count == 0)
		{
			return;
		}

		BallTrajectoryPoint first = ballFlightData[0]; // starting position
		BallTrajectoryPoint last = ballFlightData[^1]; // ending position

		// Carry is the X change and side the Z change between the endpoints; e.g. first (X 0, Z 0)
		// and last (X 182, Z -4) give 182 and -4. A null endpoint leaves both 0.
		if (first is not null && last is not null)
		{
			carry = last.X - first.X;
			side = last.Z - first.Z;
		}
	}

	private static void TryAddCarryAndSideFromBallTrajectory(
				StrokeData stroke,
				IReadOnlyList<BallTrajectoryPoint>? ballTrajectory)
	{
		if (ballTrajectory is null || ballTrajectory.IsEmpty())
		{
			Log.Collect.Debug("No ball trajectory available.");
			return;
		}

		Log.Collect
						.Debug("Setting missing carry/offline by trajectory data.");

		GetCarryAndSideOrDefault(
			ballTrajectory,
			out double carry,
			out double side);

		// A value at or below 0, including an unset one, counts as missing, so only those are
		// filled from the trajectory.
		if (stroke.LandingFlatImpact.ForwardDistance.GetValueOrDefault() <= 0.0)
		{
			stroke.LandingFlatImpact.ForwardDistance = carry;
		}

		if (stroke.LandingFlatImpact.SideDistance.GetValueOrDefault() <= 0.0)
		{
			stroke.LandingFlatImpact.SideDistance = side;
		}
	}

	private static void TryAddHmtData(StrokeData stroke, HeadMeasurementData? lastHmtData, int shotId)
	{
		// A record from another shot is ignored, so values from an earlier swing do not enter this
		// stroke.
		if (lastHmtData is null || lastHmtData.ShotID != shotId)
		{
			Log.Collect.Debug("No HMT data available.");
			return;
		}

		HeadMeasurementData hmtData = lastHmtData;

		LaunchData launchData = stroke.LaunchData;

		// Club speed arrives in mph and is stored in m/s; e.g. 100 mph is 44.704 m/s, and with a
		// ball speed of 67 m/s the smash factor is about 1.50.
		double clubSpeedMs = Speed.FromMilesPerHour(hmtData.ClubSpeedMph).MetersPerSecond;

		if (launchData.BallSpeed.HasValue)
		{
			launchData.SmashFactor = launchData.BallSpeed / clubSpeedMs;
		}

		launchData.ClubSpeed = clubSpeedMs;
		launchData.AttackAngle = hmtData.VerticalPathDegrees;
		launchData.ClubPath = hmtData.HorizontalPathDegrees;
		launchData.FaceAngle = hmtData.FaceAngleDegrees;
		launchData.DynamicLoft = hmtData.EffectiveLoftDegrees;
	}

	private static void TryAddShotData(StrokeData stroke, ShotData? lastShotData, int shotId)
	{
		// Logged as a warning while the other steps log at debug level; without this record, ball
		// speed and launch angles stay unset.
		if (lastShotData is null || lastShotData.ShotID != shotId)
		{
			Log.Collect.Warn($"No shot data available for shot ID [{shotId}]."); 
			return;
		}

		LaunchData launchData = stroke.LaunchData;

		launchData.BallSpeed = lastShotData.SpeedMetersPerSecond;
		launchData.BallVerticalAngle = lastShotData.ElevationDegrees;
		launchData.BallHorizontalAngle = lastShotData.AzimuthDegrees;

		stroke.LaunchData.SpinRate = lastShotData.TotalSpinRpm;
		stroke.LaunchData.BackspinMagnitude = lastShotData.BackSpinRpm;
		stroke.LaunchData.SidespinMagnitude = lastShotData.SideSpinRpm;
	}

	private static void TryAddSimulatorShotFileData(
		StrokeData strokeData,
		SimulatorShotFileData? lastSimulatorShotFileData,
		int shotId)
	{
		// The shot-file record is a nullable struct, so its ShotID is read through Value after the
		// null check.
		if (lastSimulatorShotFileData is null || lastSimulatorShotFileData.Value.ShotID != shotId)
		{
			Log.Collect.Debug("No simulator shot file available.");
			return;
		}

		SimulatorShotFileData simulatorShotFileData = lastSimulatorShotFileData.Value;

		strokeData.LandingFlatImpact.ForwardDistance = simulatorShotFileData.Carry;
		strokeData.LandingFlatImpact.SideDistance = simulatorShotFileData.Offline;
		strokeData.LandingTotal.ForwardDistance = simulatorShotFileData.Totaldistance;

		var launchData = strokeData.LaunchData;
		launchData.SpinRate = simulatorShotFileData.TotalSpin;
		launchData.BackspinMagnitude = simulatorShotFileData.BackSpin;
		launchData.SidespinMagnitude = simulatorShotFileData.SideSpin;
		launchData.BallSpeed = simulatorShotFileData.BallSpeed;
		launchData.ClubSpeed = simulatorShotFileData.ClubHeadSpeed;
		launchData.BallVerticalAngle = simulatorShotFileData.LaunchAngle;

		launchData.BallHorizontalAngle = simulatorShotFileData.Azimuth;
		launchData.AttackAngle = simulatorShotFileData.VerticalPath;
		launchData.ClubPath = simulatorShotFileData.HorizontalPath;
		launchData.FaceAngle = simulatorShotFileData.FaceToTarget;
		launchData.DynamicLoft = simulatorShotFileData.Loft;
		launchData.BallVerticalAngle = simulatorShotFileData.LaunchAngle;
	}

	private static void TryAddSpinData(StrokeData stroke, SpinData? lastSpinData, int shotId)
	{
		if (lastSpinData is null || lastSpinData.ShotID != shotId)
		{
			Log.Collect.Debug("No spin data available.");
			return;
		}

		LaunchData launchData = stroke.LaunchData;

		// Side and back spin are always taken, but total spin only when positive, so a zero total
		// keeps the value from the shot message.
		launchData.SidespinMagnitude = lastSpinData.SideSpinRpm;
		launchData.BackspinMagnitude = lastSpinData.BackSpinRpm;
		if (lastSpinData.TotalSpinRpm > 0)
		{
			launchData.SpinRate = lastSpinData.TotalSpinRpm;
		}
	}

	public static IReadOnlyList<BallTrajectoryPoint> GetBallTrajectoryFromSimulatorData(
		ShotData pipeApiShotData,
		SpinData pipeApiSpinData,
		SimulatorShotFileData simFileData)
	{
		try
		{
			// GetTrajectory receives this 5000-slot buffer with its capacity in numPositions, and
			// carry by ref.
			BallPosition[] ballPositions = new BallPosition[5000];
			int numPositions = ballPositions.Length;

			BallTrajectoryInput trajectoryInput;

			// Shot-file data is used only when its ShotID matches the pipe shot; otherwise the
			// pipe shot and spin messages supply the inputs.
			if (simFileData.ShotID == pipeApiShotData.ShotID)
			{
				Log.Collect.Debug("Calculating based on simulator shot file API data.");
				trajectoryInput = GetBallTrajectoryInputForFileApiData(simFileData);
			}
			else
			{
				Log.Collect.Debug("Calculating based on simulator pipe API data.");
				trajectoryInput = GetBallTrajectoryInputForPipeApiData(pipeApiShotData, pipeApiSpinData);
			}

			float carry = trajectoryInput.CarryMeters;

			if (FlightEquationAPI.GetTrajectory(
				trajectoryInput.BallSpeedMps,
				trajectoryInput.ElevationDeg,
				trajectoryInput.AzimuthDeg,
				trajectoryInput.TotalSpinRpm,
				trajectoryInput.SpinAxisDeg,
				ref carry,
				ballPositions,
				ref numPositions))
			{
				// The whole buffer is passed on; trimming stops at the first point below ground.
				return GetBallTrajectoryUntilImpactFromForesightTrajectorySdk(ballPositions);
			}
		}
		catch (Exception e)
		{
			Log.Collect.Error(e, "Unexpected error.");
		}

		// A false result from GetTrajectory or any caught exception yields an empty list rather
		// than null.
		return Array.Empty<BallTrajectoryPoint>();
	}

	private static BallTrajectoryInput GetBallTrajectoryInputForPipeApiData(
		ShotData shotData,
		SpinData spinData)
	{
		double totalSpinRpm, spinAxisDeg;

		if (spinData.ShotID == shotData.ShotID)
		{
			// SpinData is more recent--> use it to override shot data
			totalSpinRpm = spinData.TotalSpinRpm;
			spinAxisDeg = GetSpinAxisDegForTrajectoryInput(spinData.SideSpinRpm, spinData.BackSpinRpm);
		}
		else
		{
			totalSpinRpm = shotData.TotalSpinRpm;
			spinAxisDeg = GetSpinAxisDegForTrajectoryInput(shotData.SideSpinRpm, shotData.BackSpinRpm);
		}

		// Pipe messages carry no carry distance, so default passes 0.
		return new BallTrajectoryInput(
			shotData.SpeedMetersPerSecond,
			shotData.ElevationDegrees,
			shotData.AzimuthDegrees,
			totalSpinRpm,
			spinAxisDeg,
			default);
	}

	private static BallTrajectoryInput GetBallTrajectoryInputForFileApiData(SimulatorShotFileData simFileData)
	{
		double spinAxis = GetSpinAxisDegForTrajectoryInput(simFileData.SideSpin, simFileData.BackSpin);

		return new BallTrajectoryInput(
			simFileData.BallSpeed,
			simFileData.LaunchAngle,
			simFileData.Azimuth,
			simFileData.TotalSpin,
			spinAxis,
			(float)simFileData.Carry);
	}

	private static double GetSpinAxisDegForTrajectoryInput(double sideSpin, double backSpin)
	{
		// Spin axis is the negated angle of side spin over back spin; e.g. side 500 and back 500
		// give 45 degrees, hence -45, and zero side spin with positive back spin gives 0.
		return -MathUtils.ToDegrees(Math.Atan2(sideSpin, backSpin));
	}

	/// <summary>
	/// TakeUntil yields points up to and including the first whose Y is below 0, and SkipLast drops
	/// that one; e.g. Y values 0, 3, 1, -0.2, -1 give 0, 3, 1. If no point goes below 0, the last
	/// point is still dropped.
	/// </summary>
	internal static List<BallTrajectoryPoint> GetBallTrajectoryUntilImpactFromDeviceSdk(
		IEnumerable<BallPositionUsbDevice> ballPositions)
	{
		return ballPositions
			.Select(p => new BallTrajectoryPoint(p.Time, p.Z, p.Y, p.X))
			.TakeUntil(p => p.Y < 0)
			.SkipLast(count: 1) // Does not include landing point
			.ToList();
	}

	/// <summary>
	/// Same trimming as the device-SDK version, applied to positions from the flight-equation
	/// library.
	/// </summary>
	private static List<BallTrajectoryPoint> GetBallTrajectoryUntilImpactFromForesightTrajectorySdk(
		IEnumerable<BallPosition> ballPositions)
	{
		return ballPositions
			.Select(p => new BallTrajectoryPoint(p.Time, p.Z, p.Y, p.X))
			.TakeUntil(p => p.Y < 0)
			.SkipLast(count: 1) // Does not include landing point
			.ToList();
	}

	/// <summary>
	/// Bundles the inputs to FlightEquationAPI.GetTrajectory; CarryMeters is a float to match the
	/// ref argument that call takes.
	/// </summary>
	private readonly struct BallTrajectoryInput
	{
		public readonly double AzimuthDeg;
		public readonly double BallSpeedMps;
		public readonly float CarryMeters;
		public readonly double ElevationDeg;
		public readonly double SpinAxisDeg;
		public readonly double TotalSpinRpm;

		public BallTrajectoryInput(double ballSpeedMps, double elevationDeg, double azimuthDeg, double totalSpinRpm, double spinAxisDeg, float carryMeters)
		{
			BallSpeedMps = ballSpeedMps;
			ElevationDeg = elevationDeg;
			AzimuthDeg = azimuthDeg;
			TotalSpinRpm = totalSpinRpm;
			SpinAxisDeg = spinAxisDeg;
			CarryMeters = carryMeters;
		}
	}
}
