/*
 * Pins the figures VideoFramesStats derives from a list of frame timestamps. These are the
 * intervals between neighbouring timestamps, their mean and rate, the population variance and
 * standard deviation, a gap-free mean over intervals lying between half and one and a half times
 * the mean, and a Warning when the longest interval exceeds the mean by more than a fifth. StatsOf
 * turns whole milliseconds into the TimeSpan list the constructor takes. The edge cases covered
 * are an empty list, a single timestamp, and timestamps out of order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Video.Utilities;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenVideoUtilities
{
    public class VideoFramesStatsTests
    {
        private static VideoFramesStats StatsOf(params int[] timeStampsMs)
        {
            return new VideoFramesStats(timeStampsMs.Select(ms => TimeSpan.FromMilliseconds(ms)).ToList());
        }

        [Fact]
        public void Steady_frames_give_their_interval_and_rate_and_no_warning()
        {
            var stats = StatsOf(0, 40, 80, 120);

            Assert.Equal(new[] { 40.0, 40.0, 40.0 }, stats.TimeBetweenFrames.Select(t => t.TotalMilliseconds));
            Assert.Equal(TimeSpan.FromMilliseconds(40), stats.AverageTimeBetweenFrames);
            // The rate is 1000 / 40 = 25 frames per second.
            Assert.Equal(25.0, stats.AverageFrameRate, 6);
            // All intervals are equal, so the deviation is zero and no warning is raised.
            Assert.Equal(0.0, stats.StandardDeviation, 6);
            Assert.Null(stats.Warning);
        }

        [Fact]
        public void Intervals_outside_half_to_one_and_a_half_of_the_mean_are_gaps()
        {
            // Intervals 40, 40, 40, 120: mean 60 ms; only 40 ms lies in (30, 90), so the gap-free mean is 40 ms.
            var stats = StatsOf(0, 40, 80, 120, 240);

            Assert.Equal(TimeSpan.FromMilliseconds(60), stats.AverageTimeBetweenFrames);
            Assert.Equal(TimeSpan.FromMilliseconds(40), stats.AverageTimeBetweenFramesWithoutGaps);
            // The gap-free rate is 1000 / 40 = 25.
            Assert.Equal(25.0, stats.AverageFrameRateWithoutGaps, 6);
            // The fluctuation is the longest interval minus the mean: 120 − 60 = 60 ms.
            Assert.Equal(TimeSpan.FromMilliseconds(60), stats.MaxTimeForFrameFluctuation);
        }

        [Fact]
        public void When_every_interval_is_a_gap_the_gap_free_figures_are_zero()
        {
            // Intervals 10 and 100: mean 55 ms; neither lies in (27.5, 82.5).
            var stats = StatsOf(0, 10, 110);

            Assert.Equal(TimeSpan.Zero, stats.AverageTimeBetweenFramesWithoutGaps);
            // Both figures are zero rather than a division by an empty set.
            Assert.Equal(0.0, stats.AverageFrameRateWithoutGaps);
            // The count in the analysis is the number of timestamps, 3, not the 2 intervals.
            Assert.Contains("3 Samples", stats.Analysis);
        }

        [Theory]
        // Intervals 40, 40, 49: mean 43 ms, longest 6 ms above it, under the 8.6 ms limit.
        [InlineData(new[] { 0, 40, 80, 129 }, false)]
        // Intervals 40, 40, 60: mean 46.7 ms, longest 13.3 ms above it, over the 9.3 ms limit.
        [InlineData(new[] { 0, 40, 80, 140 }, true)]
        public void Warns_when_the_longest_interval_exceeds_the_mean_by_more_than_a_fifth(int[] timeStampsMs, bool warns)
        {
            var stats = StatsOf(timeStampsMs);

            // The limit is the mean divided by 5: 43 / 5 = 8.6 and 46.7 / 5 ≈ 9.3.
            Assert.Equal(warns, stats.Warning != null);
        }

        [Fact]
        public void Variance_is_the_population_variance_in_squared_milliseconds()
        {
            // Intervals 30 and 50 ms around a mean of 40: population variance (100 + 100) / 2 = 100.
            var stats = StatsOf(0, 30, 80);

            // The variance is in squared milliseconds, so the standard deviation here would be 10
            // ms.
            Assert.Equal(100.0, stats.Variance, 6);
            Assert.Contains("3 Samples", stats.Analysis);
        }

        [Fact]
        public void No_timestamps_give_zero_figures()
        {
            var stats = new VideoFramesStats(new List<TimeSpan>());

            Assert.Equal(TimeSpan.Zero, stats.AverageTimeBetweenFrames);
            Assert.Equal(0.0, stats.AverageFrameRate);
            // With no timestamps there are no intervals, and every figure is zero without dividing
            // by zero.
            Assert.Equal(0.0, stats.Variance);
        }

        [Fact]
        public void A_single_timestamp_counts_as_its_own_interval()
        {
            var stats = StatsOf(500);

            // The single timestamp is taken as an interval measured from zero, giving 500 ms and a
            // rate of 1000 / 500 = 2.
            Assert.Equal(TimeSpan.FromMilliseconds(500), stats.AverageTimeBetweenFrames);
            Assert.Equal(2.0, stats.AverageFrameRate, 6);
        }

        [Fact]
        public void Out_of_order_timestamps_keep_their_negative_interval()
        {
            var stats = StatsOf(0, 40, 20);

            // The timestamps are neither sorted nor made absolute: 20 − 40 stays −20.
            Assert.Equal(new[] { 40.0, -20.0 }, stats.TimeBetweenFrames.Select(t => t.TotalMilliseconds));
        }
    }
}
