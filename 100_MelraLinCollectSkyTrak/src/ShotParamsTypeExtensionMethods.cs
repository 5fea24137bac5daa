/*
 * Converts SkyTrak shot parameters and flight-model results into LaunchData and StrokeData. Each
 * measured value is copied only when its confidence is above zero, and passes through Sanitize on
 * the way. Club speed comes from the flight model instead of the shot parameters, and the smash
 * factor is derived from it. The trajectory is cut at the first bounce and becomes part of the
 * stroke's landing data.
 */
using System.Collections.Generic;
using System.Linq;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.SkyTrak.SdkWrapper;
using MelraLin.Utils.Extensions;
using SkyTrak.FlightModel;
using UnitsNet;

namespace MelraLin.Collect.SkyTrak;

public static class ShotParamsTypeExtensionMethods
{
    public static LaunchData ToLaunchData(this STSWShotParamsType shotParameters, FlightModelResults results)
    {
        LaunchData launchData = new();

        // With zero confidence, all four spin fields keep the defaults of a new LaunchData.
        if (shotParameters.spinParams.measurementConfidence > 0)
        {
            launchData.SpinRate = shotParameters.spinParams.totalSpin.Sanitize();
            launchData.SpinAxisHorizontal = shotParameters.spinParams.spinAxis.Sanitize();
            launchData.SidespinMagnitude = shotParameters.spinParams.sideSpin.Sanitize();
            // The SDK backspin value is negated before it is stored.
            launchData.BackspinMagnitude = (-shotParameters.spinParams.backSpin).Sanitize();
        }

        // Unlike the angles, ball speed is set to 0 when its confidence is zero, so the smash
        // factor then comes out as 0.
        launchData.BallSpeed = shotParameters.speedParams.totalSpeedConfidence > 0
            ? shotParameters.speedParams.totalSpeed.Sanitize()
            : 0;

        if (shotParameters.speedParams.horizontalAngleConfidence > 0)
        {
            launchData.BallHorizontalAngle = shotParameters.speedParams.horizontalAngle.Sanitize();
        }

        if (shotParameters.speedParams.launchAngleConfidence > 0)
        {
            launchData.BallVerticalAngle = shotParameters.speedParams.launchAngle.Sanitize();
        }

        // The flight model reports mph; for example, 100 mph becomes about 44.7 m/s.
        launchData.ClubSpeed = Speed.FromMilesPerHour(results.ClubSpeedMph).MetersPerSecond;
        launchData.SmashFactor = CalculateSmashFactor(launchData.BallSpeed, launchData.ClubSpeed);

        return launchData;
    }

    public static StrokeData ToStrokeData(this STSWShotParamsType shotParameters, FlightModelResults results,
        LaunchData launchData)
    {
        // Keeps only the frames before the first bounce; with FirstBounceFrame 120, indices 0 to
        // 119 are kept.
        List<BallTrajectoryPoint> ballTrajectory = results.Trajectory.Points
            .Take(results.Trajectory.FirstBounceFrame)
            .Select(static flightPoint => flightPoint.ToBallTrajectoryPoint())
            .ToList();

        // Only VALID marks the landing as valid, even though Receiver processes every status
        // except INVALID.
        var wasCalculationSuccessful = shotParameters.status == STSWShotStatusType.STSW_SHOT_ST_VALID;
        // A non-positive SDK duration falls back to the time of the last kept trajectory point.
        // Last() throws if no points were kept.
        var flightTime = shotParameters.speedFlightParams.flightDuration <= 0
            ? ballTrajectory.Last().Time
            : shotParameters.speedFlightParams.flightDuration.Sanitize();

        var landingDataFlatImpact = new LandingDataFlatImpact(
            valid: wasCalculationSuccessful,
            time: flightTime,
            forwardDistance: shotParameters.speedFlightParams.carry.Sanitize(),
            sideDistance: shotParameters.speedFlightParams.side.Sanitize(),
            horizontalAngle: shotParameters.speedParams.horizontalAngleConfidence > 0
                ? shotParameters.speedParams.horizontalAngle.Sanitize()
                : null,
            verticalAngle: null,
            speed: shotParameters.speedParams.totalSpeedConfidence > 0
                ? shotParameters.speedParams.totalSpeed.Sanitize()
                : null
        );

        return new StrokeData(
            launchData,
            null,
            landingDataFlatImpact,
            new LandingDataTotal(),
            ballTrajectory,
            null
        );
    }

    private static double? CalculateSmashFactor(double? ballSpeed, double? clubSpeed)
    {
        // Returns null when either speed is missing.
        if (ballSpeed is null || clubSpeed is null)
        {
            return null;
        }

        // For example, a ball speed of 70 m/s and a club speed of 47 m/s give about 1.49, which is
        // then clamped to the range 0 to 100.
        return (ballSpeed.Value / clubSpeed.Value).Clamp(0, 100);
    }
}
