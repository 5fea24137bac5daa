/*
 * Builds ForcePlateData from short channels sampled 10 ms apart and runs ChannelsView,
 * SpinKickView and PlatformComputation on it, each test checking a worked number. The unit on each
 * sample decides whether a load is divided by G or read as it stands. Unequal channel lengths or a
 * unit that is neither force nor mass give an empty view or a TelnoRenException instead of a
 * number.
 */
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Common.Exceptions;
using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.Model.Common;
using TelnoRen.Model.DataComputation.DataViews;
using TelnoRen.Model.DataComputation.Hardware;
using TelnoRen.Services.Logging;
using Xunit;
using CommonDataInfo = TelnoRen.Common.DataInfo;
using CommonDataVector = TelnoRen.Common.DataVector;

namespace MotionCatalyst.Tests.ModelDataComputation
{
    /// <summary>
    /// Force plate computations on channel data: the per-sample loads and body weight of the channels view, the spin
    /// kick torque from the two horizontal channels, and the plate weight from the four corner loads.
    /// </summary>
    public sealed class ForceDataViewsTests
    {
        /// <summary>
        /// Standard gravity in m/s², so 20 * G newtons is the weight of 20 kg and converts back to
        /// exactly 20.
        /// </summary>
        private const double G = 9.80665;

        static ForceDataViewsTests()
        {
            // The views log their failures through the Model logger.
            var dir = new DirectoryInfo(Path.GetTempPath());
            Log.Init(new LoggingService(LoggingService.LogServiceType.Debug, dir, dir));
        }

        // Channels: 2 back left Z, 3 back right Z, 4 front left Z, 5 front right Z, 6 front X, 7 back X, 8 middle Y.
        private static CommonDataVector Channel(string unit, params double[] values) =>
            new CommonDataVector(values.Select((v, i) => new CommonDataInfo(unit, v, TimeSpan.FromMilliseconds(10 * i))));

        private static ForcePlateData Plate(double personWeightKg, params (int channel, CommonDataVector data)[] channels)
        {
            var data = new ForcePlateData { PersonWeight = personWeightKg };
            foreach (var (channel, vector) in channels)
                data.AddData(channel, vector);
            return data;
        }

        [Fact]
        public void Channels_view_turns_newton_loads_into_kilograms_and_sums_the_vertical_ones_into_a_weight()
        {
            // Sample 0 corners hold 20 + 20 + 15 + 15 = 70 kg and sample 1 hold 10 + 10 + 30 + 30
            // = 80 kg; the recorded 75 lies between them, so the assertions can tell it from
            // either sum.
            var fp = Plate(75,
                (2, Channel("N", 20 * G, 10 * G)),
                (3, Channel("N", 20 * G, 10 * G)),
                (4, Channel("N", 15 * G, 30 * G)),
                (5, Channel("N", 15 * G, 30 * G)),
                (6, Channel("N", 5 * G, 0)),
                (7, Channel("N", 0, 0)),
                (8, Channel("N", 0, 0)));

            var view = ChannelsView.Create(fp);

            Assert.Equal(2, view.Count);
            Assert.Equal(70, view.Samples[0].Weight.Kilograms, 6);
            Assert.Equal(80, view.Samples[1].Weight.Kilograms, 6);
            Assert.Equal(20, view.Samples[0].BackLeftZ.Kilograms, 6);
            // Horizontal channels are converted too: 5 * G newtons on channel 6 reads as 5 kg.
            Assert.Equal(5, view.Samples[0].FrontX.Kilograms, 6);
            Assert.Equal(TimeSpan.FromMilliseconds(10), view.Samples[1].Time);
            // The stored weight is the recording's own, not the sensor sum.
            Assert.Equal(75, view.CalibratedWeight.Kilograms, 6);
        }

        [Fact]
        public void Channels_view_reads_loads_already_in_kilograms_unchanged()
        {
            var fp = Plate(0,
                (2, Channel("kg", 10)), (3, Channel("kg", 11)), (4, Channel("kg", 12)), (5, Channel("kg", 13)),
                (6, Channel("kg", 0)), (7, Channel("kg", 0)), (8, Channel("kg", 0)));

            var view = ChannelsView.Create(fp);

            // 10 + 11 + 12 + 13 = 46 kg, with no division by G since the unit is already kg.
            Assert.Equal(46, view.Samples[0].Weight.Kilograms, 9);
        }

        [Fact]
        public void Channels_view_of_missing_or_empty_data_is_empty()
        {
            // A null container and one with no channels both give a view with zero samples rather
            // than throwing.
            Assert.Equal(0, ChannelsView.Create(null).Count);
            Assert.Equal(0, ChannelsView.Create(new ForcePlateData()).Count);
        }

