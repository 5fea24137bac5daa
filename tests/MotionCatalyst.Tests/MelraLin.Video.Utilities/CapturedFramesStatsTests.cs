using MelraLin.Video.Utilities;
using Xunit;

namespace MotionCatalyst.Tests.Video.Utilities
{
    /// <summary>
    /// Statistics of a captured clip's frame times: the plain mean against the median that stands for
    /// the frame time without dropped frames, and the warning for a clip whose frame times fluctuate.
    /// </summary>
    public class CapturedFramesStatsTests
    {
        private static VideoFramesStats Stats(params int[] timeStampsMs) =>
            new(timeStampsMs.Select(ms => TimeSpan.FromMilliseconds(ms)).ToList());

        [Fact]
        public void A_dropped_frame_lowers_the_mean_frame_rate_but_not_the_rate_without_gaps()
        {
            // Gaps of 40, 40, 40 and 120 ms: mean 60 ms, median 40 ms.
            var stats = Stats(0, 40, 80, 120, 240);

            Assert.Equal(TimeSpan.FromMilliseconds(60), stats.AverageTimeBetweenFrames);
            Assert.Equal(TimeSpan.FromMilliseconds(40), stats.AverageTimeBetweenFramesWithoutGaps);
            Assert.Equal(1 / 0.06, stats.AverageFrameRate, 6);
            Assert.Equal(25, stats.AverageFrameRateWithoutGaps, 6);
            Assert.Equal(TimeSpan.FromMilliseconds(240), stats.Duration);
        }

        [Theory]
        [InlineData(new[] { 0, 40, 80, 120, 160 }, false)]
        [InlineData(new[] { 0, 40, 80, 129 }, false)] // longest gap 6 ms above the 43 ms mean: within 20 %
        [InlineData(new[] { 0, 40, 80, 120, 240 }, true)] // longest gap 60 ms above the 60 ms mean
        public void A_gap_more_than_a_fifth_above_the_mean_frame_time_warns(int[] timeStampsMs, bool warns)
        {
            var stats = Stats(timeStampsMs);

            Assert.Equal(warns, stats.Warning is not null);
        }
    }
}
