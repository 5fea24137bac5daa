/*
 * Turns one SkyTrak shot reading into ball-flight, launch and stroke records. Calculate checks the
 * reading's confidences, converts speed and spin, and runs the shared CBallFlightManager to get a
 * trajectory plus club values. These are packed into a FlightModelResults. The extension methods
 * then map the raw reading and those results to LaunchData and StrokeData, so Calculate runs first
 * and its result is passed in.
 */
using System.Linq;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Utils.Extensions.DoubleExtensions;
using MoreLinq;
using SkyTrak.FlightModel;
using UnitsNet;
using UnitsNet.Units;

namespace MelraLin.Collect.LaunchMonitor.SkyTrak
{
	public static class FlightModel
	{
		public static FlightModelResults Calculate(
			SdkWrapper.STSWShotParamsType shotParameters,
			bool activeStudentIsLeftHanded)
		{
			// Throws only when all four confidences are zero or below; if any one is positive, the
			// calculation goes ahead with whatever values the reading holds.
			if (shotParameters.speedParams.totalSpeedConfidence <= 0
				&& shotParameters.speedParams.launchAngleConfidence <= 0
				&& shotParameters.spinParams.measurementConfidence <= 0
				&& shotParameters.speedParams.horizontalAngleConfidence <= 0)
			{
				throw new MelraLin.MotionCatalyst.DomainModel.Collect.LaunchMonitor.InsufficientLaunchMonitorDataException(
					"FlightModel.Calculate: Missing one or more required values to calculate the flight model for SkyTrak. The confidence of the following values are (0 == missing value): " +
					string.Format("\nTotal speed: {0}", shotParameters.speedParams.totalSpeedConfidence) +
					string.Format("\nLaunch Angle: {0}", shotParameters.speedParams.launchAngleConfidence) +
					string.Format("\nSpin measurements: {0}", shotParameters.spinParams.measurementConfidence) +
					string.Format("\nHorizontal Angle (Side Angle): {0}", shotParameters.speedParams.horizontalAngleConfidence));
			}

			// The raw speed is read as meters per second and is handed to the flight manager in
			// miles per hour.
			var totalTargetSpeed = Speed.FromMetersPerSecond(shotParameters.speedParams.totalSpeed);
			var launchAngle = Angle.FromDegrees(shotParameters.speedParams.launchAngle);
			var horizontalAngle = Angle.FromDegrees(shotParameters.speedParams.horizontalAngle);
			var totalSpin = RotationalSpeed.FromRevolutionsPerMinute(shotParameters.spinParams.backSpin);
			var sideSpin = RotationalSpeed.FromRevolutionsPerMinute(shotParameters.spinParams.sideSpin);

			// The club values below are read from this same instance after both calculations have
			// run on it.
			var flightManager = CBallFlightManager.GetInstance();

			// Backspin is negated for both calls, while sidespin is passed unchanged here but
			// negated in the trajectory call below.
			flightManager.CalculateCollision(
				targetSpeedMph: totalTargetSpeed.MilesPerHour,
				launchAngleDegrees: launchAngle.Degrees,
				horizOffsetDegrees: horizontalAngle.Degrees,
				backspinRPM: -totalSpin.RevolutionsPerMinute,
				sidespinRPM: sideSpin.RevolutionsPerMinute);

			// Constructor arguments are evaluated left to right, so CalculateFlightTrajectory runs
			// before any club or DescentAngle property is read.
			var flightModelResults =
				new FlightModelResults(
					flightManager.CalculateFlightTrajectory(
						totalTargetSpeed.MilesPerHour, launchAngle.Degrees, -totalSpin.RevolutionsPerMinute, -sideSpin.RevolutionsPerMinute,
						horizontalAngle.Degrees, activeStudentIsLeftHanded, null),
					flightManager.ClubAngleOfAttack,
					flightManager.ClubAngleOfFace,
					flightManager.ClubAngleOfPath,
					flightManager.ClubEffectiveLoft,
					flightManager.ClubSpeedMPH,
					flightManager.DescentAngle);

			return flightModelResults;
		}
	}

	/// <summary>
	/// Read-only snapshot of one flight calculation, with every value set once by the constructor;
	/// club speed is in miles per hour.
	/// </summary>
	public class FlightModelResults
	{
		public FlightModelResults(FlightTrajectory flightTrajectory,
			double clubAngleOfAttack,
			double clubAngleOfFace,
			double clubAngleOfPath,
			double clubEffectiveLoft,
			double clubSpeedMph,
			double descentAngle)
		{
			Trajectory = flightTrajectory;
			ClubAngleOfAttack = clubAngleOfAttack;
			ClubAngleOfFace = clubAngleOfFace;
			ClubAngleOfPath = clubAngleOfPath;
			ClubEffectiveLoft = clubEffectiveLoft;
			ClubSpeedMph = clubSpeedMph;
			DescentAngle = descentAngle;
		}

