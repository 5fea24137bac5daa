/*
 * Tests VideoFrameBuffer with frames that record their own disposal, so each test can tell which
 * frames the buffer freed. Every Enqueue passes the seek epoch the frame was decoded for. A seek
 * out of the window raises the epoch by one, and the buffer then refuses frames from older epochs.
 * The window sizes in frames follow from the 40 ms frame length: 200 ms ahead is 5 frames and 80
 * ms behind is 2.
 */
using MelraLin.Video.Core;
using MelraLin.Video.Playback;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Ref;
using Xunit;

namespace MotionCatalyst.Tests.Video.Playback
{
    /// <summary>
    /// The decoded-frame window of buffered playback: which frames it keeps around the playhead, which frame the
    /// decoder fetches next, and how a seek out of the window throws away frames still being decoded for the old
    /// position. 40 ms frames, 5 frames ahead and 2 behind.
    /// </summary>
    public sealed class VideoFrameBufferTests
    {
        private static readonly TimeSpan FrameDuration = TimeSpan.FromMilliseconds(40);

        private static readonly VideoFrameBufferConfig Window = new()
        {
            Lookahead = TimeSpan.FromMilliseconds(200),
            Lookbehind = TimeSpan.FromMilliseconds(80),
        };

        public VideoFrameBufferTests()
        {
            // The buffer logs through the Video logger, which the program sets up at start; the first set-up wins.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        /// <summary>
        /// Only IsDisposed and Dispose are used. Other members throw or return defaults, so any
        /// buffer path that touched image data would fail these tests.
        /// </summary>
        private sealed class Frame : IVideoFrame
        {
            public bool IsDisposed { get; private set; }
            public void Dispose() => IsDisposed = true;
            public NativeImage Image => throw new NotSupportedException();
            public InterlaceOptions Interlaced => default;
            public ImageProcessingTransforms? ProcessingTransforms => null;
            public IVideoFrame Clone(TimeSpan offset) => throw new NotSupportedException();
            public Ref<NativeImage> ShareImage() => throw new NotSupportedException();
            public TimeSpan MediaTimeEnd => TimeSpan.Zero;
            public TimeSpan MediaTimeStart => TimeSpan.Zero;
            public ImageMediaType MediaType => throw new NotSupportedException();
            public bool Equals(IVideoFrame? other) => ReferenceEquals(this, other);
        }

        private static (Ref<IVideoFrame> Ref, Frame Frame) NewFrame()
        {
            var frame = new Frame();
            // Returns both the ref handed to the buffer and the frame behind it, so disposal can
            // be checked after the ref is given away.
            return (Ref.Own<IVideoFrame>(frame), frame);
        }

        [Fact]
        public void Seek_out_of_the_window_flushes_and_refuses_frames_of_the_old_epoch()
        {
            using var buffer = new VideoFrameBuffer(FrameDuration, 100, Window);
            var oldEpoch = buffer.SeekEpoch;
            var buffered = NewFrame();
            Assert.True(buffer.Enqueue(buffered.Ref, 3, oldEpoch));

            // Index 50 lies far beyond buffered frame 3, so the window is flushed: frame 3 is
            // disposed and the epoch goes up by one.
            var wasBuffered = buffer.SeekTo(50, out var newEpoch);

            Assert.False(wasBuffered);
            Assert.Equal(oldEpoch + 1, newEpoch);
            Assert.True(buffered.Frame.IsDisposed);

            // A frame decoded for the old position arrives late: refused, and left to its owner.
            var late = NewFrame();
            Assert.False(buffer.Enqueue(late.Ref, 51, oldEpoch));
            Assert.False(late.Frame.IsDisposed);
            Assert.True(buffer.Enqueue(NewFrame().Ref, 51, newEpoch));
        }

        [Fact]
        public void Seek_inside_the_window_keeps_frames_and_epoch()
        {
            using var buffer = new VideoFrameBuffer(FrameDuration, 100, Window);
            var epoch = buffer.SeekEpoch;
            // Frames 0 to 3 are all accepted at the starting playhead.
            for (var i = 0; i <= 3; i++)
            {
                buffer.Enqueue(NewFrame().Ref, i, epoch);
            }

            // Seeking to 2 keeps all four frames: two behind covers 0 and 1, and the lookahead
            // covers 3.
            var wasBuffered = buffer.SeekTo(2, out var epochAfter);

            Assert.True(wasBuffered);
            Assert.Equal(epoch, epochAfter);
            Assert.Equal(2, buffer.CurrentPlaybackIndex);
            Assert.Equal(4, buffer.BufferedFrameCount);
        }

        [Fact]
        public void Decoder_fetches_the_nearest_missing_frame_and_idles_when_the_window_is_full()
        {
            using var buffer = new VideoFrameBuffer(FrameDuration, 100, Window);
            // Returns the new epoch, which the following Enqueue calls must pass.
            var epoch = buffer.FlushAndSeek(10);
            buffer.Enqueue(NewFrame().Ref, 10, epoch);
            buffer.Enqueue(NewFrame().Ref, 11, epoch);

            // With 10 and 11 buffered, the nearest missing frame ahead is 12 and the one behind is
            // 9.
            Assert.Equal(12, buffer.GetNextDecodeIndex());
            Assert.Equal(9, buffer.GetPrevDecodeIndex());

            for (var i = 12; i <= 15; i++)
            {
                buffer.Enqueue(NewFrame().Ref, i, epoch);
            }

            // Playhead 10 with five frames ahead means 11 to 15. With all of them buffered there
            // is nothing to fetch ahead.
            Assert.Null(buffer.GetNextDecodeIndex());
            // Frame 16 is past 10 + 5, so it is refused.
            Assert.False(buffer.Enqueue(NewFrame().Ref, 16, epoch));
        }

        [Fact]
        public void Moving_the_playhead_frees_frames_that_fall_behind_the_window()
        {
            using var buffer = new VideoFrameBuffer(FrameDuration, 100, Window);
            var frames = Enumerable.Range(0, 6).Select(_ => NewFrame()).ToList();
            for (var i = 0; i < frames.Count; i++)
            {
                buffer.Enqueue(frames[i].Ref, i, buffer.SeekEpoch);
            }

            // With the playhead at 5 and two frames behind, frames 3, 4 and 5 stay, and frames 0
            // to 2 are disposed.
            buffer.UpdatePlaybackPosition(5);

            Assert.Equal(new[] { true, true, true, false, false, false }, frames.Select(f => f.Frame.IsDisposed));
            Assert.Equal(3, buffer.BufferedFrameCount);
        }

        [Fact]
        public void Memory_budget_shrinks_both_sides_of_the_window_alike()
        {
            var config = new VideoFrameBufferConfig
            {
                Lookahead = TimeSpan.FromMilliseconds(400),
                Lookbehind = TimeSpan.FromMilliseconds(400),
                MaxMemoryBytes = 1000,
            };

            // 10 + 10 frames wanted, 10 frames of 100 bytes allowed.
            using var buffer = new VideoFrameBuffer(FrameDuration, 100, config, estimatedFrameSizeBytes: 100);
            buffer.FlushAndSeek(50);

            // Five frames on each side of 50: both sides are cut from 10 frames to 5.
            Assert.Equal((45, 55), buffer.GetBufferRange());
        }
    }
}
