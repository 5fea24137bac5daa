/*
 * Turns one SkyTrak shot report into a ball-flight trajectory and derived club values using the
 * SkyTrak flight model library, after rejecting shots with no confident measurements;
 * FlightModelResults carries the output.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect.LaunchMonitor;
using MelraLin.Collect.SkyTrak.SdkWrapper;
using SkyTrak.FlightModel;
using UnitsNet;

namespace MelraLin.Collect.SkyTrak;

public static class FlightModel
{
    /// <exception cref="InsufficientLaunchMonitorDataException"> </exception>
    public static FlightModelResults Calculate(STSWShotParamsType shotParameters, bool activeStudentIsLeftHanded)
    {
        // Confidence values will be zero if they weren't in the SDK dictionary. TotalSpeed will be the only value not missable
        if ((shotParameters.speedParams.totalSpeedConfidence <= 0) &&
            (shotParameters.speedParams.launchAngleConfidence <= 0) &&
            (shotParameters.spinParams.measurementConfidence <= 0) &&
            (shotParameters.speedParams.horizontalAngleConfidence <= 0))
        {
            // The throw happens only when all four confidences are zero or below. If any one of
            // them is positive, the shot goes on to the calculation.
            throw new InsufficientLaunchMonitorDataException("FlightModel.Calculate: Missing one or more required values to calculate the flight model for SkyTrak. The confidence of the following values are (0 == missing value): " +
                                                             $"\nTotal speed: {shotParameters.speedParams.totalSpeedConfidence}" +
                                                             $"\nLaunch Angle: {shotParameters.speedParams.launchAngleConfidence}" +
                                                             $"\nSpin measurements: {shotParameters.spinParams.measurementConfidence}" +
                                                             $"\nHorizontal Angle (Side Angle): {shotParameters.speedParams.horizontalAngleConfidence}");
        }
        
        // SDK values are read as m/s, degrees and rpm, then passed on in the units the manager
        // takes; for example, 50 m/s becomes about 111.8 mph.
        var totalSpeed = Speed.FromMetersPerSecond(shotParameters.speedParams.totalSpeed);
        var launchAngle = Angle.FromDegrees(shotParameters.speedParams.launchAngle);
        var sideAngle = Angle.FromDegrees(shotParameters.speedParams.horizontalAngle);
        var backSpin = RotationalSpeed.FromRevolutionsPerMinute(shotParameters.spinParams.backSpin);
        var sideSpin = RotationalSpeed.FromRevolutionsPerMinute(shotParameters.spinParams.sideSpin);

        var manager = CBallFlightManager.GetInstance();
        // Backspin is negated for both calls, while sidespin is negated only for the trajectory.
        // The two calls also take the side angle at different argument positions.
        manager.CalculateCollision(totalSpeed.MilesPerHour, launchAngle.Degrees, sideAngle.Degrees, -backSpin.RevolutionsPerMinute, sideSpin.RevolutionsPerMinute);
        FlightTrajectory flightTrajectory = manager.CalculateFlightTrajectory(totalSpeed.MilesPerHour, launchAngle.Degrees, -backSpin.RevolutionsPerMinute, -sideSpin.RevolutionsPerMinute, sideAngle.Degrees, activeStudentIsLeftHanded);
        // Club angles, club speed and descent angle are read from the manager's properties after
        // both calls rather than from their return values, so they are taken only once the
        // calculations have run.
        return new FlightModelResults(flightTrajectory, manager.ClubAngleOfAttack, manager.ClubAngleOfFace, manager.ClubAngleOfPath, manager.ClubEffectiveLoft, manager.ClubSpeedMPH, manager.DescentAngle);
    }
}

/// <summary>
/// Immutable carrier for one shot's trajectory and the club and descent values read from the flight
/// manager.
/// </summary>
public sealed class FlightModelResults
{
    public FlightModelResults(FlightTrajectory flightTrajectory, double clubAngleOfAttack, double clubAngleOfFace, double clubAngleOfPath, double clubEffectiveLoft, double clubSpeedMph, double descentAngle)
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
