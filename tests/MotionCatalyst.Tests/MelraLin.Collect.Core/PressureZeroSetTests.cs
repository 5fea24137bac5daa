/*
 * Tests the zero-set step that removes a pad's resting load from pressure frames, and the pools
 * that reuse frame arrays. PressureZeroSetProcessor holds one baseline. The baseline can be set
 * directly, computed from frames collected after StartBaselineCapture (on request in manual mode,
 * by itself in auto mode), or dropped by ResetBaseline. ApplyZeroSet both feeds a running capture
 * and subtracts the baseline and the configured offset cell by cell. While there is no baseline of
 * the sample's shape, it passes the sample through unchanged. The pool tests check that arrays
 * come back cleared and only to requests of the same shape, and that pooled samples copy their
 * data.
 */
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using MotionCatalyst.Logging;
using Xunit;

namespace MotionCatalyst.Tests.Collect.Core
{
    public class PressureZeroSetTests
    {
        public PressureZeroSetTests()
        {
            // The processor logs its captures through the Collect logger, which the program sets up at start; the first set-up wins.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        /// <summary>
        /// Every test sample has no extra data and a scale of 1, so only the cells and the time
        /// matter.
        /// </summary>
        private static RawPressureSample Raw(int[,] data, double seconds) =>
            new RawPressureSample(data, null, 1.0, TimeSpan.FromSeconds(seconds));

        /// <summary>
        /// A 2 by 2 frame with all four cells equal.
        /// </summary>
        private static int[,] Frame(int value) => new[,] { { value, value }, { value, value } };

        [Theory]
        [InlineData(BaselineCalculationMethod.Median, 5)]
        [InlineData(BaselineCalculationMethod.Mean, 13)]
        [InlineData(BaselineCalculationMethod.Percentile25, 2)]
        [InlineData(BaselineCalculationMethod.Percentile10, 1)]
        public void Baseline_is_taken_per_cell_by_the_chosen_method(BaselineCalculationMethod method, int expected)
        {
            // Ten one-cell frames, one of them a spike of 100: sorted 0..8 and 100, sum 136.
            var values = new[] { 3, 0, 8, 100, 1, 5, 2, 7, 4, 6 };
            var frames = values.Select(v => new[,] { { v } }).ToList();

            // The mean of 13.6 gives 13, so it is cut, not rounded. The percentiles pick the
            // values at sorted positions 2 and 1.
            var baseline = PressureZeroSetProcessor.CalculateStatisticalBaseline(frames, method);

            Assert.Equal(expected, baseline[0, 0]);
        }

        [Fact]
        public void Baseline_needs_samples()
        {
            // The method argument is left out, so the default method meets an empty list and
            // throws.
            Assert.Throws<ArgumentException>(() => PressureZeroSetProcessor.CalculateStatisticalBaseline(new List<int[,]>()));
        }

        [Fact]
        public void Samples_pass_unchanged_until_a_baseline_exists()
        {
            var processor = new PressureZeroSetProcessor(BaselineConfig.Manual());
            var sample = Raw(Frame(50), 1);

            // The very same instance comes back, not a copy.
            Assert.Same(sample, processor.ApplyZeroSet(sample));
        }

        [Fact]
        public void Zero_set_subtracts_baseline_and_offset_and_stops_at_zero()
        {
            var processor = new PressureZeroSetProcessor(BaselineConfig.Manual(new BaselineCorrectionParameters(BaselineOffset: 2)));
            processor.SetBaseline(new[,] { { 10, 10 }, { 10, 100 } });

            var corrected = processor.ApplyZeroSet(Raw(Frame(50), 1));

            // Each cell is 50 − 10 − 2 = 38, except the last: 50 − 100 − 2 = −52, clamped to 0.
            Assert.Equal(new[,] { { 38, 38 }, { 38, 0 } }, corrected.Data);
            // The time survives the correction.
            Assert.Equal(TimeSpan.FromSeconds(1), corrected.Time);
        }

        [Fact]
        public void Negative_correction_is_kept_when_allowed()
        {
            var processor = new PressureZeroSetProcessor(BaselineConfig.Manual(new BaselineCorrectionParameters(AllowNegativeCorrection: true)));
            processor.SetBaseline(Frame(60));

            // 50 − 60 leaves −10 in each cell because AllowNegativeCorrection is set and no offset
            // is configured.
            Assert.Equal(Frame(-10), processor.ApplyZeroSet(Raw(Frame(50), 1)).Data);
        }

        [Fact]
        public void A_baseline_of_another_shape_leaves_the_sample_as_it_is()
        {
            var processor = new PressureZeroSetProcessor(BaselineConfig.Manual());
            processor.SetBaseline(new[,] { { 1 } });
            var sample = Raw(Frame(50), 1);

            // A 1 by 1 baseline does not fit a 2 by 2 frame, so the sample is returned as given.
            Assert.Same(sample, processor.ApplyZeroSet(sample));
        }

        [Fact]
        public void Set_baseline_keeps_its_own_copy()
        {
            var processor = new PressureZeroSetProcessor(BaselineConfig.Manual());
            var baseline = Frame(10);
            processor.SetBaseline(baseline);
            baseline[0, 0] = 40;

            // 50 − 10 = 40 proves the stored baseline is still 10; without a copy the cell would
            // be 50 − 40 = 10.
            Assert.Equal(40, processor.ApplyZeroSet(Raw(Frame(50), 1)).Data[0, 0]);
        }

        [Fact]
        public void Manual_capture_builds_the_baseline_from_the_collected_frames()
        {
            var processor = new PressureZeroSetProcessor(BaselineConfig.Manual());
            processor.StartBaselineCapture();
            processor.ApplyZeroSet(Raw(Frame(0), 0.5));
            // Cells cycle 10, 11, 12 over twenty frames: seven 10s, seven 11s and six 12s.
            for (int i = 0; i < 20; i++)
                processor.ApplyZeroSet(Raw(Frame(10 + i % 3), 1 + i * 0.01));

            // Collecting alone never finishes a manual capture.
            Assert.False(processor.IsBaselineCaptured);
            processor.CaptureBaselineFromCollectedSamples();

            // The all-zero frame is not collected; the median of 10, 11 and 12 repeating is 11.
            Assert.True(processor.IsBaselineCaptured);
            Assert.Equal(Frame(11), processor.Baseline);
            // 20 − 11 = 9, with no offset configured.
            Assert.Equal(Frame(9), processor.ApplyZeroSet(Raw(Frame(20), 2)).Data);
        }

        [Fact]
        public void Auto_capture_completes_after_its_duration_and_minimum_samples()
        {
            // Auto capture over 0.5 s of sample time with at least 10 samples; the samples that
            // follow come 10 ms apart.
            var processor = new PressureZeroSetProcessor(BaselineConfig.Auto(0.5, new BaselineCorrectionParameters(MinSamplesOverride: 10)));
            processor.StartBaselineCapture();

            // 100 Hz for 0.4 s: duration not reached yet.
            for (int i = 0; i < 40; i++)
                processor.ApplyZeroSet(Raw(Frame(20), i * 0.01));
            Assert.False(processor.IsBaselineCaptured);

            // The loop stops as soon as the capture is done, at the latest after 1.19 s of sample
            // time.
            for (int i = 40; i < 120 && !processor.IsBaselineCaptured; i++)
                processor.ApplyZeroSet(Raw(Frame(20), i * 0.01));

            Assert.True(processor.IsBaselineCaptured);
            Assert.Equal(Frame(0), processor.ApplyZeroSet(Raw(Frame(20), 2)).Data);
        }

        [Fact]
        public void Auto_capture_starts_over_after_an_unstable_window()
        {
            var processor = new PressureZeroSetProcessor(BaselineConfig.Auto(0.5, new BaselineCorrectionParameters(MinSamplesOverride: 10)));
            processor.StartBaselineCapture();

            // A load comes and goes for the first 0.6 s, so that window fails validation.
            for (int i = 0; i < 60; i++)
                processor.ApplyZeroSet(Raw(Frame(i % 2 == 0 ? 20 : 100), i * 0.01));
            Assert.False(processor.IsBaselineCaptured);

            // Steady frames of 20 from 0.6 s on give a later window the chance to pass.
            for (int i = 60; i < 300 && !processor.IsBaselineCaptured; i++)
                processor.ApplyZeroSet(Raw(Frame(20), i * 0.01));

            Assert.True(processor.IsBaselineCaptured);
            Assert.Equal(Frame(0), processor.ApplyZeroSet(Raw(Frame(20), 4)).Data);
        }

        [Fact]
        public void Capture_needs_a_capture_mode()
        {
            // BaselineConfig.None has no capture mode, so starting a capture is out of range.
            var processor = new PressureZeroSetProcessor(BaselineConfig.None);

            Assert.Throws<ArgumentOutOfRangeException>(() => processor.StartBaselineCapture());
        }

        [Fact]
        public void Reset_drops_the_baseline()
        {
            var processor = new PressureZeroSetProcessor(BaselineConfig.Manual());
            processor.SetBaseline(Frame(10));
            processor.ResetBaseline();
            var sample = Raw(Frame(50), 1);

            // Reset clears the captured flag as well as the baseline.
            Assert.False(processor.IsBaselineCaptured);
            Assert.Same(sample, processor.ApplyZeroSet(sample));
        }
    }

