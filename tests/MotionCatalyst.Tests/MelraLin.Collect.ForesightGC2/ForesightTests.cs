/*
 * Parses simulator text messages through MessageBuilder and Parser, merges the parsed shot, spin
 * and club records into a stroke with ForesightDataHelper.GetStrokeData, and reads the simulator's
 * last-shot CSV with ForeSightSimDataHelper. Messages are NAME=VALUE lines ended by a newline or
 * CRLF, passed to MessageBuilder as a char array. GetStrokeData takes a shot id and keeps only
 * readings carrying that id, so a later spin reading or the CSV row can replace values from the
 * shot message. The CSV tests write temporary files and delete them in finally blocks.
 */
using MelraLin.Collect.ForesightGC2;
using MelraLin.Collect.ForesightGC2.Sdk;
using MelraLin.Collect.ForesightGC2.Sim;
using MotionCatalyst.Logging;
using Xunit;

namespace MotionCatalyst.Tests.Collect.ForesightGC2
{
    /// <summary>
    /// Foresight launch monitors: the simulator's NAME=VALUE messages turned into shot, spin and club
    /// readings, the readings of one shot merged into its stroke, and the simulator's LastShot.CSV.
    /// </summary>
    public class ForesightTests
    {
        static ForesightTests()
        {
            // The helpers log through the Collect logger, which the program sets up at start.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        /// <summary>
        /// The keys must be spelled exactly as here, AZIMTHDEG and ELIVATDEG included, for their
        /// values to be found.
        /// </summary>
        private const string Shot =
            "MSGID=SHOT\nSHOT_ID=7\nLM_INDEX=1\nSPEED=67.5\nAZIMTHDEG=-1.5\nELIVATDEG=12.25\n" +
            "BACKSPIN_SPIN=2500\nSIDESPIN_SPIN=-300\nTOTALSPIN_SPIN=2518\nMSEC_SINCE_CONTACT=1.5\n";

        /// <summary>
        /// CRLF line endings, unlike Shot, so both line endings are covered; ELOFT_DEG, not
        /// LOFT_DEG, ends up as the dynamic loft.
        /// </summary>
        private const string Club =
            "MSGID=HMT\r\nSHOT_ID=7\r\nLM_INDEX=1\r\nCLUBSPEED_MPH=100\r\nFACE_T_DEG=1.5\r\nHPATH_DEG=-2\r\nVPATH_DEG=-3.5\r\n" +
            "LIE_DEG=60\r\nLOFT_DEG=14\r\nELOFT_DEG=13\r\n";

        private static MessageBuilder Message(string text) => new MessageBuilder(text.ToCharArray());

        [Fact]
        public void Shot_message_gives_ball_speed_launch_angles_and_spin()
        {
            var message = Message(Shot);
            // SPEED is taken as m/s with no conversion: 67.5 in, 67.5 out.
            var shot = Parser.ParseShotMessage(message);

            Assert.Equal("SHOT", message.GetMessageID());
            Assert.Equal((7, 1), (shot.ShotID, shot.LMIndex));
            Assert.Equal(67.5, shot.SpeedMetersPerSecond);
            Assert.Equal(-1.5, shot.AzimuthDegrees);
            Assert.Equal(12.25, shot.ElevationDegrees);
            Assert.Equal((2500.0, -300.0, 2518.0), (shot.BackSpinRpm, shot.SideSpinRpm, shot.TotalSpinRpm));
            Assert.Equal(1.5, shot.MsSinceContact);
        }

        [Fact]
        public void Message_with_a_non_ascii_value_is_parsed()
        {
            // A value with an accented character must come back character for character.
            var message = Message("MSGID=PLAYER\nNAME=Jos\u00e9\n");

            Assert.Equal("PLAYER", message.GetMessageID());
            Assert.Equal("Jos\u00e9", message.GetMessageValue("NAME"));
        }

        [Fact]
        public void Club_message_without_the_extended_block_marks_those_values_not_available()
        {
            // Only the basic club block; the keys after FACE_T_DEG are absent.
            var club = Parser.ParseHeadMeasurementData(Message("SHOT_ID=3\nLM_INDEX=0\nCLUBSPEED_MPH=95.5\nFACE_T_DEG=-1\n"));

            Assert.Equal(95.5, club.ClubSpeedMph);
            Assert.Equal(-1, club.FaceAngleDegrees);
            // Absent extended values read as the Parser.NOT_AVAILABLE marker.
            Assert.Equal(Parser.NOT_AVAILABLE, club.LieDegrees);
            Assert.Equal(Parser.NOT_AVAILABLE, club.EffectiveLoftDegrees);
        }

        [Fact]
        public void Stroke_merges_the_shot_spin_and_club_readings_of_its_shot()
        {
            var shot = Parser.ParseShotMessage(Message(Shot));
            var spin = Parser.ParseSpinData(Message("SHOT_ID=7\nLM_INDEX=1\nBACKSPIN_SPIN=2600\nSIDESPIN_SPIN=-250\nTOTALSPIN_SPIN=2612\n"));
            var club = Parser.ParseHeadMeasurementData(Message(Club));

            // The first argument is the shot id that every reading is matched against.
            var stroke = ForesightDataHelper.GetStrokeData(7, shot, spin, club);

            var launch = stroke.LaunchData;
            Assert.Equal(67.5, launch.BallSpeed);
            Assert.Equal(12.25, launch.BallVerticalAngle);
            Assert.Equal(-1.5, launch.BallHorizontalAngle);
            // The later spin reading of the same shot replaces the spin of the shot reading.
            Assert.Equal((2612.0, 2600.0, -250.0), (launch.SpinRate.Value, launch.BackspinMagnitude.Value, launch.SidespinMagnitude.Value));
            Assert.Equal(90, launch.SpinAxisHorizontal);
            // Club speed in mph becomes m/s, and the smash factor is ball over club speed.
            Assert.Equal(44.704, launch.ClubSpeed.Value, 6);
            // 67.5 / 44.704 is about 1.51; ball speed stays in m/s as parsed.
            Assert.Equal(67.5 / 44.704, launch.SmashFactor.Value, 6);
            // Attack angle comes from VPATH_DEG, club path from HPATH_DEG, face from FACE_T_DEG
            // and dynamic loft from ELOFT_DEG (13, not LOFT_DEG's 14).
            Assert.Equal((-3.5, -2.0, 1.5, 13.0), (launch.AttackAngle.Value, launch.ClubPath.Value, launch.FaceAngle.Value, launch.DynamicLoft.Value));
        }

        [Fact]
        public void Readings_of_another_shot_are_left_out()
        {
            var shot = Parser.ParseShotMessage(Message(Shot));
            // Shot id 6 against stroke 7: this spin reading and the club reading must be ignored.
            var oldSpin = Parser.ParseSpinData(Message("SHOT_ID=6\nLM_INDEX=1\nTOTALSPIN_SPIN=9999\n"));
            var oldClub = Parser.ParseHeadMeasurementData(Message(Club.Replace("SHOT_ID=7", "SHOT_ID=6")));

            var launch = ForesightDataHelper.GetStrokeData(7, shot, oldSpin, oldClub).LaunchData;

            // 2518 is the shot message's own TOTALSPIN_SPIN, kept because the spin reading belongs
            // to another shot.
            Assert.Equal(2518, launch.SpinRate);
            Assert.Null(launch.ClubSpeed);
            Assert.Null(launch.SmashFactor);
        }

        [Fact]
        public void Last_shot_file_of_the_simulator_is_read_and_overrides_the_readings_of_its_shot()
        {
            // Current layout: shot id in the second column, then (skipping one) total, launch angle, time,
            // ball speed, carry, max speed, roll, side angle, spin, hang time, heights, back and side spin, ...
            var file = new FileInfo(Path.Combine(Path.GetTempPath(), $"LastShot_{Guid.NewGuid():N}.csv"));
            File.WriteAllLines(file.FullName,
            [
                "header",
                "x,7,0,245.5,13.5,0,150.2,228.25,151,17.25,-2.5,2750,6.1,31.5,0,2700,-450,1,2,3,4,5",
            ]);
            try
            {
                Assert.True(new ForeSightSimDataHelper().TryReadLastSimulatorFileShotData(file, 2, out var fileData));

                Assert.Equal(7, fileData.ShotID);
                Assert.Equal(150.2, fileData.BallSpeed);
                Assert.Equal(13.5, fileData.LaunchAngle);
                Assert.Equal(-2.5, fileData.Azimuth);
                Assert.Equal((2750.0, 2700.0, -450.0), (fileData.TotalSpin, fileData.BackSpin, fileData.SideSpin));
                Assert.Equal((228.25, 245.5, 31.5), (fileData.Carry, fileData.Totaldistance, fileData.Peakheight));

                // The file row for shot 7 replaces the ball speed (67.5 becomes 150.2) and the
                // spin rate (2518 becomes 2750), and supplies carry and total distance.
                var stroke = ForesightDataHelper.GetStrokeData(7, Parser.ParseShotMessage(Message(Shot)), lastSimulatorShotFileData: fileData);
                Assert.Equal(150.2, stroke.LaunchData.BallSpeed);
                Assert.Equal(2750, stroke.LaunchData.SpinRate);
                Assert.Equal(228.25, stroke.LandingFlatImpact.ForwardDistance);
                Assert.Equal(245.5, stroke.LandingTotal.ForwardDistance);
            }
            finally
            {
                // Deleted in finally, so a failed assertion leaves no temporary file behind.
                file.Delete();
            }
        }

        [Fact]
        public void Last_shot_file_with_a_short_row_is_not_read()
        {
            var file = new FileInfo(Path.Combine(Path.GetTempPath(), $"LastShot_{Guid.NewGuid():N}.csv"));
            // The data row has only five columns, too few for the fields the reader takes, so it
            // returns false.
            File.WriteAllLines(file.FullName, ["header", "x,7,0,245.5,13.5"]);
            try
            {
                Assert.False(new ForeSightSimDataHelper().TryReadLastSimulatorFileShotData(file, 2, out _));
            }
            finally
            {
                file.Delete();
            }
        }
    }
}
