/*
 * Exercises the receiver and connectivity service built on the FSS SDK types.
 * Receiver.ConvertFromForesightTypes turns one shot's BallLaunch, optional ClubData, SpinData and
 * AltimeterData into a stroke, and HandleNewData gets its altimeter reading and its converter from
 * delegates passed to the Receiver constructor. ConnectivityService polls the device list through
 * overridable delegates. AltimeterReader wraps a read delegate with a timeout and keeps the last
 * good reading. The helpers build readings for shot number 3 with fixed values, so each test
 * changes only the field it checks; speeds go in as mph and are expected back as m/s.
 */
using FSS;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.Foresight;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MotionCatalyst.Logging;
using Xunit;

namespace MotionCatalyst.Tests.Collect.Foresight
{
    /// <summary>
    /// GCQuad / SLMini launch monitors through the Foresight SDK: one shot's ball, club and spin
    /// readings converted into a stroke, the receiver's connect/close rules, the device list a poll
    /// builds, the altimeter reads and the licence-check message.
    /// </summary>
    public class ForesightSdkTests
    {
        /// <summary>
        /// A static constructor, so logging is set up once before any test of this class runs.
        /// </summary>
        static ForesightSdkTests()
        {
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        /// <summary>
        /// Exact mph to m/s factor; conversions are checked against it to six decimals, e.g. 150
        /// mph gives 67.056 m/s.
        /// </summary>
        private const double MphToMps = 0.44704;

        /// <summary>
        /// Defaults: 150 mph ball speed, 12.5 degrees up, -2 degrees azimuth.
        /// </summary>
        private static BallLaunch Ball(float mph = 150f) => new() { ShotNumber = 3, BallSpeedMPH = mph, LaunchAngleDeg = 12.5f, AzimuthDeg = -2f };

        /// <summary>
        /// 3000 rpm back and 500 rpm side spin give a total of sqrt(9,250,000), about 3041.4 rpm,
        /// and an axis tilt of atan2(500, 3000), about 9.46 degrees.
        /// </summary>
        private static SpinData Spin(float back = 3000f, float side = 500f) => new() { ShotNumber = 3, BackSpinRPM = back, SideSpinRPM = side };

        /// <summary>
        /// 100 mph is 44.704 m/s; with the default 150 mph ball this gives a smash factor of 1.5.
        /// </summary>
        private static ClubData Club(float mph = 100f) => new()
        {
            ShotNumber = 3, ClubSpeedMPH = mph, VerticalPathDeg = -3f, HorizontalPathDeg = 1.5f, FaceAngleDeg = 0.5f, LoftDeg = 14f,
        };

        private static AltimeterData Air() => new() { TemperatureDegC = 20f, PressureMbar = 1013.25f };

        /// <summary>
        /// Identifiers are "USB " plus the serial, the same form the poll test expects in
        /// service.Devices.
        /// </summary>
        private static LaunchMonitorIdentifier Id(string serial) => new("USB " + serial, LaunchMonitorTypeEnum.ForesightGCQuadOrSLMini);

        [Fact]
        public void Ball_and_spin_shot_gives_ball_speed_angles_and_spin_without_club_values()
        {
            var launch = Receiver.ConvertFromForesightTypes(Ball(), null, Spin(), Air()).LaunchData;

            Assert.Equal(150 * MphToMps, launch.BallSpeed!.Value, 6);
            Assert.Equal(12.5, launch.BallVerticalAngle);
            Assert.Equal(-2, launch.BallHorizontalAngle);
            // The horizontal spin axis is fixed at 90, while the vertical axis carries the
            // side-to-back spin angle.
            Assert.Equal(90, launch.SpinAxisHorizontal);
            Assert.Equal(Math.Atan2(500, 3000) * 180 / Math.PI, launch.SpinAxisVertical!.Value, 6);
            Assert.Equal(Math.Sqrt(500 * 500 + 3000 * 3000), launch.SpinRate!.Value, 3);
            Assert.Equal((3000d, 500d), (launch.BackspinMagnitude, launch.SidespinMagnitude));
            // With no ClubData, every club-derived value, smash factor included, stays null.
            Assert.Null(launch.ClubSpeed);
            Assert.Null(launch.SmashFactor);
            Assert.Null(launch.AttackAngle);
        }

        [Fact]
        public void Club_reading_adds_club_speed_path_face_loft_and_smash_factor()
        {
            var launch = Receiver.ConvertFromForesightTypes(Ball(150f), Club(100f), Spin(), Air()).LaunchData;

            Assert.Equal(100 * MphToMps, launch.ClubSpeed!.Value, 6);
            // 150 over 100 mph; the ratio has no unit, so the conversion cancels out.
            Assert.Equal(1.5, launch.SmashFactor!.Value, 6);
            // Attack angle comes from the vertical path, club path from the horizontal path, face
            // angle from the face reading and dynamic loft from the loft.
            Assert.Equal(-3, launch.AttackAngle);
            Assert.Equal(1.5, launch.ClubPath);
            Assert.Equal(0.5, launch.FaceAngle);
            Assert.Equal(14, launch.DynamicLoft);
        }

        /// <summary>
        /// float.MaxValue and NaN both count as a missing speed; a club speed of 0 is not positive.
        /// </summary>
        [Theory]
        [InlineData(float.MaxValue, 100f)] // no ball speed reading
        [InlineData(float.NaN, 100f)]
        [InlineData(150f, 0f)] // club speed not positive
        [InlineData(150f, float.MaxValue)] // no club speed reading
        public void Smash_factor_is_left_unset_without_both_speeds(float ballMph, float clubMph)
        {
            var launch = Receiver.ConvertFromForesightTypes(Ball(ballMph), Club(clubMph), Spin(), Air()).LaunchData;

            Assert.Null(launch.SmashFactor);
            // Ball speed is null exactly when the ball reading is MaxValue or NaN; a bad club
            // speed alone still leaves ball speed set.
            Assert.Equal(float.IsNaN(ballMph) || ballMph == float.MaxValue, launch.BallSpeed == null);
        }

        [Fact]
        public void The_known_wrong_backspin_reading_drops_both_spin_components()
        {
            // Only this exact backspin value triggers the drop, and the 500 rpm side spin goes
            // with it even though other tests keep that value.
            var launch = Receiver.ConvertFromForesightTypes(Ball(), null, Spin(3499.988f, 500f), Air()).LaunchData;

            Assert.Null(launch.BackspinMagnitude);
            Assert.Null(launch.SidespinMagnitude);
        }

        [Fact]
        public void Zero_side_spin_gives_the_backspin_as_total_spin_rate()
        {
            var launch = Receiver.ConvertFromForesightTypes(Ball(), null, Spin(3000f, 0f), Air()).LaunchData;

            // With no side spin, sqrt(3000^2 + 0) = 3000 and atan2(0, 3000) = 0, so the total
            // equals the backspin and the axis is upright.
            Assert.Equal(3000, launch.SpinRate);
            Assert.Equal(0, launch.SpinAxisVertical);
        }

        [Fact]
        public void A_new_shot_sets_the_stroke_and_completes_tracking_with_the_altimeter_reading()
        {
            var air = Air();
            AltimeterData? seen = null;
            var stroke = new StrokeData();
            // The last two arguments replace the altimeter read and the conversion; the test
            // checks that the converter receives that exact altimeter object and that its stroke
            // is stored unchanged.
            using var receiver = new Receiver(new Device { Serial = "A1" }, Id("A1"), default, new LaunchMonitorMetadata("Foresight", "GCQuad"),
                () => Task.FromResult(air),
                (b, c, s, a) => { seen = a; return stroke; });
            var strokes = 0;
            receiver.OnStrokeData += () => strokes++;

            // The results are read right after the call, so with an already completed altimeter
            // task the read, conversion, event and state change all happen before HandleNewData
            // returns.
            receiver.HandleNewData(Ball(), null, Spin());

            Assert.Same(air, seen);
            Assert.Same(stroke, receiver.StrokeData);
            Assert.Equal(1, strokes);
            Assert.Equal("TrackComplete", receiver.TrackerState!.StateString);
        }

        [Theory]
        [InlineData(null, StatusData.ClubMode.ballOnly, true)] // first status after hooking
        [InlineData(StatusData.ClubMode.ballOnly, StatusData.ClubMode.ballAndClub, true)]
        [InlineData(StatusData.ClubMode.ballAndClub, StatusData.ClubMode.ballAndClub, false)]
        public void Shot_handlers_are_rebuilt_only_on_first_status_or_mode_change(StatusData.ClubMode? last, StatusData.ClubMode next, bool rebuild)
        {
            // A null last status stands for the first status after hooking the device.
            var lastStatus = last is { } mode ? new StatusData { BallClubMode = mode } : null;
            // Handedness differs from the default, but as the third case shows, only a change of
            // BallClubMode forces a rebuild.
            var nextStatus = new StatusData { BallClubMode = next, Handedness = StatusData.Hand.left };

            Assert.Equal(rebuild, Receiver.NeedsShotPipelineRebuild(lastStatus, nextStatus));
        }

        [Fact]
        public void A_device_that_would_not_connect_stays_usable_until_the_user_disconnects_it()
        {
            var device = new Device { Serial = "B2" };
            using var receiver = new Receiver(device, Id("B2"), default, new LaunchMonitorMetadata("Foresight", "GCQuad"));

            // The device does not answer: Connect fails, but the use is not closed yet.
            Assert.Throws<InvalidOperationException>(receiver.Connect);
            // A second attempt fails the same way, so a failed connect leaves the receiver open to
            // retries.
            Assert.Throws<InvalidOperationException>(receiver.Connect);

            // Disconnect is what closes it for good; after it, Connect throws the closed
            // exception, whose message carries the serial.
            receiver.Disconnect();

            var closed = Assert.Throws<ForesightDeviceClosedException>(receiver.Connect);
            Assert.Contains("B2", closed.Message);
        }

        [Fact]
        public void Poll_lists_the_sdk_devices_and_hands_out_a_receiver_per_device()
        {
            // Two device types, so the display-name check below shows the name follows the device
            // type.
            var gcQuad = new Device { Serial = "G1", ConnectionType = DeviceInfo.ConnectionTypes.USB, DeviceType = DeviceInfo.DeviceTypes.GCQuad };
            var bushnell = new Device { Serial = "N2", ConnectionType = DeviceInfo.ConnectionTypes.USB, DeviceType = DeviceInfo.DeviceTypes.BushNellLM };
            var found = new List<Device> { gcQuad, bushnell };
            // The second argument starts the SDK and reports success; GetDevicesOverride and
            // ShutdownDeviceApiOverride replace the SDK's device list and shutdown.
            using var service = new ConnectivityService(new Initializer(false), () => true)
            {
                GetDevicesOverride = () => found,
                ShutdownDeviceApiOverride = () => { },
            };
            service.CreateDeviceApi();

            service.Update();

            // Order() makes the check independent of the order in which the service stores
            // devices.
            Assert.Equal(new[] { "USB G1", "USB N2" }, service.Devices.Items.Select(d => d.Identifier).Order());
            var receiver = (Receiver)service.TryCreateReceiver(Id("N2"))!;
            Assert.Same(bushnell, receiver.Device);
            Assert.Equal("Bushnell BushNellLM", receiver.Metadata!.DeviceDisplayName);

            // After a device leaves the list, the next poll drops it from Devices and no receiver
            // can be made for it any more.
            found.Remove(gcQuad);
            service.Update();

            Assert.Equal(new[] { "USB N2" }, service.Devices.Items.Select(d => d.Identifier));
            Assert.Null(service.TryCreateReceiver(Id("G1")));
        }

        [Fact]
        public void Poll_is_skipped_while_the_sdk_cannot_be_started()
        {
            var starts = 0;
            var polls = 0;
            // The start delegate reports failure, so the service never reaches the device list.
            using var service = new ConnectivityService(new Initializer(false), () => { starts++; return false; })
            {
                GetDevicesOverride = () => { polls++; return new List<Device> { new() { Serial = "G1" } }; },
                ShutdownDeviceApiOverride = () => { },
            };

            service.Update();

            // The single Update tried to start the SDK once and never polled.
            Assert.Equal((1, 0), (starts, polls));
            Assert.Empty(service.Devices.Items);
        }

        [Fact]
        public async Task Altimeter_read_that_fails_or_returns_nothing_yields_the_last_good_reading()
        {
            var good = Air();
            // Four read outcomes in order: a null result, a good reading, a faulted task and a
            // throw from the delegate itself.
            var answers = new Queue<Func<Task<AltimeterData>>>(new Func<Task<AltimeterData>>[]
            {
                () => Task.FromResult<AltimeterData>(null!),
                () => Task.FromResult(good),
                () => Task.FromException<AltimeterData>(new IOException("usb")),
                () => throw new InvalidOperationException("closed"),
            });
            // Each ReadAsync takes the next outcome from the queue; the 5 s timeout is never
            // reached here.
            var reader = new AltimeterReader(() => answers.Dequeue()(), TimeSpan.FromSeconds(5), TimeProvider.System);

            // Before any good reading, a null result still yields a non-null reading that is not
            // the good one.
            var beforeAnyGood = await reader.ReadAsync();
            Assert.NotNull(beforeAnyGood);
            Assert.NotSame(good, beforeAnyGood);
            Assert.Same(good, await reader.ReadAsync());
            // Both failure kinds, the faulted task and the throw, return the stored good reading.
            Assert.Same(good, await reader.ReadAsync());
            Assert.Same(good, await reader.ReadAsync());
        }

        [Fact]
        public async Task Altimeter_read_that_times_out_yields_the_fallback_and_blocks_no_new_read_until_it_ends()
        {
            var slow = new TaskCompletionSource<AltimeterData>();
            var late = Air();
            var calls = 0;
            // A 50 ms timeout against a task that stays pending until SetResult.
            var reader = new AltimeterReader(() => { calls++; return slow.Task; }, TimeSpan.FromMilliseconds(50), TimeProvider.System);

            var first = await reader.ReadAsync();
            // calls stays at 1: while the first read is still pending, the reader starts no other.
            var second = await reader.ReadAsync(); // the first read is still running: no new read

            Assert.Equal(1, calls);
            Assert.NotSame(late, first);
            Assert.NotSame(late, second);

            // The abandoned read finishes later: its reading is kept for the next call.
            slow.SetResult(late);
            // This call runs the delegate again (calls becomes 2), which returns the same, now
            // completed task, so late is what it yields either way.
            var next = await reader.ReadAsync();
            Assert.Equal(2, calls);
            Assert.Same(late, next);
        }

        [Theory]
        [InlineData("Failed to validate SDK", true)]
        [InlineData("Failed to validate SDK - BadConnection", true)]
        [InlineData("Failed to validate SDK - InvalidKey", false)]
        [InlineData("Device not found", false)]
        public void Only_an_unanswered_licence_check_counts_as_retryable(string message, bool unreachable)
        {
            // Only the bare validate message or the one with the BadConnection suffix counts as
            // unreachable; InvalidKey and unrelated messages do not.
            Assert.Equal(unreachable, Initializer.IsLicenceServerUnreachable(new Exception(message)));
        }
    }
}
