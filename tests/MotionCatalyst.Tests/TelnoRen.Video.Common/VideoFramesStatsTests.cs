/*
 * Exercises VideoFramesStats, which reads frames' start times and reports the mean gap between
 * neighbours. It sets a Warning when one gap lies too far above that mean, and it produces an
 * Analysis text.
 */
using System;
using System.Linq;
using TelnoRen.Video.Common;
using TelnoRen.Video.Common.Utils;
using TelnoRen.Video.Interfaces;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenVideoCommon
{
    public class VideoFramesStatsTests
    {
        private static VideoFramesStats StatsOf(params int[] timeStampsMs)
        {
            // Each time becomes the MediaTimeStart of a bare MediaSample, seen through
            // IVideoFrame.
            return new VideoFramesStats(timeStampsMs.Select(ms => (IVideoFrame)new MediaSample { MediaTimeStart = TimeSpan.FromMilliseconds(ms) }));
        }

        [Fact]
        public void Steady_frames_give_their_frame_time_and_no_warning()
        {
            var stats = StatsOf(0, 40, 80, 120);

            // Three 40 ms gaps give a mean of 40 ms, and no gap departs from it.
            Assert.Equal(TimeSpan.FromMilliseconds(40), stats.AverageTimeDiff);
            Assert.Null(stats.Warning);
        }

        [Fact]
        public void A_gap_more_than_a_fifth_above_the_mean_warns()
        {
            // Gaps 40, 40, 60: mean 46.7 ms, the 60 ms gap is 13.3 ms above it (limit 9.3 ms).
            var stats = StatsOf(0, 40, 80, 140);

            Assert.NotNull(stats.Warning);
            // The analysis text counts all four frames.
            Assert.Contains("4 Frames", stats.Analysis);
        }

        [Theory]
        [InlineData(new int[0])]
        [InlineData(new[] { 0 })]
        public void Fewer_than_two_frames_give_no_figures(int[] timeStampsMs)
        {
            // Zero or one frame leaves no gap to average, so the mean is zero.
            var stats = StatsOf(timeStampsMs);

            Assert.Equal(TimeSpan.Zero, stats.AverageTimeDiff);
            Assert.Null(stats.Warning);
        }
    }
}
