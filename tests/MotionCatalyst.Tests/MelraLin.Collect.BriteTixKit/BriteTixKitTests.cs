/*
 * Checks how BriteTix KIT SDK shots, given in mph and yards, become launch and stroke data in SI
 * units. It also checks that a shot saved to a file and replayed by the fake receiver matches what
 * the parser produces live. Every test starts from the same NewShot and changes only the field
 * under test.
 */
using EltaZa.LaunchMonitor;
using MelraLin.Collect.BriteTixKit;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MotionCatalyst.Logging;
using Xunit;

namespace MotionCatalyst.Tests.Collect.BriteTixKit
{
    /// <summary>
    /// BriteTix KIT launch monitor: the SDK's shots (mph, yards) turned into shot data in SI units,
    /// and a recorded shot replayed by the fake receiver as the live one was read.
    /// </summary>
    public class BriteTixKitTests
    {
        static BriteTixKitTests()
        {
            // The receivers log through the Collect logger, which the program sets up at start.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        /// <summary>
        /// Worked values: 150 mph ball speed and 100 mph club speed give 67.056 and 44.704 m/s and
        /// a smash factor of 1.5, not the device's 1.42. Carry of 250 yd is 228.6 m, and a side of
        /// -10 yd is -9.144 m.
        /// </summary>
        private static Shot NewShot() => new()
        {
            Id = "shot-12",
            ClubSpeed = 100,
            BallSpeed = 150,
            SmashFactor = 1.42,
            VerticalLaunchAngle = 12.5,
            HorizontalLaunchAngle = -1.5,
            SpinRate = 2950,
            SpinAxis = -4.5,
            AttackAngle = -2,
            ClubPath = 1.25,
            FaceAngle = 0.5,
            CarryDistance = 250,
            TotalDistance = 270,
            Side = -10,
            SideTotal = -12,
        };

        [Fact]
        public void Shot_gives_ball_speed_spin_and_launch_angles_in_metres_per_second_and_degrees()
        {
            var launch = BriteTixKitDataParser.ParseLaunchData(NewShot());

            Assert.Equal(67.056, launch.BallSpeed.Value, 6);
            Assert.Equal(44.704, launch.ClubSpeed.Value, 6);
            // The smash factor is worked out from the two speeds rather than taken from the device.
            Assert.Equal(1.5, launch.SmashFactor.Value, 9);
            Assert.Equal(12.5, launch.BallVerticalAngle);
            Assert.Equal(-1.5, launch.BallHorizontalAngle);
            Assert.Equal(2950, launch.SpinRate);
            Assert.Equal(-4.5, launch.SpinAxisVertical);
            // The horizontal spin axis is expected to be 90 even though the shot carries no field
            // for it.
            Assert.Equal(90, launch.SpinAxisHorizontal);
            Assert.Equal((-2.0, 1.25, 0.5), (launch.AttackAngle.Value, launch.ClubPath.Value, launch.FaceAngle.Value));
            // The KIT measures no loft or spin components.
            Assert.Null(launch.DynamicLoft);
            Assert.Null(launch.BackspinMagnitude);
        }

        [Theory]
        [InlineData(null)]
        [InlineData(0.0)]
        [InlineData(double.NaN)]
        public void Without_a_usable_club_speed_the_devices_smash_factor_is_kept(double? clubSpeed)
        {
            var shot = NewShot();
            shot.ClubSpeed = clubSpeed;

            var launch = BriteTixKitDataParser.ParseLaunchData(shot);

            Assert.Equal(1.42, launch.SmashFactor);
        }

        [Fact]
        public void Stroke_has_landing_distances_in_metres_and_the_point_cloud_as_flight()
        {
            var shot = NewShot();
            // Total distance is removed so the test can see the landing that depends on it become
            // invalid.
            shot.TotalDistance = null;
            var cloud = new PointCloud
            {
                Points = [new PointCloudPoint { Offset = 0.1, X = 0.2, Y = 1.5, Z = 6 }, new PointCloudPoint { Offset = 0.2, X = 0.4, Y = 2.8, Z = 12 }],
            };

            var stroke = BriteTixKitDataParser.ParseStrokeData(shot, cloud);

            Assert.True(stroke.LandingFlatImpact.Valid);
            Assert.Equal(228.6, stroke.LandingFlatImpact.ForwardDistance.Value, 6);
            Assert.Equal(-9.144, stroke.LandingFlatImpact.SideDistance.Value, 6);
            // A distance the device did not send is no valid landing.
            Assert.False(stroke.LandingTotal.Valid);
            Assert.Equal(0, stroke.LandingTotal.ForwardDistance);
            Assert.Equal(2, stroke.BallTrajectoryPoints.Count);
            var last = stroke.BallTrajectoryPoints[1];
            // Point cloud points keep their X, Y and Z as sent, with the offset used as the time.
            // An empty cloud gives null rather than an empty list.
            Assert.Equal((0.2, 0.4, 2.8, 12.0), (last.Time, last.X, last.Y, last.Z));
            Assert.Null(BriteTixKitDataParser.ParseStrokeData(shot, new PointCloud { Points = [] }).BallTrajectoryPoints);
        }

        [Fact]
        public async Task Recorded_shot_is_replayed_as_it_was_read_live()
        {
            var shot = NewShot();
            var cloud = new PointCloud { Points = [new PointCloudPoint { Offset = 0.5, X = 1, Y = 9, Z = 30 }] };
            // A GUID in the name keeps runs apart, and the finally deletes the file.
            var file = Path.Combine(Path.GetTempPath(), $"kit_{Guid.NewGuid():N}.json");
            // Saves the shot and its cloud to the file that the fake is then pointed at.
            Receiver.CreateShotData(shot, cloud).SaveToFile(file);
            try
            {
                // The address and the identifier both carry the file path and the KIT type.
                var address = new LaunchMonitorAddress(file, LaunchMonitorTypeEnum.BriteTixKit);
                var id = new LaunchMonitorIdentifier(file, LaunchMonitorTypeEnum.BriteTixKit);
                using var fake = new ReceiverFake(id, address, new LaunchMonitorMetadata("BriteTix", "KIT (Recorded)"));
                var strokes = new List<StrokeData>();
                // Every stroke event appends the receiver's StrokeData at that moment, and the
                // asserts below expect two distinct objects.
                fake.OnStrokeData += () => strokes.Add(fake.StrokeData);

                await fake.SendFakeShot();

                var live = BriteTixKitDataParser.ParseStrokeData(shot, cloud);
                Assert.Equal("TrackComplete", fake.TrackerState.StateString);
                // The replay must reproduce the live parse, compared field by field rather than as
                // whole objects.
                Assert.Equal(live.LaunchData.BallSpeed, fake.LaunchData.BallSpeed);
                Assert.Equal(live.LaunchData.SmashFactor, fake.LaunchData.SmashFactor);
                // First without the flight, then with it.
                Assert.Equal(2, strokes.Count);
                Assert.Null(strokes[0].BallTrajectoryPoints);
                Assert.Equal(live.LandingFlatImpact.ForwardDistance, strokes[1].LandingFlatImpact.ForwardDistance);
                Assert.Equal(30, Assert.Single(strokes[1].BallTrajectoryPoints).Z);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