		public double ClubAngleOfAttack { get; }
		public double ClubAngleOfFace { get; }
		public double ClubAngleOfPath { get; }
		public double ClubEffectiveLoft { get; }
		public double ClubSpeedMph { get; }
		public double DescentAngle { get; }
		public FlightTrajectory Trajectory { get; }
	}

	public static class ShotParamsTypeExtensionMethods
	{
		/// <summary>
		/// Copies each measured group only when its confidence is positive; otherwise the spin
		/// fields and angles keep the new LaunchData's defaults.
		/// </summary>
		public static LaunchData ToLaunchData(this SdkWrapper.STSWShotParamsType shotParameters, FlightModelResults results)
		{
			var launchData = new MelraLin.Collect.Core.LaunchMonitor.LaunchData();

			// SkyTrak spin convention is negative for backspin (that is, top spin is positive -- which is strange)
			// Require that spinParams are available to provide the following values:
			if (shotParameters.spinParams.measurementConfidence > 0)
			{
				launchData.SpinRate = shotParameters.spinParams.totalSpin;
				launchData.SpinAxisHorizontal = shotParameters.spinParams.spinAxis;
				launchData.SidespinMagnitude = shotParameters.spinParams.sideSpin;
				launchData.BackspinMagnitude = -shotParameters.spinParams.backSpin;
			}

			// Unlike the angles, ball speed is always assigned, falling back to 0, so the smash
			// factor below always gets a ball speed.
			if (shotParameters.speedParams.totalSpeedConfidence > 0)
			{
				launchData.BallSpeed = shotParameters.speedParams.totalSpeed;
			}
			else
			{
				launchData.BallSpeed = 0;
			}

			if (shotParameters.speedParams.horizontalAngleConfidence > 0)
			{
				launchData.BallHorizontalAngle = shotParameters.speedParams.horizontalAngle;
			}

			if (shotParameters.speedParams.launchAngleConfidence > 0)
			{
				launchData.BallVerticalAngle = shotParameters.speedParams.launchAngle;
			}

			// Converted to meters per second to match BallSpeed; for example, 100 mph becomes
			// about 44.7 m/s.
			launchData.ClubSpeed = Speed.FromMilesPerHour(results.ClubSpeedMph).MetersPerSecond;

			// SkyTrak defines the smash factor as the the ratio between ball speed and club speed
			launchData.SmashFactor = CalculateSmashFactor(launchData.BallSpeed, launchData.ClubSpeed);

			return launchData;
		}

		public static StrokeData ToStrokeData(this SdkWrapper.STSWShotParamsType shotParameters, FlightModelResults results, LaunchData launchData)
		{
			// Keeps only the first FirstBounceFrame points, the flight up to the first bounce; a
			// frame count of 0 gives an empty list.
			var ballTrajectoryPoints = results.Trajectory.Points.Take(results.Trajectory.FirstBounceFrame).Select(flightPoint => flightPoint.ToBallTrajectoryPoint()).ToList();

			var hasData = (shotParameters.status == SdkWrapper.STSWShotStatusType.STSW_SHOT_ST_VALID);

			// With no positive flight duration, the time of the last kept point is used, which
			// needs that list to be non-empty; the angle and ball speed become null at zero
			// confidence.
			var flatImpact = new LandingDataFlatImpact(
				hasData,
				shotParameters.speedFlightParams.flightDuration > 0 ? shotParameters.speedFlightParams.flightDuration : ballTrajectoryPoints.Last().Time,
				shotParameters.speedFlightParams.carry,
				shotParameters.speedFlightParams.side,
				shotParameters.speedParams.horizontalAngleConfidence > 0 ? shotParameters.speedParams.horizontalAngle : new double?(),
				null,
				shotParameters.speedParams.totalSpeedConfidence > 0 ? shotParameters.speedParams.totalSpeed : new double?());

			// Only launch, flat-impact and ball trajectory data are filled; the second and last
			// arguments are null and the total landing is a default object.
			return new StrokeData(
				launchData,
				null,
				flatImpact,
				new LandingDataTotal(),
				ballTrajectoryPoints,
				null);
		}

		/// <summary>
		/// Returns null if either speed is missing; otherwise returns ball speed over club speed,
		/// clamped to 0..100, so 60 m/s over 40 m/s gives 1.5.
		/// </summary>
		private static double? CalculateSmashFactor(double? ballSpeed, double? clubSpeed)
		{
			if (!ballSpeed.HasValue || !clubSpeed.HasValue) return null;

			// NOTE: Constraining within the range of 0 to 100.0 which is probably over the top ratio for the smash factor.
			// See: https://en.wikipedia.org/wiki/Smash_factor#Approaching_maximum_efficiency_in_collisions

			return ((double)ballSpeed / (double)clubSpeed).Clamp(0.0, 100.0);
		}
	}
}
