/*
 * Builds queues of 10 ms frames that all share one unmanaged block, drives the queue and its two
 * size strategies, and reads what became of each frame from whether its image was disposed. Frame
 * records every image as it is made, so Released lines up index by index with the start times a
 * test passes in, refused frames included.
 */
using System.Runtime.InteropServices;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Common;
using MelraLin.Video.Common.Buffering;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Ref;
using Xunit;

namespace MotionCatalyst.Tests.Video.Common
{
    /// <summary>
    /// The capture buffer's frame queue (time order, trimming by count and by duration, handing out
    /// shared copies) and the two strategies that keep it within its capacity. Frames are real
    /// VideoFrames over images on a plain unmanaged block, so a frame leaving the queue shows as a
    /// disposed image.
    /// </summary>
    public sealed class VideoFrameQueueTests : IDisposable
    {
        /// <summary>
        /// A 16x16 image at one byte per pixel needs exactly these 256 bytes, and every frame
        /// points at the same block.
        /// </summary>
        private const uint BlockSize = 256;

        private readonly nint _memory = Marshal.AllocHGlobal((int)BlockSize);

        private readonly ImageMediaType _gray = new(new ImageFormat(ImagePixelFormatEnum.GRAY8, ColorRange.Full, ColorSpace.RGB), new Size(16, 16));

        private readonly List<NativeImage> _images = [];

