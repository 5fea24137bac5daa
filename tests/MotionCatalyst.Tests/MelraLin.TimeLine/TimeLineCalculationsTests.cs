/*
 * Checks how times convert between a clip and the root group along a path of nested timelines. One
 * case places a 10-second clip directly in the root at a 2-second offset; another places a
 * 2-second clip inside a group that sits 5 seconds into the root. Each test builds its tree, takes
 * the path from root to clip with GetPathTo, and passes it to TimeLineCalculations with a SelfTime
 * or RootTime and two Clamp settings. The parent mapping needs a path that actually contains a
 * parent.
 */
using MelraLin.TimeLine;
using Xunit;

namespace MotionCatalyst.Tests.TimeLine
{
    /// <summary>
    /// Mapping times between a clip and the group it is placed in.
    /// </summary>
    public class TimeLineCalculationsTests
    {
        /// <summary>
        /// Shared setup of a 10-second clip in the root at a 2-second offset, so an unclamped self
        /// time t maps to root time t + 2.
        /// </summary>
        private static (TimeLineGroup root, MelraLin.TimeLine.TimeLine clip, List<ITimeLine> path) ClipAtTwoSeconds()
        {
            var root = new TimeLineGroup("root");
            var clip = new MelraLin.TimeLine.TimeLine("clip") { Duration = TimeSpan.FromSeconds(10) };
            root.Add(clip);
            root.SetTimeLineOffset(clip, TimeSpan.FromSeconds(2));
            return (root, clip, root.GetPathTo(clip).ToList());
        }

        /// <summary>
        /// Worked cases: 1 s unclamped gives 1 + 2 = 3; 12 s unclamped runs past the 10-second
        /// duration and still gives 14; with Untrimmed, 12 is first cut to 10, giving 12, and -1 is
        /// cut to 0, giving 2.
        /// </summary>
        [Theory]
        [InlineData(1, Clamp.None, 3)]
        [InlineData(12, Clamp.None, 14)]
        [InlineData(12, Clamp.Untrimmed, 12)]
        [InlineData(-1, Clamp.Untrimmed, 2)]
        public void A_clip_time_maps_to_the_root_by_its_offset_after_clamping_to_the_clip(double selfSeconds, Clamp clampLocal, double expectedRootSeconds)
        {
            var (_, _, path) = ClipAtTwoSeconds();

            var root = TimeLineCalculations.CalcPosForNestedTimelineRelativeToRoot(path, new SelfTime(TimeSpan.FromSeconds(selfSeconds)), clampLocal, Clamp.None);

            Assert.Equal(TimeSpan.FromSeconds(expectedRootSeconds), root.Time);
        }

        [Fact]
        public void A_clip_time_in_a_nested_group_is_clamped_to_the_clip_before_the_group_offset()
        {
            var root = new TimeLineGroup("root");
            var group = new TimeLineGroup("group");
            var clip = new MelraLin.TimeLine.TimeLine("clip") { Duration = TimeSpan.FromSeconds(2) };
            group.Add(clip);
            root.Add(group);
            root.SetTimeLineOffset(group, TimeSpan.FromSeconds(5));

            // The clip has no offset of its own inside the group, so 1 s stays 1 s within the
            // 2-second clip, and the group's 5-second offset makes it 6.
            var rootTime = TimeLineCalculations.CalcPosForNestedTimelineRelativeToRoot(root.GetPathTo(clip).ToList(), new SelfTime(TimeSpan.FromSeconds(1)), Clamp.Untrimmed, Clamp.None);

            Assert.Equal(TimeSpan.FromSeconds(6), rootTime.Time);
        }

        /// <summary>
        /// The reverse direction: root 7 minus the 2-second offset gives 5; root 1 gives -1
        /// unclamped, and Untrimmed pulls that up to the clip's start, 0.
        /// </summary>
        [Theory]
        [InlineData(7, Clamp.None, 5)]
        [InlineData(1, Clamp.None, -1)]
        [InlineData(1, Clamp.Untrimmed, 0)]
        public void A_root_time_maps_back_to_the_clip(double rootSeconds, Clamp clampLocal, double expectedSelfSeconds)
        {
            var (_, _, path) = ClipAtTwoSeconds();

            var self = TimeLineCalculations.CalcPosForNestedTimelineRelativeToSelf(path, new RootTime(TimeSpan.FromSeconds(rootSeconds)), clampLocal, Clamp.None);

            Assert.Equal(TimeSpan.FromSeconds(expectedSelfSeconds), self.Time);
        }

        [Fact]
        public void The_parent_mapping_needs_a_parent()
        {
            var clip = new MelraLin.TimeLine.TimeLine("clip") { Duration = TimeSpan.FromSeconds(1) };

            // A path holding only the clip has no group above it, so the call is expected to throw
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => TimeLineCalculations.CalcPosForNestedTimelineRelativeToParent(new List<ITimeLine> { clip }, new SelfTime(TimeSpan.Zero), Clamp.None, Clamp.None));
        }
    }
}
