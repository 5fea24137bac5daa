using MelraLin.Collect.Core.Sync;
using Xunit;

namespace MotionCatalyst.Tests.Collect.Core.Video
{
    /// <summary>
    /// Counting the frames a camera dropped from the gaps between its frame timestamps.
    /// </summary>
    public class VideoFrameGapTests
    {
        private static TimeSpan Ms(double ms) => TimeSpan.FromMilliseconds(ms);

        [Theory]
        [InlineData(10, 0)] // the next frame on time
        [InlineData(30, 2)] // three periods: two frames missing
        [InlineData(15, 1)] // one and a half periods round up to two
        [InlineData(14, 0)] // under one and a half periods count as one
        public void A_gap_of_several_frame_periods_counts_the_frames_in_between(double deltaMs, long expectedMissing)
        {
            var estimator = new FrameTimestampGapEstimator(Ms(10));
            Assert.Equal(0, estimator.Observe(Ms(1000))); // the first frame only sets the baseline

            Assert.Equal(expectedMissing, estimator.Observe(Ms(1000 + deltaMs)));
        }

        [Fact]
        public void A_timestamp_going_back_counts_nothing_and_becomes_the_new_baseline()
        {
            var estimator = new FrameTimestampGapEstimator(Ms(10));
            estimator.Observe(Ms(1000));

            Assert.Equal(0, estimator.Observe(Ms(500)));
            Assert.Equal(0, estimator.Observe(Ms(500)));
            Assert.Equal(1, estimator.Observe(Ms(520)));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(-10)]
        public void A_frame_period_that_is_not_positive_is_refused(double periodMs)
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => new FrameTimestampGapEstimator(Ms(periodMs)));
        }
    }
}
