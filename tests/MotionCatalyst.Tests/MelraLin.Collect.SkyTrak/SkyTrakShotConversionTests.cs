/*
 * Checks how a shot's parameters and its flight-model results become launch and stroke data. It
 * also checks that the flight model refuses a shot with no confident value. Shot builds parameters
 * whose confidences all share one value, and Trajectory and Results build the model output. The
 * tests call ToLaunchData and ToStrokeData on the shot, and ToStrokeData takes the launch data as
 * well.
 */
using MelraLin.Collect.SkyTrak;
using MelraLin.Collect.SkyTrak.SdkWrapper;
using MelraLin.MotionCatalyst.DomainModel.Collect.LaunchMonitor;
using SkyTrak.FlightModel;
using Xunit;

namespace MotionCatalyst.Tests.Collect.SkyTrak
{
    public class SkyTrakShotConversionTests
    {
        private static STSWShotParamsType Shot(double confidence = 1, STSWShotStatusType status = STSWShotStatusType.STSW_SHOT_ST_VALID)
        {
            var shot = new STSWShotParamsType { status = status };
            shot.speedParams.totalSpeed = 67;
            // Every confidence field takes the same value, so 0 marks all measurements as
            // unconfident at once.
            shot.speedParams.totalSpeedConfidence = confidence;
            shot.speedParams.launchAngle = 12;
            shot.speedParams.launchAngleConfidence = confidence;
            shot.speedParams.horizontalAngle = -2;
            shot.speedParams.horizontalAngleConfidence = confidence;
            shot.spinParams.totalSpin = 3000;
            shot.spinParams.backSpin = 2900;
            shot.spinParams.sideSpin = -400;
            shot.spinParams.spinAxis = 7;
            shot.spinParams.measurementConfidence = confidence;
            shot.speedFlightParams.flightDuration = 5.5;
            shot.speedFlightParams.carry = 180;
            shot.speedFlightParams.side = -4;
            return shot;
        }

        /// <summary>
        /// FirstBounceFrame is the index of the first point dropped from the stroke's ball
        /// trajectory.
        /// </summary>
        private static FlightTrajectory Trajectory(int firstBounceFrame, params (double t, double x, double y, double z)[] points) => new()
        {
            FirstBounceFrame = firstBounceFrame,
            Points = points.Select(p => new TFlightPoint { time = p.t, location = new TFlightVector { x = p.x, y = p.y, z = p.z } }).ToList(),
        };

        /// <summary>
        /// Only the trajectory and the club speed in mph are set; the other model outputs are zero.
        /// </summary>
        private static FlightModelResults Results(double clubSpeedMph, FlightTrajectory trajectory = null) =>
            new(trajectory ?? Trajectory(0), 0, 0, 0, 0, clubSpeedMph, 0);

        [Fact]
        public void LaunchData_takes_measured_values_flips_backspin_and_converts_club_speed()
        {
            // 100 mph is 44.704 m/s. Smash factor is ball speed over that: 67 / 44.704 ≈ 1.499.
            var launch = Shot().ToLaunchData(Results(100));

            Assert.Equal(67, launch.BallSpeed);
            Assert.Equal(12, launch.BallVerticalAngle);
            Assert.Equal(-2, launch.BallHorizontalAngle);
            Assert.Equal(3000, launch.SpinRate);
            Assert.Equal(7, launch.SpinAxisHorizontal);
            Assert.Equal(-400, launch.SidespinMagnitude);
            // Backspin changes sign while sidespin keeps it.
            Assert.Equal(-2900, launch.BackspinMagnitude);
            Assert.Equal(44.704, launch.ClubSpeed!.Value, 3);
            Assert.Equal(67 / 44.704, launch.SmashFactor!.Value, 3);
        }

        [Fact]
        public void LaunchData_leaves_unconfident_values_unset_but_ball_speed_zero()
        {
            var launch = Shot(confidence: 0).ToLaunchData(Results(100));

            // Ball speed falls to 0 rather than null, which makes the smash factor 0 / 44.704 = 0.
            Assert.Equal(0, launch.BallSpeed);
            Assert.Null(launch.BallVerticalAngle);
            Assert.Null(launch.BallHorizontalAngle);
            Assert.Null(launch.SpinRate);
            Assert.Null(launch.BackspinMagnitude);
            Assert.Equal(0, launch.SmashFactor);
        }

        [Fact]
        public void LaunchData_smash_factor_is_clamped_when_club_speed_is_zero()
        {
            var launch = Shot().ToLaunchData(Results(0));

            // With zero club speed, the smash factor is capped at 100 instead of dividing by zero.
            Assert.Equal(100, launch.SmashFactor);
        }

        [Fact]
        public void StrokeData_keeps_points_before_first_bounce_with_height_from_model_z()
        {
            var trajectory = Trajectory(2, (0.0, 1, 2, 3), (0.5, 10, 20, 30), (1.0, 100, 200, 0));
            var shot = Shot();

            // The launch data comes from a separate Results call, so only the trajectory passed
            // first feeds the ball points.
            var stroke = shot.ToStrokeData(Results(100, trajectory), shot.ToLaunchData(Results(100)));

            // Frame 2 is the first bounce, so points 0 and 1 are kept.
            Assert.Equal(2, stroke.BallTrajectoryPoints.Count);
            var point = stroke.BallTrajectoryPoints[1];
            Assert.Equal(0.5, point.Time);
            // Axes are rotated: model y gives X, model z gives the height Y, and model x gives Z.
            // So (10, 20, 30) becomes (20, 30, 10).
            Assert.Equal(20, point.X);
            Assert.Equal(30, point.Y);
            Assert.Equal(10, point.Z);
            Assert.True(stroke.LandingFlatImpact.Valid);
            // Landing time, forward distance and side distance come from the shot's flight
            // parameters. Angle and speed repeat the launch's horizontal angle and ball speed, and
            // no vertical angle is set.
            Assert.Equal(5.5, stroke.LandingFlatImpact.Time);
            Assert.Equal(180, stroke.LandingFlatImpact.ForwardDistance);
            Assert.Equal(-4, stroke.LandingFlatImpact.SideDistance);
            Assert.Equal(-2, stroke.LandingFlatImpact.HorizontalAngle);
            Assert.Equal(67, stroke.LandingFlatImpact.Speed);
            Assert.Null(stroke.LandingFlatImpact.VerticalAngle);
        }

        [Fact]
        public void StrokeData_without_flight_duration_uses_last_kept_point_and_marks_partial_shot_invalid()
        {
            var trajectory = Trajectory(2, (0.0, 0, 0, 0), (0.8, 1, 1, 1), (1.6, 2, 2, 0));
            var shot = Shot(status: STSWShotStatusType.STSW_SHOT_ST_PARTIAL);
            shot.speedFlightParams.flightDuration = 0;

            var stroke = shot.ToStrokeData(Results(100, trajectory), shot.ToLaunchData(Results(100)));

            // With flight duration 0, the time of the last kept point is used instead: index 1, at
            // 0.8 s.
            Assert.Equal(0.8, stroke.LandingFlatImpact.Time);
            // A partial shot status makes the landing invalid.
            Assert.False(stroke.LandingFlatImpact.Valid);
        }

        [Fact]
        public void FlightModel_refuses_a_shot_with_no_confident_value()
        {
            // With every confidence at 0, the model throws rather than computing a flight.
            Assert.Throws<InsufficientLaunchMonitorDataException>(() => FlightModel.Calculate(Shot(confidence: 0), false));
        }
    }
}
