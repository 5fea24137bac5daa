using System.Net;
using System.Net.Sockets;
using System.Text;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.GaldaRio;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.Utils;
using MotionCatalyst.Logging;
using Xunit;

namespace MotionCatalyst.Tests.Collect.GaldaRio
{
    /// <summary>
    /// GaldaRio launch monitor (MelraLin client): the XML result turned into shot data (spin from its
    /// side and back components, flight and club paths from polynomials), and the receiver reading
    /// status and result documents from a listener on this machine.
    /// </summary>
    public class GaldaRioReceiverTests
    {
        static GaldaRioReceiverTests()
        {
            // Parser and receiver log through the Collect logger, which the program sets up at start.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        // A 5 s flight: forward 30 m/s (PolyX -> Z), sideways 1 m/s (PolyY -> X), height 25t - 5t^2 (PolyZ -> Y).
        private const string Result =
            "<GaldaRioResult>" +
            "<ClubheadSpeed>45,5</ClubheadSpeed><LaunchSpeed>66.2</LaunchSpeed><Smash>1,45</Smash>" +
            "<LaunchElev>14.5</LaunchElev><LaunchAzim>-2.5</LaunchAzim>" +
            "<BackspinMod>500</BackspinMod><SidespinMod>500</SidespinMod>" +
            "<CarryDist>150.4</CarryDist><Lateral>-3,2</Lateral><FlightTime>5</FlightTime><TotalDist>170</TotalDist>" +
            "<PolyX>0;30</PolyX><PolyY>0;1</PolyY><PolyZ>0;25;-5</PolyZ>" +
            "</GaldaRioResult>";

        [Fact]
        public void Result_gives_ball_speed_launch_angles_spin_landing_and_flight_path()
        {
            var parser = new GaldaRioDataParser();

            var stroke = parser.ParseStrokeData(Result);

            var launch = stroke.LaunchData;
            Assert.Equal(45.5, launch.ClubSpeed);
            Assert.Equal(66.2, launch.BallSpeed);
            Assert.Equal(1.45, launch.SmashFactor);
            Assert.Equal(14.5, launch.BallVerticalAngle);
            Assert.Equal(-2.5, launch.BallHorizontalAngle);
            // Equal side and back spin: the axis tilts 45 degrees and the total is 500 * sqrt(2), rounded.
            Assert.Equal(45, launch.SpinAxisVertical.Value, 9);
            Assert.Equal(707, launch.SpinRate);
            Assert.Equal(90, launch.SpinAxisHorizontal);

            Assert.Equal(150.4, stroke.LandingFlatImpact.ForwardDistance);
            Assert.Equal(-3.2, stroke.LandingFlatImpact.SideDistance);
            Assert.Equal(5, stroke.LandingFlatImpact.Time);
            Assert.Equal(170, stroke.LandingTotal.ForwardDistance);

            // 100 samples over the flight time; missing coefficients count as 0.
            Assert.Equal(100, stroke.BallTrajectoryPoints.Count);
            var point = stroke.BallTrajectoryPoints[40];
            Assert.Equal(2.0, point.Time, 5);
            Assert.Equal(60.0, point.Z, 4);
            Assert.Equal(2.0, point.X, 4);
            Assert.Equal(30.0, point.Y, 4);
            Assert.Null(stroke.ClubTrajectoryPoints);

            // The launch message of this monitor is the launch part of its result.
            Assert.Equal(66.2, parser.ParseLaunchData(Result).BallSpeed);
        }

        [Theory]
        // A zero Mod value falls back to the Mag value of the same spin.
        [InlineData("<BackspinMod>0</BackspinMod><BackspinMag>3000</BackspinMag><SidespinMod>1000</SidespinMod>", 3162.0, 18.435)]
        // Without side spin the total is the back spin, axis 0.
        [InlineData("<BackspinMod>2500</BackspinMod><SidespinMod>0</SidespinMod><SidespinMag>0</SidespinMag>", 2500.0, 0.0)]
        // Without any spin values neither is known.
        [InlineData("", null, null)]
        public void Spin_rate_and_axis_come_from_the_side_and_back_components(string spin, double? rate, double? axis)
        {
            var launch = new GaldaRioDataParser().ParseStrokeData($"<GaldaRioResult>{spin}</GaldaRioResult>").LaunchData;

            Assert.Equal(rate, launch.SpinRate);
            if (axis is null)
            {
                Assert.Null(launch.SpinAxisVertical);
            }
            else
            {
                Assert.Equal(axis.Value, launch.SpinAxisVertical.Value, 3);
            }
        }

        [Fact]
        public void Club_path_uses_the_pre_impact_polynomials_before_impact_and_the_post_ones_after()
        {
            var stroke = new GaldaRioDataParser().ParseStrokeData(
                "<GaldaRioResult><ClubPrcInfo>" +
                "<PrePolyX>1;2</PrePolyX><PrePolyY>0;0;3</PrePolyY><PrePolyZ>5</PrePolyZ>" +
                "<PostPolyX>-1;4</PostPolyX><PostPolyY>0</PostPolyY><PostPolyZ>0;1</PostPolyZ>" +
                "<Points>" +
                "<Point><Time>0.5</Time><Speed>40</Speed><Offset>2</Offset></Point>" +
                "<Point><Time>-1</Time><Speed>45</Speed><Offset>1</Offset></Point>" +
                "<Point><Time>2</Time><Speed>41</Speed></Point>" +
                "</Points></ClubPrcInfo></GaldaRioResult>");

            var points = stroke.ClubTrajectoryPoints;
            // Pre-impact points come first; a point without an offset is left out.
            Assert.Equal(2, points.Count);
            Assert.Equal((-1.0, -1.0, 5.0, 3.0, 45.0), (points[0].Time, points[0].X, points[0].Y, points[0].Z, points[0].Speed));
            Assert.Equal((0.5, 1.0, 0.5, 0.0, 2.0), (points[1].Time, points[1].X, points[1].Y, points[1].Z, points[1].Offset));
        }

        [Fact]
        public void Receiver_reads_status_and_result_documents_from_the_monitor()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var address = new LaunchMonitorAddress(listener.LocalEndpoint.ToString(), LaunchMonitorTypeEnum.GaldaRio);
            var id = new LaunchMonitorIdentifier(address.Address, LaunchMonitorTypeEnum.GaldaRio);
            var receiver = new Receiver(id, address, new LoopbackConnections(), new LaunchMonitorMetadata(id));
            var states = new List<string>();
            using var complete = new ManualResetEventSlim();
            using var sensor = new ManualResetEventSlim();
            receiver.OnTrackerStateChanged += () =>
            {
                lock (states) states.Add(receiver.TrackerState.StateString);
                if (receiver.TrackerState.StateString == "TrackComplete") complete.Set();
            };
            receiver.OnSensorStateChanged += sensor.Set;
            try
            {
                receiver.Connect();
                using var monitor = listener.AcceptTcpClient();

                Send(monitor, "<GaldaRioExtendedStatus><Connected>Radar connected</Connected></GaldaRioExtendedStatus>");
                Assert.True(sensor.Wait(TimeSpan.FromSeconds(10)));
                Send(monitor, "<GaldaRioTrackingStatus>Tracking</GaldaRioTrackingStatus>");
                WaitUntil(() => { lock (states) return states.Contains("ClubDetected"); });
                Send(monitor, Result);
                Assert.True(complete.Wait(TimeSpan.FromSeconds(10)));

                Assert.Equal("Radar connected", receiver.SensorState.StateString);
                // A plain "Tracking" report is shown as a detected club right after it.
                lock (states) Assert.Equal(new[] { "Tracking", "ClubDetected", "TrackComplete" }, states);
                Assert.Equal(66.2, receiver.StrokeData.LaunchData.BallSpeed);
            }
            finally
            {
                receiver.Dispose();
                listener.Stop();
            }
        }

        private static void Send(TcpClient client, string message)
        {
            var bytes = Encoding.UTF8.GetBytes(message);
            client.GetStream().Write(bytes, 0, bytes.Length);
        }

        private static void WaitUntil(Func<bool> condition)
        {
            var until = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < until, "Timed out.");
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Connects to the address the receiver was given, as the connectivity service does.
        /// </summary>
        private sealed class LoopbackConnections : ILaunchMonitorNetworkClientConnectionFactory
        {
            public IValuedDisposable<TcpClient> Connect(LaunchMonitorIdentifier id, LaunchMonitorAddress address)
            {
                var client = new TcpClient();
                client.Connect(IPEndPoint.Parse(address.Address));
                return new ValuedCompositeDisposable<TcpClient>(client, client);
            }
        }
    }
}