    public class PressureSamplePoolTests
    {
        [Fact]
        public void A_returned_array_of_the_same_shape_is_reused_cleared()
        {
            // The pool is static and shared by every call. Get takes the array's two dimensions,
            // then extra data, scale and time.
            var first = RawPressureSamplePool.Get(2, 3, null, 1, TimeSpan.Zero);
            first.Data[1, 2] = 7;
            RawPressureSamplePool.Return(first);

            var second = RawPressureSamplePool.Get(2, 3, null, 1, TimeSpan.FromSeconds(1));

            // Same array as the one returned, with the 7 written before Return cleared back to 0.
            Assert.Same(first.Data, second.Data);
            Assert.Equal(0, second.Data[1, 2]);
        }

        [Fact]
        public void Arrays_of_another_shape_stay_in_the_pool()
        {
            var small = RawPressureSamplePool.Get(1, 1, null, 1, TimeSpan.Zero);
            RawPressureSamplePool.Return(small);

            var large = RawPressureSamplePool.Get(4, 4, null, 1, TimeSpan.Zero);
            // The 4 by 4 request cannot use the 1 by 1 array, which stays pooled for the next 1 by
            // 1 request.
            var smallAgain = RawPressureSamplePool.Get(1, 1, null, 1, TimeSpan.Zero);

            Assert.Equal(4, large.Rows);
            Assert.NotSame(small.Data, large.Data);
            Assert.Same(small.Data, smallAgain.Data);
        }

        [Fact]
        public void A_processed_sample_owns_a_copy_of_the_raw_data()
        {
            var raw = new RawPressureSample(new[,] { { 1, 2 }, { 3, 4 } }, null, 2.5, TimeSpan.FromSeconds(3));
            var spacing = MelraLin.MotionCatalyst.DomainModel.Types.Length2d.Zero;

            var sample = PressureSamplePool.Get(raw, spacing);
            // Writing to the raw array afterwards must not reach the sample.
            raw.Data[0, 0] = 99;

            Assert.Equal(new[,] { { 1, 2 }, { 3, 4 } }, sample.Data);
            Assert.Equal(2.5, sample.Scale);
            Assert.Equal(TimeSpan.FromSeconds(3), sample.Time);
        }

        [Fact]
        public void A_pooled_copy_of_a_processed_sample_has_its_values()
        {
            var source = new PressureSample(new[,] { { 5, 6 } }, default, null, 1, TimeSpan.FromSeconds(1));

            var copy = RawPressureSamplePool.FromPressureSample(source);

            // A new array with equal values.
            Assert.NotSame(source.Data, copy.Data);
            Assert.Equal(source.Data, copy.Data);
        }
    }
}
