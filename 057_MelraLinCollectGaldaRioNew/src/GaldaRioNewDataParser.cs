/*
 * Converts a GolfResult from the radar SDK into launch data, stroke data and stroke conditions.
 * ParseStrokeData combines the sanitized launch values, the landing distances and two
 * trajectories. The ball path is sampled from per-axis quartic polynomials over the flight time.
 * The club path is built from quadratic pre and post polynomials, chosen by the sign of each
 * smoothed sample time. Trajectory failures are logged and give an empty ball list or a null club
 * list rather than aborting the stroke.
 */
using System;
using System.Collections.Generic;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Golf;
using MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.GolfIntf;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Math;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.GaldaRioNew;

public static class GaldaRioNewDataParser
{
    public static LaunchData ParseLaunchData(GolfResult golfResult)
    {
        return SanitizeLaunchData(golfResult);
    }
    
    public static StrokeData ParseStrokeData(GolfResult golfResult)
    {
        var strokeData = new StrokeData();

        // A failure partway through leaves the later fields unset, but the partly filled stroke is
        // still returned.
        try
        {
            strokeData.LaunchData = ParseLaunchData(golfResult);
            strokeData.LandingFlatImpact = new LandingDataFlatImpact
            {
                ForwardDistance = LaunchMonitorDataSanitizer.Sanitize(golfResult.CarryDistance),
                SideDistance = LaunchMonitorDataSanitizer.Sanitize(golfResult.LateralCarryDistance),
                Time = LaunchMonitorDataSanitizer.Sanitize(golfResult.FlightTime)
            };

            strokeData.LandingTotal = new LandingDataTotal
            {
                ForwardDistance = LaunchMonitorDataSanitizer.Sanitize(golfResult.TotalDistance)
            };
        
            // Trajectories are filled last, after the scalar fields, and each one catches its own
            // errors.
            strokeData.BallTrajectoryPoints = CalculateBallTrajectory(golfResult);
            strokeData.ClubTrajectoryPoints = CalculateClubTrajectory(golfResult);
        }
        catch (Exception e)
        {
            Log.Collect.Error(e, "Unable to parse stroke data");
        }
        
        return strokeData;
    }

    public static StrokeConditions ParseStrokeConditions(GolfIntfManager sdk)
    {
        // ID strings go through ParseOrZero, and the course name is always null.
        return new StrokeConditions
        {
            PlayerName = sdk.GetOperatorTagPlayerName(),
            PlayerID = LaunchMonitorDataSanitizer.ParseOrZero(sdk.GetOperatorTagPlayerID()),
            CourseName = null,
            Hole = LaunchMonitorDataSanitizer.ParseOrZero(sdk.GetOperatorTagHoleID()),
            BallName = sdk.GetOperatorTagBallName(),
            ClubName = sdk.GetOperatorTagClubName(),
        };    
    }
    
    private static Xyz<float[]> GetPolyResult(GolfResult golfResult)
    {
        // Missing or empty coefficient arrays throw, so CalculateBallTrajectory falls back to an
        // empty list.
        if (golfResult.PolyX.IsNullOrEmpty()
            || golfResult.PolyY.IsNullOrEmpty()
            || golfResult.PolyZ.IsNullOrEmpty())
        {
            throw new ArgumentNullException(nameof(golfResult));
        }
        
        return new Xyz<float[]>
        (
            golfResult.PolyX,
            golfResult.PolyY,
            golfResult.PolyZ
        );
    }

    private static IReadOnlyList<BallTrajectoryPoint>? CalculateBallTrajectory(GolfResult golfResult)
    {
        try
        {
            // Arrays with fewer than five coefficients also throw inside the sampler and end up in
            // the same catch.
            return CalculateTrajectoryPoints(golfResult.FlightTime, GetPolyResult(golfResult));
        }
        catch (Exception e)
        {
            Log.Collect.Warn(e, "Unable to calculate ball trajectory");
            
            return Array.Empty<BallTrajectoryPoint>();
        }
    }
    
