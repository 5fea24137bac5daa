using TelnoRen.Collect.TrackMan;
using TelnoRen.Services.Logging;
using Xunit;

namespace MotionCatalyst.Tests.CollectTrackMan
{
    /// <summary>
    /// TrackMan launch monitor: the XML messages its software sends, turned into shot data.
    /// (TrackManClient looks up a Windows service when the type is first used, so it is not run here.)
    /// </summary>
    public class TrackManDataParserTests
    {
        static TrackManDataParserTests()
        {
            // A bad trajectory point is logged; a plain logger keeps it off the registry fallback.
            var dir = new DirectoryInfo(Path.GetTempPath());
            Log.Init(new LoggingService(LoggingService.LogServiceType.Debug, dir, dir));
        }

        private static string Landing(string name, string valid, double carry) =>
            $"<{name}><Valid>{valid}</Valid><Time>5.5</Time><Carry>{carry}</Carry><Side>-2.5</Side>" +
            $"<HorizontalAngle>1.5</HorizontalAngle><VerticalAngle>40</VerticalAngle><Speed>20</Speed></{name}>";

        [Fact]
        public void StrokeData_IsConvertedToShotData()
        {
            var message =
                "<StrokeData>" +
                "<LaunchData><ClubSpeed>42.1</ClubSpeed><BallSpeed>61.5</BallSpeed><SmashFactor>1.46</SmashFactor>" +
                "<BallVerticalAngle>14.2</BallVerticalAngle><SpinRate>6500</SpinRate><AttackAngle>-4.1</AttackAngle></LaunchData>" +
                Landing("LandingDataLastMeasured", "True", 150.5) +
                Landing("LandingDataFlatImpact", "False", 151) +
                Landing("LandingDataTotal", "true", 160) +
                "<BallTrajectoryData><Trajectory>" +
                "<BallPosition Time=\"0\" X=\"0\" Y=\"0\" Z=\"0\" />" +
                "<BallPosition Time=\"0.5\" X=\"30.25\" Y=\"6.5\" Z=\"-0.75\" />" +
                "</Trajectory></BallTrajectoryData>" +
                "</StrokeData>";

            var stroke = new TrackManDataParser().ParseStrokeData(message);

            Assert.Equal(42.1, stroke.LaunchData.ClubSpeed);
            Assert.Equal(61.5, stroke.LaunchData.BallSpeed);
            Assert.Equal(1.46, stroke.LaunchData.SmashFactor);
            Assert.Equal(14.2, stroke.LaunchData.BallVerticalAngle);
            Assert.Equal(6500, stroke.LaunchData.SpinRate);
            Assert.Equal(-4.1, stroke.LaunchData.AttackAngle);
            // Values the message does not carry stay unset.
            Assert.Null(stroke.LaunchData.FaceAngle);

            Assert.True(stroke.LandingLastMeasured.Valid);
            Assert.Equal(150.5, stroke.LandingLastMeasured.Carry);
            Assert.False(stroke.LandingFlatImpact.Valid);
            Assert.Equal(151, stroke.LandingFlatImpact.Carry);
            Assert.True(stroke.LandingTotal.Valid);
            Assert.Equal(160, stroke.LandingTotal.Carry);
            Assert.Equal(-2.5, stroke.LandingTotal.Side);
            Assert.Equal(5.5, stroke.LandingTotal.Time);

            Assert.Equal(2, stroke.BallTrajectoryPoints.Count);
            var point = stroke.BallTrajectoryPoints[1];
            Assert.Equal(0.5, point.Time);
            Assert.Equal(30.25, point.X);
            Assert.Equal(6.5, point.Y);
            Assert.Equal(-0.75, point.Z);
        }

        [Fact]
        public void Trajectory_StopsAtABadPoint_AndKeepsThePointsBeforeIt()
        {
            var message =
                "<StrokeData><BallTrajectoryData><Trajectory>" +
                "<BallPosition Time=\"0.1\" X=\"1\" Y=\"2\" Z=\"3\" />" +
                "<BallPosition Time=\"0.2\" X=\"n/a\" Y=\"2\" Z=\"3\" />" +
                "<BallPosition Time=\"0.3\" X=\"1\" Y=\"2\" Z=\"3\" />" +
                "</Trajectory></BallTrajectoryData></StrokeData>";

            var stroke = new TrackManDataParser().ParseStrokeData(message);

            var point = Assert.Single(stroke.BallTrajectoryPoints);
            Assert.Equal(0.1, point.Time);
        }

        [Fact]
        public void StateAndConditionMessages_AreRead()
        {
            var parser = new TrackManDataParser();

            Assert.Equal("Armed", parser.ParseSensorState("<SensorState>Armed</SensorState>").StateString);
            Assert.Equal("Tracking", parser.ParseTrackerState("<TrackerState>Tracking</TrackerState>").StateString);

            var conditions = parser.ParseStrokeConditions(
                "<StrokeConditions><PlayerName>Ann</PlayerName><PlayerID>17</PlayerID><CourseName>Links</CourseName>" +
                "<Hole>9</Hole><BallName>Pro V1</BallName><ClubName>Driver</ClubName></StrokeConditions>");

            Assert.Equal("Ann", conditions.PlayerName);
            Assert.Equal(17u, conditions.PlayerID);
            Assert.Equal("Links", conditions.CourseName);
            Assert.Equal(9u, conditions.Hole);
            Assert.Equal("Pro V1", conditions.BallName);
            Assert.Equal("Driver", conditions.ClubName);
        }
    }
}
