/*
 * Checks ForceSample arithmetic and validation, the mapping from plate device types to data
 * versions, and how a rotated plate reports its sides. A full V2 sample has six channels, 0 to 5,
 * and a non-zero time. Each test varies one of these at a time.
 */
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using TelnoRen.Collect.HardwareVersions;
using UnitsNet;
using Xunit;

namespace MotionCatalyst.Tests.Collect.Core
{
    public class ForceSampleTests
    {
        private static readonly TimeSpan T = TimeSpan.FromMilliseconds(5);

        /// <summary>
        /// Channels 0 to 5 with values 1 to 6: the smallest sample that Validate accepts with the
        /// channel check turned on.
        /// </summary>
        private static ForceSample FullV2Sample(TimeSpan time) =>
            new ForceSample(new[] { 0, 1, 2, 3, 4, 5 }, new[] { 1.0, 2, 3, 4, 5, 6 }, time);

        [Fact]
        public void Subtract_takes_the_zero_frame_off_its_own_channels_only()
        {
            var sample = new ForceSample(new[] { 0, 2 }, new[] { 10.0, 5.0 }, T);
            var zero = new ForceSample(new[] { 2 }, new[] { 1.0 }, TimeSpan.Zero);

            // Worked case: channel 2 goes from 5 to 5 - 1 = 4, and channel 0, which has no zero
            // value, keeps 10. The time stays the sample's own, and the original sample is left
            // unchanged.
            var result = sample.Subtract(zero);

            Assert.Equal(10.0, result[0]);
            Assert.Equal(4.0, result[2]);
            Assert.Equal(T, result.Time);
            Assert.Equal(5.0, sample[2]);
        }

        [Fact]
        public void Subtract_refuses_channels_the_sample_lacks()
        {
            var sample = new ForceSample(new[] { 0 }, new[] { 10.0 }, T);
            var zero = new ForceSample(new[] { 3 }, new[] { 1.0 }, TimeSpan.Zero);

            // A zero frame that names channel 3, which the sample lacks, is an error rather than a
            // channel that gets skipped.
            Assert.Throws<InvalidOperationException>(() => sample.Subtract(zero));
        }

        [Fact]
        public void Channels_and_values_must_pair_up()
        {
            Assert.Throws<ArgumentException>(() => new ForceSample(new[] { 0, 1 }, new[] { 1.0 }, T));
        }

        [Fact]
        public void A_full_sample_with_a_time_is_valid()
        {
            FullV2Sample(T).Validate();
        }

        [Fact]
        public void Validate_reports_every_fault_at_once()
        {
            var sample = new ForceSample(new[] { 0, 1 }, new[] { 1.0, 2.0 }, TimeSpan.Zero);

            var error = Assert.Throws<ValidationException>(() => sample.Validate());

            // A single exception lists both the zero time and the count of two channels out of
            // six.
            Assert.Contains("TimeSpan.Zero", error.Message);
            Assert.Contains("only 2 values", error.Message);
        }

        [Fact]
        public void Channel_count_check_can_be_skipped()
        {
            // With the channel check off, a one-channel sample passes, but TimeSpan.MaxValue is
            // still refused as a time.
            new ForceSample(new[] { 0 }, new[] { 1.0 }, T).Validate(false);
            Assert.Throws<ValidationException>(() => new ForceSample(new[] { 0 }, new[] { 1.0 }, TimeSpan.MaxValue).Validate(false));
        }

        [Fact]
        public void Raw_force_data_validates_each_frame()
        {
            var id = new ForcePlateIdentifier("plate", ForcePlateDeviceType.Torbetro);
            var good = new ForceDataRaw(ForcePlateDataVersion.V2, id, new[] { FullV2Sample(T) });
            // Only the second frame is bad, yet that one frame fails the whole block.
            var bad = new ForceDataRaw(ForcePlateDataVersion.V2, id, new[] { FullV2Sample(T), FullV2Sample(TimeSpan.Zero) });

            good.Validate();
            Assert.Throws<ValidationException>(() => bad.Validate());
        }