        [Theory]
        // The horizontal channels are inverted by the hardware; a links student's data is negated once more.
        [InlineData(false, -1)]
        [InlineData(true, 1)]
        public void Spin_kick_is_half_the_plate_length_times_the_summed_horizontal_forces(bool isLinks, int sign)
        {
            var mp = MotionPlateSpecifications.GetFromVersionNumber(MotionPlateSpecifications.NewestVersionNumber);
            // Sample 0 sums to 50 + 30 = 80 N over channels 6 and 7, and sample 1 to 10 + (-10) =
            // 0, so its torque is 0 whatever the sign.
            var fp = Plate(0, (6, Channel("N", 50, 10)), (7, Channel("N", 30, -10)));

            var view = SpinKickView.Create(mp, fp, null, isLinks);

            var halfLength = mp.ForcePlate.Length.Meters / 2;
            // With the newest plate's length L, sample 0 is -L/2 * 80 Nm without links and +L/2 *
            // 80 Nm with links.
            Assert.Equal(sign * halfLength * 80, view.SpinKick[0].Value, 9);
            Assert.Equal(0, view.SpinKick[1].Value, 9);
            Assert.Equal("Nm", view.SpinKick[0].Unit);
            Assert.Equal(view.SpinKick[0].Value, view.StancelessSpinKick[0].Value);
        }

        [Fact]
        public void Spin_kick_of_unequal_horizontal_channels_is_an_empty_view()
        {
            var mp = MotionPlateSpecifications.GetFromVersionNumber(MotionPlateSpecifications.NewestVersionNumber);
            // Channel 7 has one sample against two on channel 6; with the lengths unequal, Create
            // returns a view whose SpinKick is null rather than throwing.
            var fp = Plate(0, (6, Channel("N", 50, 10)), (7, Channel("N", 30)));

            var view = SpinKickView.Create(mp, fp, null, false);

            Assert.Null(view.SpinKick);
        }

        private static PlatformComputation Platform() =>
            new PlatformComputation(MotionPlateSpecifications.GetFromVersionNumber(MotionPlateSpecifications.NewestVersionNumber).ForcePlate);

        private static DataInfo Load(SIUnitTypes unit, double value) => new DataInfo(unit, value, TimeSpan.Zero);

        [Fact]
        public void Plate_weight_is_the_sum_of_the_corner_loads_in_kilograms()
        {
            // 20*G N + 20 kg + 15*G N + 15 kg: each newton load is divided by G, so the sum is 20
            // + 20 + 15 + 15 = 70 kg, with newtons and kilograms mixed across corners.
            var weight = Platform().ComputeWeight(
                Load(SIUnitTypes.Newton, 20 * G), Load(SIUnitTypes.Kilogram, 20),
                Load(SIUnitTypes.Newton, 15 * G), Load(SIUnitTypes.Kilogram, 15));

            Assert.Equal(70, weight.Kilograms, 6);
        }

        [Fact]
        public void Plate_weight_needs_forces_or_masses()
        {
            // One corner in metres makes ComputeWeight throw, even with the other three in
            // kilograms.
            Assert.Throws<TelnoRenException>(() => Platform().ComputeWeight(
                Load(SIUnitTypes.Meter, 1), Load(SIUnitTypes.Kilogram, 1), Load(SIUnitTypes.Kilogram, 1), Load(SIUnitTypes.Kilogram, 1)));
        }

        private static DataVector Corner(params double[] kg)
        {
            var v = new DataVector();
            foreach (var value in kg)
                v.Add(Load(SIUnitTypes.Kilogram, value));
            return v;
        }

        [Fact]
        public void Mean_plate_weight_averages_the_samples_and_needs_equal_channel_lengths()
        {
            // Nine slots so the array is indexed by channel number; only corners 2 to 5 are
            // filled, and the other slots stay null.
            var channels = new DataVector[9];
            channels[2] = Corner(10, 20);
            channels[3] = Corner(10, 20);
            channels[4] = Corner(10, 20);
            channels[5] = Corner(10, 20);

            // Each sample sums to 4 * 10 = 40 kg and then 4 * 20 = 80 kg, and their mean is 60 kg.
            Assert.Equal(60, Platform().ComputeMeanWeight(channels).Kilograms, 9);

            // Cutting one corner to a single sample makes the lengths unequal, which throws
            // instead of averaging.
            channels[5] = Corner(10);
            Assert.Throws<TelnoRenException>(() => Platform().ComputeMeanWeight(channels));
        }
    }
}
