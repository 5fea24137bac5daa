/*
 * Checks the BriteTix E6 and Pro Studio parsers against hand-written XML, and the connectivity
 * service against two local TCP listeners. The E6 parser converts mph and feet, while Pro Studio
 * takes its units from the message itself. The network test has the service find both listeners on
 * the configured address and creates one receiver per port. It then drives the E6 receiver through
 * a shot by writing messages to every accepted connection and watching the tracker state change.
 */
using System.Net;
using System.Net.Sockets;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Text;
using MelraLin.Collect.BriteTix;
using MelraLin.Collect.BriteTix.BriteTixProStudio;
using MelraLin.Collect.BriteTix.TruGolfE6;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using Xunit;

namespace MotionCatalyst.Tests.Collect.BriteTix
{
    /// <summary>
    /// BriteTix launch monitors: the E6 and Pro Studio messages turned into shot data in SI units,
    /// and the two receivers found on their ports of the address the settings give.
    /// </summary>
    public class BriteTixTests
    {
        /// <summary>
        /// A static constructor runs once for the class, before the first test uses it.
        /// </summary>
        static BriteTixTests()
        {
            // Parsers and receivers log through the Collect logger, which the program sets up at start.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        /// <summary>
        /// Worked values: 150 mph ball speed is 67.056 m/s and 100 mph club speed is 44.704 m/s,
        /// giving a smash factor of 1.5. Carry of 750 ft is 228.6 m, deviation of -30 ft is -9.144
        /// m, and a total of 810 ft is 246.888 m. TotalSpin is written with a decimal comma, and
        /// the test expects 3026.5 from it.
        /// </summary>
        private const string ShotComplete =
            "<ShotComplete>" +
            "<DisplayBallSpeed>150</DisplayBallSpeed><ClubHeadSpeed>100</ClubHeadSpeed>" +
            "<BackSpin>3000</BackSpin><SideSpin>-400</SideSpin><TotalSpin>3026,5</TotalSpin>" +
            "<LaunchDirection>-1.5</LaunchDirection><LaunchAngle>12.5</LaunchAngle>" +
            "<ClubPathAngle>2.5</ClubPathAngle><ClubFaceAngle>400</ClubFaceAngle>" +
            "<Carry>750</Carry><Deviation>-30</Deviation><TotalDistance>810</TotalDistance>" +
            "</ShotComplete>";

        [Fact]
        public void E6_shot_is_converted_from_miles_per_hour_and_feet()
        {
            var parser = new BriteTixTruGolfE6DataParser();

            var stroke = parser.ParseStrokeData(ShotComplete);

            var launch = stroke.LaunchData;
            Assert.Equal(67.056, launch.BallSpeed.Value, 6);
            Assert.Equal(44.704, launch.ClubSpeed.Value, 6);
            // The smash factor is the ratio of the converted speeds, 67.056 / 44.704.
            Assert.Equal(1.5, launch.SmashFactor.Value, 9);
            Assert.Equal(3000, launch.BackspinMagnitude);
            // Side spin takes this program's sign.
            Assert.Equal(400, launch.SidespinMagnitude);
            Assert.Equal(3026.5, launch.SpinRate);
            Assert.Equal(12.5, launch.BallVerticalAngle);
            Assert.Equal(-1.5, launch.BallHorizontalAngle);
            Assert.Equal(2.5, launch.ClubPath);
            // An angle past a full turn is no measurement.
            Assert.Null(launch.FaceAngle);

            Assert.Equal(228.6, stroke.LandingFlatImpact.ForwardDistance.Value, 6);
            Assert.Equal(-9.144, stroke.LandingFlatImpact.SideDistance.Value, 6);
            Assert.Equal(246.888, stroke.LandingTotal.ForwardDistance.Value, 6);
            // The flight is computed from the launch: it climbs above the tee.
            Assert.NotEmpty(stroke.BallTrajectoryPoints);
            Assert.Contains(stroke.BallTrajectoryPoints, p => p.Y > 1);
        }

        [Theory]
        // Club speed over 1000 mph is no measurement; no club speed gives smash factor 0.
        [InlineData("<ShotComplete><DisplayBallSpeed>150</DisplayBallSpeed><ClubHeadSpeed>1200</ClubHeadSpeed></ShotComplete>", null)]
        [InlineData("<ShotComplete><DisplayBallSpeed>150</DisplayBallSpeed></ShotComplete>", 0.0)]
        public void E6_smash_factor_is_zero_without_a_valid_club_speed(string message, double? clubSpeed)
        {
            var launch = new BriteTixTruGolfE6DataParser().ParseLaunchData(message);

            Assert.Equal(clubSpeed, launch.ClubSpeed);
            Assert.Equal(0, launch.SmashFactor);
        }

        [Fact]
        public void E6_message_without_a_completed_shot_gives_no_stroke()
        {
            // ShotBegin holds no ShotComplete element, so the parser returns null rather than an
            // empty stroke.
            Assert.Null(new BriteTixTruGolfE6DataParser().ParseStrokeData("<ShotBegin/>"));
        }

        [Theory]
        // Imperial speeds are mph, metric ones km/h; each distance has its own unit.
        [InlineData("imperial", 100, 44.704, "yds", 200, 182.88)]
        [InlineData("metric", 160, 44.444444, "ft", 30, 9.144)]
        [InlineData("undefined", 100, 44.704, "m", 150, 150)]
        public void Pro_studio_shot_data_is_converted_by_its_units(string units, float clubSpeed, double clubSpeedMps, string carryUnit, float carry, double carryMeters)
        {
            // BallSpeed is written as 1.5 times the club speed, so the converted ball speed must
            // be 1.5 times the converted club speed in every unit system.
            var stroke = new BriteTixProStudioDataParser().GetProStudioData(
                "<TORBENIAShotData>" +
                $"<BallSpeed>{clubSpeed * 1.5f}</BallSpeed><ClubheadSpeed>{clubSpeed}</ClubheadSpeed><SmashFactor>1.5</SmashFactor>" +
                "<LaunchAngle>14</LaunchAngle><SpinRate>2800</SpinRate><SpinAxisAngle>-4</SpinAxisAngle>" +
                $"<CurrentUnitSystem>{units}</CurrentUnitSystem>" +
                $"<TotalCarry>{carry}</TotalCarry><TotalCarryUnit>{carryUnit}</TotalCarryUnit><TotalCarryTime>5.5</TotalCarryTime>" +
                "<OffLine>-3</OffLine><OffLineUnit>m</OffLineUnit>" +
                "<Trajectory><BallPosition t=\"0.5\" x=\"1\" y=\"10\" z=\"4\" /></Trajectory>" +
                "</TORBENIAShotData>");

            var launch = stroke.LaunchData;
            Assert.Equal(clubSpeedMps, launch.ClubSpeed.Value, 5);
            Assert.Equal(clubSpeedMps * 1.5, launch.BallSpeed.Value, 4);
            Assert.Equal(14, launch.BallVerticalAngle);
            Assert.Equal(2800, launch.SpinRate);
            Assert.Equal(-4, launch.SpinAxisVertical);
            Assert.Equal(carryMeters, stroke.LandingFlatImpact.ForwardDistance.Value, 3);
            Assert.Equal(-3, stroke.LandingFlatImpact.SideDistance);
            // The sender's x is mirrored, and its y (forward) and z (height) swap places.
            var point = Assert.Single(stroke.BallTrajectoryPoints);
            Assert.Equal((0.5, -1.0, 4.0, 10.0), (point.Time, point.X, point.Y, point.Z));
        }

        [Fact]
        public void Pro_studio_data_that_does_not_read_gives_nothing()
        {
            // An unknown unit system name makes the whole message unreadable, and the parser
            // returns null.
            Assert.Null(new BriteTixProStudioDataParser().GetProStudioData("<TORBENIAShotData><CurrentUnitSystem>parsecs</CurrentUnitSystem></TORBENIAShotData>"));
        }

        [Fact]
        public void Each_port_of_the_set_address_gets_its_receiver_and_the_E6_one_reads_a_shot()
        {
            // Port 0 lets the operating system choose a free port. The chosen ports are read back
            // below and written into the settings.
            var e6 = new TcpListener(IPAddress.Loopback, 0);
            var proStudio = new TcpListener(IPAddress.Loopback, 0);
            e6.Start();
            proStudio.Start();
            var e6Port = ((IPEndPoint)e6.LocalEndpoint).Port;
            var proStudioPort = ((IPEndPoint)proStudio.LocalEndpoint).Port;
            var accepted = new List<TcpClient>();
            using var stop = new CancellationTokenSource();
            var servers = Task.WhenAll(AcceptAll(e6, accepted, stop.Token), AcceptAll(proStudio, new List<TcpClient>(), stop.Token));

            var settings = new HardwareSettings();
            settings.LaunchMonitor.BriteTixIP = "127.0.0.1";
            settings.LaunchMonitor.BriteTixPort = e6Port;
            settings.LaunchMonitor.BriteTixProStudioPort = proStudioPort;

            // AlwaysSearch keeps the search switched on, and PoolSchedulers supplies schedulers
            // that need no UI thread.
            using var service = new ConnectivityService(settings, new DebugSettings(), new AlwaysSearch(), new PoolSchedulers());
            ILaunchMonitorReceiver e6Receiver = null;
            try
            {
                // Both ports of the one address must be reported before any receiver is created.
                WaitFor(() => service.Devices.Count == 2 ? service.Devices : null);
                // Identifiers are split at the colon, and the part after it keys each device by
                // its port.
                var byPort = service.Devices.Items.ToDictionary(d => int.Parse(d.Identifier.Split(':')[1]));
                using (var proStudioReceiver = service.TryCreateReceiver(byPort[proStudioPort]))
                {
                    Assert.IsType<ReceiverProStudio>(proStudioReceiver);
                }

                e6Receiver = service.TryCreateReceiver(byPort[e6Port]);
                Assert.IsType<ReceiverTruGolfE6>(e6Receiver);
                Assert.Equal("BriteTix E6", e6Receiver.Metadata.DeviceDisplayName);

                var states = new List<string>();
                using var complete = new ManualResetEventSlim();
                // The handler may run on another thread, so the list is locked here and wherever
                // it is read. Setting the event on TrackComplete lets the test block until the
                // last state arrives.
                e6Receiver.OnTrackerStateChanged += () =>
                {
                    lock (states) states.Add(e6Receiver.TrackerState.StateString);
                    if (e6Receiver.TrackerState.StateString == "TrackComplete") complete.Set();
                };
                e6Receiver.Connect();
                // Two connections to the E6 port are awaited: the search's test connection and the
                // receiver's own. Send writes to all of them because the test does not know which
                // is which.
                WaitFor(() => accepted.Count >= 2 ? accepted : null);

                Send(accepted, "<ShotBegin/>");
                // ShotBegin alone is expected to raise two state changes, ClubDetected and then
                // TrackConfirmed, before the completed shot is sent.
                WaitFor(() => { lock (states) return states.Count == 2 ? states : null; });
                Send(accepted, ShotComplete);
                Assert.True(complete.Wait(TimeSpan.FromSeconds(10)));

                lock (states) Assert.Equal(new[] { "ClubDetected", "TrackConfirmed", "TrackComplete" }, states);
                Assert.Equal(67.056, e6Receiver.LaunchData.BallSpeed.Value, 6);
                Assert.Equal(228.6, e6Receiver.StrokeData.LandingFlatImpact.ForwardDistance.Value, 6);
            }
            finally
            {
                e6Receiver?.Dispose();
                // Cancelling before the listeners stop makes the accept loops' exceptions match
                // their filter, so the final servers.Wait does not throw.
                stop.Cancel();
                e6.Stop();
                proStudio.Stop();
                lock (accepted) accepted.ForEach(c => c.Dispose());
                servers.Wait(TimeSpan.FromSeconds(5));
            }
        }

        /// <summary>
        /// Accepts clients until cancelled. An exception raised while the token is set ends the
        /// loop quietly. Any other exception faults the task and surfaces in the final Wait.
        /// </summary>
        private static Task AcceptAll(TcpListener listener, List<TcpClient> accepted, CancellationToken token) => Task.Run(async () =>
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    var client = await listener.AcceptTcpClientAsync(token);
                    lock (accepted) accepted.Add(client);
                }
            }
            catch (Exception) when (token.IsCancellationRequested)
            {
            }
        });

        /// <summary>
        /// Writes the message's UTF-8 bytes to every accepted client while holding the list's lock,
        /// the same lock AcceptAll takes when it adds a client.
        /// </summary>
        private static void Send(List<TcpClient> clients, string message)
        {
            var bytes = Encoding.UTF8.GetBytes(message);
            lock (clients)
            {
                foreach (var client in clients)
                {
                    try
                    {
                        client.GetStream().Write(bytes, 0, bytes.Length);
                    }
                    catch (Exception)
                    {
                        // The search's test connection is closed by its side.
                    }
                }
            }
        }

        /// <summary>
        /// Polls the probe every 50 ms for up to 15 s and returns its first non-null result. Probes
        /// signal "not yet" with null, which is why T is constrained to a class.
        /// </summary>
        private static T WaitFor<T>(Func<T> probe) where T : class
        {
            var until = DateTime.UtcNow.AddSeconds(15);
            while (DateTime.UtcNow < until)
            {
                var value = probe();
                if (value != null) return value;
                Thread.Sleep(50);
            }

            throw new TimeoutException("Nothing came within 15 s.");
        }

        private sealed class AlwaysSearch : IShouldSearchForLaunchMonitorDevicesService
        {
            /// <summary>
            /// A BehaviorSubject replays its current value, so every subscriber receives true as
            /// soon as it subscribes.
            /// </summary>
            private readonly BehaviorSubject<bool> _search = new(true);

            public IDisposable Subscribe(IObserver<bool> observer) => _search.Subscribe(observer);

            /// <summary>
            /// Returns an empty disposable and does nothing, leaving the connection to the test's
            /// own Connect call.
            /// </summary>
            public IDisposable TryConnect(ILaunchMonitorReceiver receiver) => Disposable.Empty;
        }

        private sealed class PoolSchedulers : ISchedulers
        {
            /// <summary>
            /// Every scheduler slot, the dispatcher ones included, maps to a pool, thread or
            /// immediate scheduler, so nothing depends on a UI message loop.
            /// </summary>
            public IScheduler CurrentThread => Scheduler.CurrentThread;
            public IScheduler Dispatcher => Scheduler.Default;
            public IScheduler UiDispatcher => Scheduler.Default;
            public IScheduler Immediate => Scheduler.Immediate;
            public IScheduler NewThread => NewThreadScheduler.Default;
            public TaskScheduler TaskScheduler => TaskScheduler.Default;
            public IScheduler Default => Scheduler.Default;
        }
    }
}
