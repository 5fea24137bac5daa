using System.Net;
using System.Net.Sockets;
using System.Text;
using TelnoRen.Collect.Galdario;
using TelnoRen.Collect.GaldaRio;
using TelnoRen.Services.Logging;
using Xunit;

namespace MotionCatalyst.Tests.CollectGaldaRio
{
    /// <summary>
    /// GaldaRio launch monitor: the XML result documents turned into shot data, the tracker state
    /// after a shot, and the client reading documents from a loopback socket.
    /// </summary>
    public class GaldaRioTests
    {
        static GaldaRioTests()
        {
            // The parser and the client log through both loggers; plain ones keep them off the registry fallback.
            var dir = new DirectoryInfo(Path.GetTempPath());
            Log.Init(new LoggingService(LoggingService.LogServiceType.Debug, dir, dir));
            MotionCatalyst.Logging.Log.Init(new MotionCatalyst.Logging.LoggingService(MotionCatalyst.Logging.LoggingService.LogServiceType.Broker));
        }

        // A 6 s flight: X grows 10 m/s (PolyX -> Z), height 20t - 4.9t^2 (PolyZ -> Y); commas as decimal points.
        private const string Result =
            "<GaldaRioResult>" +
            "<ClubheadSpeed>95,5</ClubheadSpeed><LaunchSpeed>140.2</LaunchSpeed><Smash>1,47</Smash>" +
            "<LaunchElev>12.5</LaunchElev><LaunchAzim>-1.5</LaunchAzim>" +
            "<BackspinMod>3000</BackspinMod><SidespinMod>1000</SidespinMod>" +
            "<CarryDist>210.4</CarryDist><Lateral>-3,2</Lateral><FlightTime>6</FlightTime><TotalDist>230</TotalDist>" +
            "<PolyX>0;10;0;0;0</PolyX><PolyY>0;0;0;0;0</PolyY><PolyZ>0;20;-4,9;0;0</PolyZ>" +
            "<PlayerName>Ann</PlayerName><ClubBallName>7 Iron</ClubBallName>" +
            "</GaldaRioResult>";

        [Fact]
        public void Result_IsConvertedToShotData()
        {
            var parser = new GaldaRioDataParser();

            var stroke = parser.ParseStrokeData(Result);
            var conditions = parser.ParseStrokeConditions(Result);

            var launch = stroke.LaunchData;
            Assert.Equal(95.5, launch.ClubSpeed);
            Assert.Equal(140.2, launch.BallSpeed);
            Assert.Equal(1.47, launch.SmashFactor);
            Assert.Equal(12.5, launch.BallVerticalAngle);
            Assert.Equal(-1.5, launch.BallHorizontalAngle);
            // Total spin is the length of (sidespin, backspin); the axis tilts by atan2(side, back).
            Assert.Equal(3162, launch.SpinRate);
            Assert.Equal(18.435, launch.SpinAxisVertical.Value, 3);
            Assert.Equal(90, launch.SpinAxisHorizontal);

            Assert.Equal(210.4, stroke.LandingFlatImpact.Carry);
            Assert.Equal(-3.2, stroke.LandingFlatImpact.Side);
            Assert.Equal(6, stroke.LandingFlatImpact.Time);
            Assert.Equal(230, stroke.LandingTotal.Carry);

            Assert.Equal(100, stroke.BallTrajectoryPoints.Count);
            var middle = stroke.BallTrajectoryPoints[50];
            Assert.Equal(3.0, middle.Time, 4);
            Assert.Equal(30.0, middle.Z, 4);
            Assert.Equal(0.0, middle.X, 4);
            Assert.Equal(15.9, middle.Y, 4);

            Assert.Equal("Ann", conditions.PlayerName);
            Assert.Equal("7 Iron", conditions.ClubName);
        }

        [Fact]
        public void Result_WithoutModValuesOrFlightTime_UsesMagnitudesAndHasNoTrajectory()
        {
            var parser = new GaldaRioDataParser();

            var stroke = parser.ParseStrokeData(
                "<GaldaRioResult><BackspinMod>0</BackspinMod><BackspinMag>2500</BackspinMag><SidespinMag>0</SidespinMag></GaldaRioResult>");

            Assert.Equal(2500, stroke.LaunchData.SpinRate);
            Assert.Equal(0, stroke.LaunchData.SpinAxisVertical);
            Assert.Null(stroke.BallTrajectoryPoints);
        }

        [Fact]
        public void TrackerState_IsFinishedOnceAfterAShot()
        {
            var parser = new GaldaRioDataParser();
            const string status = "<GaldaRioStatus>Ready</GaldaRioStatus>";

            Assert.Equal("Tracking", parser.ParseTrackerState("<GaldaRioTrackingStatus>Tracking</GaldaRioTrackingStatus>").StateString);
            Assert.Equal("N/A", parser.ParseTrackerState(status).StateString);

            parser.ParseStrokeData(Result);

            Assert.Equal("Finished", parser.ParseTrackerState(status).StateString);
            Assert.Equal("N/A", parser.ParseTrackerState(status).StateString);
        }

        [Fact]
        public void Client_ReadsDocumentsFromLoopbackSocket_AndNoticesTheClose()
        {
            // The client connects to the GaldaRio software's port on this machine.
            var listener = new TcpListener(IPAddress.Loopback, 1248);
            listener.Start();
            var client = new GaldaRioClient();
            try
            {
                using var finished = new ManualResetEventSlim();
                using var closed = new ManualResetEventSlim();
                // The result sets stroke data, conditions and, last, the finished tracker state.
                client.OnTrackerStateChanged += () => { if (client.TrackerState.StateString == "Finished") finished.Set(); };
                client.OnClientClosed += closed.Set;

                client.Connect();
                using (var server = listener.AcceptTcpClient())
                {
                    Assert.True(client.IsDeviceConnected);
                    Assert.Equal(1248, client.Port);

                    // Two documents in one zero-terminated message: a tracking status, then the result.
                    var message = "<?xml version=\"1.0\"?><GaldaRioTrackingStatus>Tracking</GaldaRioTrackingStatus>" +
                                  "<?xml version=\"1.0\"?>" + Result + "\0";
                    var bytes = Encoding.UTF8.GetBytes(message);
                    server.GetStream().Write(bytes, 0, bytes.Length);

                    Assert.True(finished.Wait(TimeSpan.FromSeconds(10)));
                    Assert.Equal(140.2, client.StrokeData.LaunchData.BallSpeed);
                    Assert.Equal("Ann", client.StrokeConditions.PlayerName);
                }

                Assert.True(closed.Wait(TimeSpan.FromSeconds(10)));
                Assert.False(client.IsDeviceConnected);
            }
            finally
            {
                client.Dispose();
                listener.Stop();
            }
        }
    }
}
