/*
 * Builds native golf, short-game, begin-tracking and status records in memory and turns them into
 * managed results with the FromNative helpers. It then checks what the data parser derives from a
 * golf result. A NativeRecord<T> starts as a zeroed buffer sized to T's unmanaged layout, takes
 * writes at the offsets Marshal reports for named fields, and is marshalled to a T when read.
 * Shot() gives a full golf record that tests override field by field before Managed converts it.
 * ParseLaunchData and ParseStrokeData then read the resulting GolfResult.
 */
using System.Runtime.InteropServices;
using System.Text;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.GaldaRioNew;
using MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Golf;
using MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport;
using MotionCatalyst.Logging;
using Xunit;

namespace MotionCatalyst.Tests.Collect.GaldaRioNew
{
    /// <summary>
    /// The GaldaRio radar's golf SDK hands over each shot as a native result record. These tests
    /// lay such a record out in bytes, read it the way the SDK callback does, and check the launch,
    /// landing and trajectory data the receiver reports from it.
    /// </summary>
    public class GaldaRioNewShotTests
    {
        /// <summary>
        /// Runs once, before the first member of the class is used, so Log is set up before any
        /// record is converted or parsed.
        /// </summary>
        static GaldaRioNewShotTests()
        {
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        /// <summary>A zeroed native record of type T, written field by field at the native offsets.</summary>
        private sealed class NativeRecord<T> where T : struct
        {
            /// <summary>
            /// Marshal.SizeOf gives T's unmanaged size, not its managed one. The array starts all
            /// zero, so any field a test never writes reads back as zero, false or an empty string.
            /// </summary>
            private readonly byte[] _bytes = new byte[Marshal.SizeOf<T>()];

            public NativeRecord<T> Float(string field, float value, int index = 0)
            {
                // Array fields sit inline in the record, so element i lies i floats past the
                // field's start. For a field at offset 40, index 2 is written at 48.
                var at = (int)Marshal.OffsetOf<T>(field) + index * sizeof(float);
                // The four bytes go in the machine's byte order, which is the order PtrToStructure
                // reads them back in.
                BitConverter.TryWriteBytes(_bytes.AsSpan(at), value);
                return this;
            }

            public NativeRecord<T> Floats(string field, params float[] values)
            {
                // Values go to elements 0, 1, 2 and so on in order. Elements past the last given
                // value keep whatever the buffer already held.
                for (var i = 0; i < values.Length; i++)
                {
                    Float(field, values[i], i);
                }

                return this;
            }

            public NativeRecord<T> Int(string field, int value)
            {
                BitConverter.TryWriteBytes(_bytes.AsSpan((int)Marshal.OffsetOf<T>(field)), value);
                return this;
            }

            public NativeRecord<T> Flag(string field)
            {
                // Only the field's first byte is set to 1. A bool read from that storage is
                // non-zero and so true, whether it spans one byte or four on a little-endian
                // machine.
                _bytes[(int)Marshal.OffsetOf<T>(field)] = 1;
                return this;
            }

            public NativeRecord<T> Text(string field, string value)
            {
                // No terminator is written. The zeroed buffer after the text ends it, as long as
                // the text is shorter than the field.
                Encoding.UTF8.GetBytes(value).CopyTo(_bytes, (int)Marshal.OffsetOf<T>(field));
                return this;
            }

            public T Read()
            {
                // Pinning stops the garbage collector from moving the array while PtrToStructure
                // copies from its address.
                var handle = GCHandle.Alloc(_bytes, GCHandleType.Pinned);
                try
                {
                    return Marshal.PtrToStructure<T>(handle.AddrOfPinnedObject());
                }
                finally
                {
                    // Freed in finally, so the pin is released even when marshalling throws. Each
                    // Read yields a fresh T from the bytes as they are at that moment.
                    handle.Free();
                }
            }
        }

        /// <summary>
        /// Each call returns a new record, so a test can chain further writes that overwrite these
        /// values at the same offsets without touching other tests. Only club speed and launch
        /// speed get their availability flags. Every value here is a binary fraction that a float
        /// holds exactly, so the exact asserts against doubles hold.
        /// </summary>
        private static NativeRecord<NativeGolfResult> Shot() => new NativeRecord<NativeGolfResult>()
            .Text(nameof(NativeGolfResult.Guid), "5f0c2a")
            .Flag(nameof(NativeGolfResult.ClubSpeedAvailable)).Float(nameof(NativeGolfResult.ClubSpeed), 45f)
            .Flag(nameof(NativeGolfResult.LaunchSpeedAvailable)).Float(nameof(NativeGolfResult.LaunchSpeed), 67.5f)
            .Float(nameof(NativeGolfResult.SmashFactor), 1.5f)
            .Float(nameof(NativeGolfResult.LaunchElevDeg), 12.25f)
            .Float(nameof(NativeGolfResult.LaunchAzimDeg), -1.5f)
            .Int(nameof(NativeGolfResult.BackspinRpm), 3000)
            .Int(nameof(NativeGolfResult.SidespinRpm), 1000)
            .Float(nameof(NativeGolfResult.AttackAngleDeg), -3.5f)
            .Float(nameof(NativeGolfResult.ClubFaceAngleDeg), 1.25f)
            .Float(nameof(NativeGolfResult.DynamicLoftDeg), 14f)
            .Float(nameof(NativeGolfResult.ClubPathDeg), -2f)
            .Float(nameof(NativeGolfResult.SwingPlaneTiltDeg), 55f)
            .Float(nameof(NativeGolfResult.SwingPlaneRotationDeg), 4f)
            .Float(nameof(NativeGolfResult.CarryDistance), 180.5f)
            .Float(nameof(NativeGolfResult.LateralCarryDistance), -7.25f)
            .Float(nameof(NativeGolfResult.FlightTime), 5f)
            .Float(nameof(NativeGolfResult.TotalDistance), 195f)
            // Ball flight as quartics of time: x(t) = 1 + 2t, y(t) = t², z(t) = 3.
            .Floats(nameof(NativeGolfResult.PolyX), 1f, 2f, 0f, 0f, 0f)
            .Floats(nameof(NativeGolfResult.PolyY), 0f, 0f, 1f, 0f, 0f)
            .Floats(nameof(NativeGolfResult.PolyZ), 3f, 0f, 0f, 0f, 0f)
            // Club head before impact x = 1 + 2t + 3t², after impact x = 10t; y and z from their own polynomials.
            .Floats(nameof(NativeGolfResult.PreClubPolyX), 1f, 2f, 3f)
            .Floats(nameof(NativeGolfResult.PreClubPolyY), 0f, 4f, 0f)
            .Floats(nameof(NativeGolfResult.PreClubPolyZ), 5f, 0f, 0f)
            .Floats(nameof(NativeGolfResult.PostClubPolyX), 0f, 10f, 0f)
            .Floats(nameof(NativeGolfResult.PostClubPolyY), 0f, 0f, 1f)
            .Floats(nameof(NativeGolfResult.PostClubPolyZ), 7f, 0f, 0f)
            .Floats(nameof(NativeGolfResult.ClubSpeedPointsSmoothTime), -0.5f, 0.25f)
            .Floats(nameof(NativeGolfResult.ClubSpeedPointsSmoothSpeed), 40f, 44f);

        private static GolfResult Managed(NativeRecord<NativeGolfResult> record)
        {
            // Read marshals the current bytes, and GolfResultFromNative fills a managed GolfResult
            // from that struct.
            GolfResultHelper.GolfResultFromNative(record.Read(), out var result);
            return result;
        }

        [Fact]
        public void Shot_record_gives_club_ball_and_spin_launch_data()
        {
            var result = Managed(Shot());
            var launch = GaldaRioNewDataParser.ParseLaunchData(result);

            Assert.Equal("5f0c2a", result.Guid);
            Assert.Equal(45, launch.ClubSpeed);
            Assert.Equal(67.5, launch.BallSpeed);
            Assert.Equal(1.5, launch.SmashFactor);
            Assert.Equal(12.25, launch.BallVerticalAngle);
            Assert.Equal(-1.5, launch.BallHorizontalAngle);
            Assert.Equal((-3.5, 1.25, 14d, -2d), (launch.AttackAngle, launch.FaceAngle, launch.DynamicLoft, launch.ClubPath));
            // Swing plane rotation (4) feeds the horizontal value and tilt (55) feeds the vertical
            // one.
            Assert.Equal((4d, 55d), (launch.SwingPlaneHorizontal, launch.SwingPlaneVertical));
            // Spin axis atan2(1000, 3000) and total spin sqrt(1000² + 3000²).
            Assert.Equal(18.4349, launch.SpinAxisVertical!.Value, 4);
            Assert.Equal(Math.Sqrt(1000d * 1000 + 3000d * 3000), launch.SpinRate!.Value, 3);
            // Shot() writes nothing for either of these, yet the horizontal spin axis is expected
            // at 90 and DCOR stays null.
            Assert.Equal(90, launch.SpinAxisHorizontal);
            Assert.Null(launch.DCOR);
        }

        [Fact]
        public void Shot_record_gives_carry_side_flight_time_and_total_distance()
        {
            var stroke = GaldaRioNewDataParser.ParseStrokeData(Managed(Shot()));

            // Carry and lateral carry become the flat landing's forward and side distances, and
            // FlightTime becomes its time. The total landing takes TotalDistance.
            Assert.Equal(180.5, stroke.LandingFlatImpact.ForwardDistance);
            Assert.Equal(-7.25, stroke.LandingFlatImpact.SideDistance);
            Assert.Equal(5, stroke.LandingFlatImpact.Time);
            Assert.Equal(195, stroke.LandingTotal.ForwardDistance);
        }

        [Fact]
        public void Ball_trajectory_samples_the_flight_polynomials_in_100_steps_with_radar_axes_rotated()
        {
            var points = GaldaRioNewDataParser.ParseStrokeData(Managed(Shot())).BallTrajectoryPoints;

            // Samples are spaced flight time / 100 = 0.05 s apart starting from zero, so the last
            // one falls at 4.95 and not at the 5 s landing.
            Assert.Equal(100, points.Count);
            Assert.Equal(0, points[0].Time);
            Assert.Equal(4.95, points[99].Time, 5);
            // At t = 2.5: radar x = 6 becomes Z, radar y = 6.25 becomes X, radar z = 3 becomes Y.
            var half = points[50];
            // Index 50 × 0.05 gives t = 2.5. Coefficients run from the constant term upward, so x
            // = 1 + 2·2.5.
            Assert.Equal(2.5, half.Time, 5);
            Assert.Equal((6.25, 3d, 6d), (Math.Round(half.X, 5), Math.Round(half.Y, 5), Math.Round(half.Z, 5)));
        }

        [Fact]
        public void Club_trajectory_uses_the_pre_impact_polynomials_before_impact_and_the_post_impact_ones_after()
        {
            // Times and speeds come from the two smoothed club-speed arrays, and a negative time
            // lies before impact.
            var points = GaldaRioNewDataParser.ParseStrokeData(Managed(Shot())).ClubTrajectoryPoints;

            var before = points[0];
            Assert.Equal((-0.5, 40d), (before.Time, before.Speed));
            // x = 1 - 1 + 0.75; radar y feeds Z and radar z feeds Y.
            Assert.Equal((0.75, 5d, -2d), (before.X, before.Y, before.Z));

            var after = points[1];
            Assert.Equal((0.25, 44d), (after.Time, after.Speed));
            // At t = 0.25 the post-impact set applies: x = 10·0.25 = 2.5, radar z = 7 gives Y, and
            // radar y = 0.25² = 0.0625 gives Z. Unlike the ball, the club keeps radar x as X.
            Assert.Equal((2.5, 7d, 0.0625), (after.X, after.Y, after.Z));
        }

        [Theory]
        [InlineData(float.MaxValue)]
        [InlineData(float.NaN)]
        public void Readings_the_radar_marks_as_missing_are_left_unset(float missing)
        {
            // Club speed keeps its availability flag, so the marker value alone is what leaves the
            // reading unset.
            var result = Managed(Shot()
                .Float(nameof(NativeGolfResult.ClubSpeed), missing)
                .Float(nameof(NativeGolfResult.CarryDistance), missing));

            var stroke = GaldaRioNewDataParser.ParseStrokeData(result);

            Assert.Null(stroke.LaunchData.ClubSpeed);
            Assert.Null(stroke.LandingFlatImpact.ForwardDistance);
            // The override leaves ball speed untouched, so only the marked readings are dropped.
            Assert.Equal(67.5, stroke.LaunchData.BallSpeed);
        }

        [Fact]
        public void Without_side_spin_the_total_spin_rate_is_the_backspin()
        {
            var launch = GaldaRioNewDataParser.ParseLaunchData(Managed(Shot().Int(nameof(NativeGolfResult.SidespinRpm), 0)));

            // atan2(0, 3000) is 0 and sqrt(3000²) is exactly 3000, so these asserts need no
            // precision argument.
            Assert.Equal(3000, launch.SpinRate);
            Assert.Equal(0, launch.SpinAxisVertical);
        }

        [Fact]
        public void A_result_without_flight_polynomials_keeps_its_launch_and_landing_data_and_has_no_ball_trajectory()
        {
            var result = Managed(Shot());
            // Only the X polynomial is removed. That alone leads the parser to produce no ball
            // points rather than fail.
            result.PolyX = null!;

            var stroke = GaldaRioNewDataParser.ParseStrokeData(result);

            Assert.Empty(stroke.BallTrajectoryPoints);
            Assert.Equal(67.5, stroke.LaunchData.BallSpeed);
            Assert.Equal(180.5, stroke.LandingFlatImpact.ForwardDistance);
            // Club points come from their own polynomials, so they survive.
            Assert.NotEmpty(stroke.ClubTrajectoryPoints);
        }

        [Fact]
        public void Short_game_record_gives_counts_and_the_fixed_size_bounce_and_profile_arrays()
        {
            // Only two bounces and three trajectory X values are written; the rest of each array
            // stays zero.
            var native = new NativeRecord<NativeGolfShortGameResult>()
                .Text(nameof(NativeGolfShortGameResult.Guid), "putt-1")
                .Flag(nameof(NativeGolfShortGameResult.TotalDistanceAvailable))
                .Float(nameof(NativeGolfShortGameResult.TotalDistance), 4.5f)
                .Int(nameof(NativeGolfShortGameResult.BounceCount), 2)
                .Floats(nameof(NativeGolfShortGameResult.BounceDistances), 0.5f, 1.25f)
                .Int(nameof(NativeGolfShortGameResult.NumBallTrajectoryPoints), 3)
                .Floats(nameof(NativeGolfShortGameResult.BallTrajectoryX), 0f, 1f, 2f)
                .Read();

            GolfShortGameResultHelper.GolfShortGameResultFromNative(native, out var result);

            Assert.Equal("putt-1", result.Guid);
            Assert.True(result.TotalDistanceAvailable);
            Assert.Equal(4.5f, result.TotalDistance);
            Assert.Equal((2, 3), (result.BounceCount, result.NumBallTrajectoryPoints));
            Assert.Equal(new[] { 0.5f, 1.25f, 0f }, result.BounceDistances.Take(3));
            // The converted arrays keep the native lengths, 8 bounces and 1000 trajectory samples,
            // whatever BounceCount and NumBallTrajectoryPoints say.
            Assert.Equal(8, result.BounceDistances.Length);
            Assert.Equal(1000, result.BallTrajectoryX.Length);
            Assert.Equal(2f, result.BallTrajectoryX[2]);
        }

        [Fact]
        public void Begin_tracking_notice_decodes_its_padded_texts()
        {
            // Both texts sit in zero-filled 255-byte buffers, like fixed-length native text
            // fields.
            var guid = new byte[255];
            Encoding.UTF8.GetBytes("a1b2").CopyTo(guid, 0);
            var time = new byte[255];
            Encoding.UTF8.GetBytes("2026-05-01T10:00:00Z").CopyTo(time, 0);

            BeginTrackingHelper.BeginTrackingFromNative(
                new NativeBeginTracking { Guid = guid, TriggerDateTime = time, SensorModel = 7, TriggerType = 2, TriggerTimeDelayS = 0.25f },
                out var tracking);

            // The trailing zero bytes are not part of the decoded strings.
            Assert.Equal(("a1b2", "2026-05-01T10:00:00Z"), (tracking.Guid, tracking.TriggerDateTime));
            Assert.Equal((byte)7, tracking.SensorModel);
            Assert.Equal(2, (int)tracking.TriggerType);
        }

        [Theory]
        [InlineData(0, IoStatusEnum.IosClosed)]
        [InlineData(2, IoStatusEnum.IosOpened)]
        public void Radar_status_takes_over_the_connection_state_and_flags(int ioStatus, IoStatusEnum expected)
        {
            // IoStatus is an int in the native struct and an IoStatusEnum after conversion: 0 maps
            // to IosClosed and 2 to IosOpened. DspTracking is never set here, so it must come out
            // false.
            StatusHelper.StatusFromNative(new NativeStatus { IoStatus = ioStatus, DspArmed = true, DspTemperature = 41 }, out var status);

            Assert.Equal(expected, status.IoStatus);
            Assert.True(status.DspArmed);
            Assert.False(status.DspTracking);
            Assert.Equal(41, status.DspTemperature);
        }
    }
}
