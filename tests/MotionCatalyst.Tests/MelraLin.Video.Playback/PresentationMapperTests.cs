using MelraLin.Utils.Types;
using MelraLin.Video.Playback;
using Xunit;

namespace MotionCatalyst.Tests.Video.Playback
{
    /// <summary>
    /// Buffered playback picks the source frame (and, for interlaced video shown field by field, the field) for a
    /// time on the time line, and back. A 25 fps video has 40 ms frames; doubled, 20 ms output frames.
    /// </summary>
    public sealed class PresentationMapperTests
    {
        private static readonly Rational Fps25 = new(25, 1);

        [Theory]
        [InlineData(true, 100, 100, 2, 1)]     // output frame 5 = second field of source frame 2
        [InlineData(false, 100, 100, 2, 0)]    // 2.5 frames in: still frame 2
        [InlineData(false, 10_000, 10, 9, 0)]  // past the end: the last frame
        [InlineData(false, -100, 10, 0, 0)]    // before the start: the first frame
        public void MapToSourceFrame_picks_frame_and_field(bool isFrameDoubling, int ms, int frameCount, int expectedFrame, int expectedParity)
        {
            var mapper = new PresentationMapper(Fps25, frameCount, isFrameDoubling);

            mapper.MapToSourceFrame(TimeSpan.FromMilliseconds(ms), out var frame, out var parity);

            Assert.Equal(expectedFrame, frame);
            Assert.Equal(expectedParity, parity);
        }

        [Fact]
        public void MapToPresentationTime_is_the_inverse_for_doubled_frames()
        {
            var mapper = new PresentationMapper(Fps25, 100, isFrameDoubling: true);

            var time = mapper.MapToPresentationTime(2, 1);
            mapper.MapToSourceFrame(time, out var frame, out var parity);

            Assert.Equal(TimeSpan.FromMilliseconds(100), time);
            Assert.Equal((2, 1), (frame, parity));
        }

        [Fact]
        public void Output_frame_rate_doubles_with_frame_doubling()
        {
            var doubled = new PresentationMapper(Fps25, 100, isFrameDoubling: true);

            Assert.Equal(50.0, doubled.GetOutputFrameRate().ToDouble());
        }
    }
}
