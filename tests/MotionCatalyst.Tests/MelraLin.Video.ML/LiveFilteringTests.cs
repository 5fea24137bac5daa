/*
 * Feeds MotionCaptureFilteringLive frames that hold only the nose joint, always at Y 50. A first
 * detection passes unchanged and a jump is followed only partway. A call with an unchanged
 * timestamp repeats the previous output. Joints below the confidence threshold are held and then
 * dropped, prediction carries a missing joint on, and a joint never seen confidently stays null.
 * The filter keeps state between calls, so the order of calls and their increasing timestamps
 * matter in each test.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.Video.ML.MotionCapture;
using Xunit;

namespace MotionCatalyst.Tests.VideoML
{
    /// <summary>
    /// Smoothing of live joint positions (one-euro filter per joint) on positions built here.
    /// </summary>
    public class LiveFilteringTests
    {
        /// <summary>
        /// A confidence of 0.9 passes this threshold; 0.2, 0.1 and 0 fall below it.
        /// </summary>
        private const float Threshold = 0.5f;

        /// <summary>
        /// The default confidence of 0.9 is above Threshold, so a frame counts as a detection
        /// unless a lower value is passed.
        /// </summary>
        private static Dictionary<Halpe26Keypoint, Position> Frame(double x, float confidence = 0.9f) =>
            new() { [Halpe26Keypoint.Nose] = new Position { X = x, Y = 50, Confidence = confidence } };

        /// <summary>
        /// Frames 33 ms apart, such as 1000 and then 1033, are about one frame at 30 fps.
        /// </summary>
        private static TimeSpan Ms(int ms) => TimeSpan.FromMilliseconds(ms);

        [Fact]
        public void First_position_passes_through_and_a_jump_is_followed_only_part_of_the_way()
        {
            var filter = new MotionCaptureFilteringLive(MotionCaptureFilteringLive.LiveFilterConfig.Default);

            var first = filter.FilterMotionCaptureData(Frame(100), Threshold, Ms(1000))[Halpe26Keypoint.Nose];
            // The nose moves from 100 to 110 in 33 ms. The smoothed X lands strictly between the
            // two, not at either one.
            var second = filter.FilterMotionCaptureData(Frame(110), Threshold, Ms(1033))[Halpe26Keypoint.Nose];

            Assert.Equal(100, first.Value.X);
            Assert.InRange(second.Value.X, 100.001, 109.999);
            // Y never changes, so filtering has to leave it at 50 to nine decimals.
            Assert.Equal(50, second.Value.Y, 9);
        }

        [Fact]
        public void A_frame_without_time_progress_repeats_the_last_filtered_positions()
        {
            var filter = new MotionCaptureFilteringLive(MotionCaptureFilteringLive.LiveFilterConfig.Default);
            filter.FilterMotionCaptureData(Frame(100), Threshold, Ms(1000));
            var last = filter.FilterMotionCaptureData(Frame(110), Threshold, Ms(1033))[Halpe26Keypoint.Nose];

            // The timestamp is still 1033, so the jump to 500 is ignored and the previous output
            // comes back unchanged.
            var repeated = filter.FilterMotionCaptureData(Frame(500), Threshold, Ms(1033))[Halpe26Keypoint.Nose];

            Assert.Equal(last, repeated);
        }

        [Fact]
        public void A_joint_under_the_confidence_threshold_is_held_until_the_reset_threshold_then_dropped()
        {
            // With prediction off, a held joint repeats exactly. With a reset threshold of 2, the
            // low frames at 1033 and 1066 are held and the one at 1100 is dropped.
            var config = MotionCaptureFilteringLive.LiveFilterConfig.Default with { UsePrediction = false, FilterResetThreshold = 2 };
            var filter = new MotionCaptureFilteringLive(config);
            var seen = filter.FilterMotionCaptureData(Frame(100), Threshold, Ms(1000))[Halpe26Keypoint.Nose];

            var held1 = filter.FilterMotionCaptureData(Frame(300, 0.1f), Threshold, Ms(1033))[Halpe26Keypoint.Nose];
            var held2 = filter.FilterMotionCaptureData(Frame(300, 0.1f), Threshold, Ms(1066))[Halpe26Keypoint.Nose];
            var dropped = filter.FilterMotionCaptureData(Frame(300, 0.1f), Threshold, Ms(1100))[Halpe26Keypoint.Nose];
            // After the reset the next detection starts the joint afresh.
            var restarted = filter.FilterMotionCaptureData(Frame(300), Threshold, Ms(1133))[Halpe26Keypoint.Nose];

            Assert.Equal(seen, held1);
            Assert.Equal(seen, held2);
            Assert.Null(dropped);
            // After the reset, 300 passes unsmoothed, like a first position, with nothing carried
            // over from the old 100.
            Assert.Equal(300, restarted.Value.X);
        }

        [Fact]
        public void With_prediction_a_missing_joint_moves_on_in_its_last_direction()
        {
            var filter = new MotionCaptureFilteringLive(MotionCaptureFilteringLive.LiveFilterConfig.Default);
            filter.FilterMotionCaptureData(Frame(100), Threshold, Ms(1000));
            var moving = filter.FilterMotionCaptureData(Frame(110), Threshold, Ms(1033))[Halpe26Keypoint.Nose];

            // A confidence of 0 makes the X of 0 ignored. The joint was last moving toward higher
            // X, so the prediction keeps increasing it.
            var predicted = filter.FilterMotionCaptureData(Frame(0, 0f), Threshold, Ms(1066))[Halpe26Keypoint.Nose];

            Assert.True(predicted.Value.X > moving.Value.X);
        }

        [Fact]
        public void A_joint_never_seen_with_enough_confidence_stays_empty()
        {
            var filter = new MotionCaptureFilteringLive(MotionCaptureFilteringLive.LiveFilterConfig.Default);

            // The first detection is already below the threshold, so no state is held and the key
            // maps to null.
            var result = filter.FilterMotionCaptureData(Frame(100, 0.2f), Threshold, Ms(1000));

            Assert.Null(result[Halpe26Keypoint.Nose]);
        }
    }
}