    private static List<ClubTrajectoryPoint>? CalculateClubTrajectory(GolfResult golfResult)
    {
        try
        {
            // Each pre and post array must hold at least three coefficients; shorter ones throw
            // and the whole club trajectory becomes null.
            var preClubPolyX = golfResult.PreClubPolyX;
            var preClubPolyY = golfResult.PreClubPolyY;
            var preClubPolyZ = golfResult.PreClubPolyZ;
            var postClubPolyX = golfResult.PostClubPolyX;
            var postClubPolyY = golfResult.PostClubPolyY;
            var postClubPolyZ = golfResult.PostClubPolyZ;

            List<ClubTrajectoryPoint> trajectoryPoints = new List<ClubTrajectoryPoint>();
        
            // The time and speed arrays are read in parallel by index, so a speed array shorter
            // than the time array throws and the whole result becomes null.
            for (int i = 0; i < golfResult.ClubSpeedPointsSmoothTime.Length; i++)
            {
                var clubSmoothTime = golfResult.ClubSpeedPointsSmoothTime[i];
                var clubSmoothSpeed = golfResult.ClubSpeedPointsSmoothSpeed[i];
                
                ClubTrajectoryPoint data;
            
                // Negative times use the pre coefficients; zero and positive times use the post
                // ones. Each axis is c0 + t(c1 + t·c2), so coefficients 1, 2, 3 at t = -0.5 give 1
                // - 0.5·(2 - 1.5) = 0.75. The SDK's Y polynomial feeds Z and its Z polynomial
                // feeds Y.
                if (clubSmoothTime < 0)
                {
                    data = new ClubTrajectoryPoint
                    {
                        X = preClubPolyX[0] + clubSmoothTime * (preClubPolyX[1] + clubSmoothTime * preClubPolyX[2]),
                        Z = preClubPolyY[0] + clubSmoothTime * (preClubPolyY[1] + clubSmoothTime * preClubPolyY[2]),
                        Y = preClubPolyZ[0] + clubSmoothTime * (preClubPolyZ[1] + clubSmoothTime * preClubPolyZ[2]),
                        Time = clubSmoothTime,
                        Speed = clubSmoothSpeed,
                        Offset = 0
                    };
                }
                else
                {
                    data = new ClubTrajectoryPoint
                    {
                        X = postClubPolyX[0] + clubSmoothTime * (postClubPolyX[1] + clubSmoothTime * postClubPolyX[2]),
                        Z = postClubPolyY[0] + clubSmoothTime * (postClubPolyY[1] + clubSmoothTime * postClubPolyY[2]),
                        Y = postClubPolyZ[0] + clubSmoothTime * (postClubPolyZ[1] + clubSmoothTime * postClubPolyZ[2]),
                        Time = clubSmoothTime,
                        Speed = clubSmoothSpeed,
                        Offset = 0
                    };
                }
            
                trajectoryPoints.Add(data);
            }

            return trajectoryPoints;
        }
        catch (Exception e)
        {
            Log.Collect.Warn(e, "Failed to calculate club trajectory");
        }

        return null;
    }

    /// <summary>
    /// Does the same sampling as the Xyz overload below, with the three coefficient arrays passed
    /// separately.
    /// </summary>
    private static List<BallTrajectoryPoint> CalculateTrajectoryPoints(float flightTime, float[] polyX, float[] polyY,
        float[] polyZ)
    {
        var trajectoryPoints = new List<BallTrajectoryPoint>();
        
        double dt = flightTime / 100f;
        
        for (int i = 0; i < 100; i++)
        {
            var d = dt * i;

            var point = new BallTrajectoryPoint
            {
                Z = (float)(polyX[0] + (d * (polyX[1] + (d * (polyX[2] + (d * (polyX[3] + (d * polyX[4])))))))),
                X = (float)(polyY[0] + (d * (polyY[1] + (d * (polyY[2] + (d * (polyY[3] + (d * polyY[4])))))))),
                Y = (float)(polyZ[0] + (d * (polyZ[1] + (d * (polyZ[2] + (d * (polyZ[3] + (d * polyZ[4])))))))),
                Time = (float)d,
            };

            trajectoryPoints.Add(point);
        }

        return trajectoryPoints;
    }