        [Fact]
        public void V2_sample_converts_to_channels_in_newtons_and_newton_metres()
        {
            var v2 = new ForceSampleV2(Force.FromKilonewtons(1), Force.FromNewtons(2), Force.FromNewtons(-3),
                Torque.FromNewtonMeters(4), Torque.FromNewtonMeters(5), Torque.FromNewtonMeters(6), default, T);

            var sample = v2.ToForceSample();

            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, sample.ChannelIndices);
            // 1 kN becomes 1000 N. The forces fill channels 0 to 2 and the torques fill channels 3
            // to 5, in constructor order.
            var expected = new[] { 1000.0, 2, -3, 4, 5, 6 };
            for (int i = 0; i < expected.Length; i++)
                Assert.Equal(expected[i], sample.Values[i], 9);
            sample.Validate();
            // ForceSampleV2.Zero converts, but the result is expected to fail validation.
            Assert.Throws<ValidationException>(() => ForceSampleV2.Zero.ToForceSample().Validate());
        }

        [Theory]
        [InlineData(ForcePlateDeviceType.NI9237, ForcePlateDataVersion.V1)]
        [InlineData(ForcePlateDeviceType.Torbetro, ForcePlateDataVersion.V2)]
        [InlineData(ForcePlateDeviceType.AxioForce, ForcePlateDataVersion.V2)]
        public void Device_type_selects_the_data_version(ForcePlateDeviceType type, ForcePlateDataVersion expected)
        {
            Assert.Equal(expected, type.GetVersionFromType());
        }

        [Fact]
        public void Device_types_without_a_data_format_are_refused()
        {
            // None has no data format, so it throws instead of defaulting to a version.
            Assert.Throws<ArgumentOutOfRangeException>(() => ForcePlateDeviceType.None.GetVersionFromType());
        }

        [Fact]
        public void Plate_versions_carry_the_data_version_of_their_device()
        {
            var torbetro = new ForcePlateVersion06_Torbetro_500By600();
            var ni = new ForcePlateVersion01_MelraLin_850By500();

            // Each plate's DataVersion must agree with the version its measurement device type
            // maps to.
            Assert.Equal(torbetro.MeasurementDeviceType.GetVersionFromType(), torbetro.DataVersion);
            Assert.Equal(ni.MeasurementDeviceType.GetVersionFromType(), ni.DataVersion);
            Assert.Equal("Torbetro", torbetro.MeasurementDeviceName);
        }
    }

    /// <summary>
    /// Wraps the 500 by 600 Torbetro plate, which reports a width of 50 cm and a length of 60 cm
    /// when not rotated.
    /// </summary>
    public class RotatedForcePlateVersionTests
    {
        private static readonly IForcePlateVersion Plate = new ForcePlateVersion06_Torbetro_500By600();

        [Theory]
        [InlineData(90)]
        [InlineData(270)]
        [InlineData(-90)]
        public void A_quarter_turn_swaps_width_and_length(double degrees)
        {
            var rotated = new RotatedForcePlateVersion(Plate, Angle.FromDegrees(degrees));

            // A quarter turn in either direction gives width 60 and length 50, and the total
            // area's X and Y swap the same way.
            Assert.Equal(60, rotated.Width.Centimeters, 9);
            Assert.Equal(50, rotated.Length.Centimeters, 9);
            Assert.Equal(60, rotated.TotalArea.X.Centimeters, 9);
            Assert.Equal(50, rotated.TotalArea.Y.Centimeters, 9);
            Assert.Equal(Plate.DataVersion, rotated.DataVersion);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(180)]
        [InlineData(360)]
        public void A_half_turn_keeps_the_sides(double degrees)
        {
            // Multiples of 180 degrees, including 0 and 360, keep width 50 and length 60.
            var rotated = new RotatedForcePlateVersion(Plate, Angle.FromDegrees(degrees));

            Assert.Equal(50, rotated.Width.Centimeters, 9);
            Assert.Equal(60, rotated.Length.Centimeters, 9);
        }

        [Fact]
        public void Other_angles_are_refused()
        {
            // An angle between quarter turns, here 45 degrees, throws.
            Assert.Throws<ArgumentException>(() => new RotatedForcePlateVersion(Plate, Angle.FromDegrees(45)));
        }
    }
}