        public VideoFrameQueueTests()
        {
            // The queue logs refused frames through the Video logger, which the program sets up at start; the first set-up wins.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        public void Dispose() => Marshal.FreeHGlobal(_memory);

        /// <summary>
        /// Every frame lasts 10 ms from its start. The queue's interval, as the tests assert it,
        /// runs from the first start to the last start, not to the last end.
        /// </summary>
        private Ref<IVideoFrame> Frame(double startMs)
        {
            var image = new NativeImage1(_gray, new NativeBufferDummy(_memory, BlockSize), 16, new NativeImageSize(new Size(16, 16), ImagePixelFormatEnum.GRAY8));
            _images.Add(image);
            var start = TimeSpan.FromMilliseconds(startMs);
            return Ref.Own<IVideoFrame>(new VideoFrame(Ref.Own<NativeImage>(image), start, start + TimeSpan.FromMilliseconds(10)));
        }

        /// <summary>
        /// Fails the test at once if any start is refused, so later checks only ever see a queue
        /// holding every frame given.
        /// </summary>
        private VideoBufferFrameQueue QueueOf(params double[] startsMs)
        {
            var queue = new VideoBufferFrameQueue();
            foreach (var ms in startsMs)
                Assert.Equal(FrameHandlingResultEnum.Enqueued, queue.Enqueue(Frame(ms)));
            return queue;
        }

        private bool[] Released() => _images.Select(i => i.IsDisposed).ToArray();

        private static TimeSpan Ms(double ms) => TimeSpan.FromMilliseconds(ms);

        [Fact]
        public void Frames_leave_the_queue_oldest_first_and_the_interval_spans_the_first_to_the_last_start()
        {
            using var queue = QueueOf(0, 10, 20);

            Assert.Equal(new TimeInterval(Ms(0), Ms(20)), queue.CurrentTimeInterval);

            // Removing one frame disposes the oldest image (start 0) and moves the interval's
            // start to 10.
            queue.DequeueAndDisposeFrames(1);

            Assert.Equal(2, queue.Count);
            Assert.Equal([true, false, false], Released());
            Assert.Equal(new TimeInterval(Ms(10), Ms(20)), queue.CurrentTimeInterval);
        }

        [Theory]
        [InlineData(20)] // same start as the last frame
        [InlineData(15)] // older than the last frame
        public void A_frame_not_newer_than_the_last_one_is_refused_and_released(double startMs)
        {
            using var queue = QueueOf(10, 20);

            // A start of 20 equals the last one and 15 is older. Either way the queue answers
            // Duplicate, keeps its two frames and disposes the new, third image.
            var result = queue.Enqueue(Frame(startMs));

            Assert.Equal(FrameHandlingResultEnum.Duplicate, result);
            Assert.Equal(2, queue.Count);
            Assert.Equal([false, false, true], Released());
            Assert.Equal(new TimeInterval(Ms(10), Ms(20)), queue.CurrentTimeInterval);
        }

        [Fact]
        public void Removing_by_duration_stops_once_the_duration_is_covered()
        {
            using var queue = QueueOf(0, 10, 20, 30);

            // Removing frame 0 covers only 10 ms, less than 15, so frame 10 goes too. The queue
            // stops there, leaving 20 and 30.
            queue.DequeueAndDisposeFrames(Ms(15));

            Assert.Equal(2, queue.Count);
            Assert.Equal([true, true, false, false], Released());
            Assert.Equal(new TimeInterval(Ms(20), Ms(30)), queue.CurrentTimeInterval);
        }

        [Fact]
        public void Removing_more_frames_than_are_queued_is_refused_and_removes_none()
        {
            using var queue = QueueOf(0, 10);

            // Three is more than the two queued, so the call throws and, as asserted below,
            // disposes no frame.
            Assert.Throws<ArgumentException>(() => queue.DequeueAndDisposeFrames(3));

            Assert.Equal(2, queue.Count);
            Assert.DoesNotContain(true, Released());
        }

        [Fact]
        public void A_ref_array_keeps_the_frames_alive_after_the_queue_lets_them_go()
        {
            // This is not a using declaration, because the queue is disposed halfway through to
            // show the copies outliving it.
            var queue = QueueOf(0, 10);

            var copies = queue.CreateRefArray();
            queue.Dispose();

            Assert.Equal(2, copies.Length);
            Assert.DoesNotContain(true, Released());

            // Only once the copies are disposed too do the images reach their final release.
            copies.Dispose();

            Assert.DoesNotContain(false, Released());
        }

        [Fact]
        public void The_duration_strategy_drops_the_oldest_frames_beyond_its_capacity()
        {
            using var queue = new VideoBufferFrameQueue();
            var strategy = new DurationSizeStrategy(queue);
            // The capacity is 20 ms. Starts 0 to 30 span 30 ms, and dropping frame 0 leaves 10 to
            // 30, which fits.
            strategy.Resize(Ms(20));
            foreach (var ms in new double[] { 0, 10, 20, 30 })
                queue.Enqueue(Frame(ms));

            strategy.ReleaseOld();

            Assert.Equal([true, false, false, false], Released());
            Assert.Equal(new TimeInterval(Ms(10), Ms(30)), queue.CurrentTimeInterval);
        }

        [Fact]
        public void The_constant_size_strategy_keeps_the_newest_frames()
        {
            using var queue = new VideoBufferFrameQueue();
            var strategy = new ConstantSizeStrategy(queue);
            // The capacity is two frames, so of the four queued the two oldest, 0 and 10, are
            // released.
            strategy.Resize(2);
            foreach (var ms in new double[] { 0, 10, 20, 30 })
                queue.Enqueue(Frame(ms));

            strategy.ReleaseOld();

            Assert.Equal([true, true, false, false], Released());
        }

        [Fact]
        public void Resizing_the_duration_strategy_to_another_capacity_empties_the_queue_and_to_the_same_one_keeps_it()
        {
            using var queue = new VideoBufferFrameQueue();
            var strategy = new DurationSizeStrategy(queue);
            strategy.Resize(Ms(100));
            queue.Enqueue(Frame(0));
            queue.Enqueue(Frame(10));

            // Resizing to the capacity already set leaves the two queued frames alone.
            strategy.Resize(Ms(100));
            Assert.Equal(2, queue.Count);

            // A different capacity, even one both frames would fit in, empties the queue and
            // disposes every image.
            strategy.Resize(Ms(50));
            Assert.True(strategy.IsEmpty());
            Assert.DoesNotContain(false, Released());
        }

        [Fact]
        public void A_frame_given_to_a_disposed_pool_is_released()
        {
            var pool = new VideoBufferPoolZeroCopy(MotionCatalyst.Tests.TelnoRenViewModel.Fake.Of<INativeImageAllocator>(), "test",
                MotionCatalyst.Tests.TelnoRenViewModel.Fake.Of<MelraLin.Utils.Rx.ISchedulers>(("Default", System.Reactive.Concurrency.TaskPoolScheduler.Default)));
            pool.Dispose();

            // The call throws, yet the frame handed in is still released, so a caller need not
            // dispose it when delivery fails.
            Assert.Throws<ObjectDisposedException>(() => pool.FrameReceived(Frame(0)));
            Assert.DoesNotContain(false, Released());
        }
    }
}