    private static List<BallTrajectoryPoint> CalculateTrajectoryPoints(float flightTime, Xyz<float[]> poly)
    {
        var trajectoryPoints = new List<BallTrajectoryPoint>();
        
        // The flight time is cut into 100 steps and i runs from 0 to 99, so the last point falls
        // one step short of the full flight time. For a 5 s flight, dt is 0.05 and the times run
        // 0, 0.05, … 4.95.
        double dt = flightTime / 100f;
        
        for (int i = 0; i < 100; i++)
        {
            var d = dt * i;

            // Each axis is a quartic in Horner form. The SDK's X polynomial is stored as Z, its Y
            // as X and its Z as Y.
            var point = new BallTrajectoryPoint
            {
                Z = (float)(poly.X[0] + (d * (poly.X[1] + (d * (poly.X[2] + (d * (poly.X[3] + (d * poly.X[4])))))))),
                X = (float)(poly.Y[0] + (d * (poly.Y[1] + (d * (poly.Y[2] + (d * (poly.Y[3] + (d * poly.Y[4])))))))),
                Y = (float)(poly.Z[0] + (d * (poly.Z[1] + (d * (poly.Z[2] + (d * (poly.Z[3] + (d * poly.Z[4])))))))),
                Time = (float)d,
            };

            trajectoryPoints.Add(point);
        }

        return trajectoryPoints;
    }
    
    private static LaunchData SanitizeLaunchData(GolfResult golfResult)
    {
        // Calculate spin axis
        var spinAxis = MathUtils.ToDegrees(Math.Atan2(golfResult.SideSpinRpm, golfResult.BackspinRpm));

        // Converted back to radians for Math.Sin. The zero side spin branch below avoids dividing
        // by the sine of an axis of 0° or 180°, which is zero or nearly so.
        var spinAxisInRadians = MathUtils.ToRadians(spinAxis);
        // Total spin is |side / sin(axis)|, so 1000 / sin 18.4° gives about 3162 rpm; with zero
        // side spin the backspin magnitude is used.
        var spinRate = golfResult.SideSpinRpm == 0
            ? Math.Abs(golfResult.BackspinRpm)
            : Math.Abs(golfResult.SideSpinRpm / Math.Sin(spinAxisInRadians));
        
        // Each value passes through LaunchMonitorDataSanitizer. The horizontal spin axis is fixed
        // at 90 and DCOR is left null.
        var launchData = new LaunchData
        {
            ClubSpeed = LaunchMonitorDataSanitizer.Sanitize(golfResult.ClubSpeed),
            BallSpeed = LaunchMonitorDataSanitizer.Sanitize(golfResult.LaunchSpeed),
            SmashFactor = LaunchMonitorDataSanitizer.Sanitize(golfResult.SmashFactor),
            BallVerticalAngle = LaunchMonitorDataSanitizer.Sanitize(golfResult.LaunchElevDeg),
            BallHorizontalAngle = LaunchMonitorDataSanitizer.Sanitize(golfResult.LaunchAzimDeg),
            SpinRate = LaunchMonitorDataSanitizer.Sanitize(spinRate),
            SpinAxisVertical = LaunchMonitorDataSanitizer.Sanitize(spinAxis),
            SpinAxisHorizontal = 90,
            SwingPlaneHorizontal = LaunchMonitorDataSanitizer.Sanitize(golfResult.SwingPlaneRotationDeg),
            SwingPlaneVertical = LaunchMonitorDataSanitizer.Sanitize(golfResult.SwingPlaneTiltDeg),
            DCOR = null,
            AttackAngle = LaunchMonitorDataSanitizer.Sanitize(golfResult.AttackAngleDeg),
            FaceAngle = LaunchMonitorDataSanitizer.Sanitize(golfResult.ClubFaceAngleDeg),
            DynamicLoft = LaunchMonitorDataSanitizer.Sanitize(golfResult.DynamicLoftDeg),
            ClubPath = LaunchMonitorDataSanitizer.Sanitize(golfResult.ClubPathDeg),
        };

        return launchData;
    }
}
