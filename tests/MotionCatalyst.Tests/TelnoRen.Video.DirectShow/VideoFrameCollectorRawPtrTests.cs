/*
 * Exercises VideoFrameCollectorRawPtr in DirectIntoRingBuffer mode. A writer takes an empty
 * buffer, fills it and enqueues it, then reports it received or dropped. A received frame is
 * marked good, counted and announced through NewFrame; a dropped frame is marked bad, counted and
 * kept in the queue. The tests also check that direct access is refused in copy mode, that frames
 * leave by an inclusive start-time window, how capacity follows frame rate and retention, and what
 * a locked ring refuses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TelnoRen.Services.Logging;
using TelnoRen.Video.Common;
using TelnoRen.Video.DirectShow.Graph.CaptureX;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenVideoDirectShow
{
    /// <summary>
    /// The frame collector the capture and preview streamers write into. Only its direct mode runs here: in copy mode it copies
    /// through kernel32, which Linux has not.
    /// </summary>
    public class VideoFrameCollectorRawPtrTests
    {
        public VideoFrameCollectorRawPtrTests()
        {
            var dir = new DirectoryInfo(Path.GetTempPath());
            // The same temporary directory serves as both of the logging service's directories.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Debug, dir, dir));
        }

        private static VideoFrameCollectorRawPtr DirectCollector(double ringbufferSeconds = 1)
        {
            // Direct mode is set in the initializer, and Start runs before any frame is written.
            var collector = new VideoFrameCollectorRawPtr(null, null, ringbufferSeconds) { Mode = VideoFrameCollectorModeEnum.DirectIntoRingBuffer };
            collector.Start();
            return collector;
        }

        private static MediaSample Enqueue(VideoFrameCollectorRawPtr collector, int ms)
        {
            // Takes a 16-byte buffer and marks all of it as used before stamping the time.
            var frame = collector.DirectRingBufferGetEmptyBuffer(16);
            frame.BufferUsedSize = 16;
            frame.MediaTimeStart = TimeSpan.FromMilliseconds(ms);
            // Enqueueing only places the frame in the ring; FrameReceived or FrameDropped reports
            // it afterwards.
            collector.DirectRingBufferEnqueueBuffer(frame);
            return frame;
        }

        [Fact]
        public void In_direct_mode_a_received_frame_is_marked_good_and_announced_a_dropped_one_is_kept_marked_bad()
        {
            var collector = DirectCollector();
            var announced = new List<MediaSample>();
            collector.NewFrame += announced.Add;

            var good = Enqueue(collector, 0);
            collector.FrameReceived(good);
            var bad = Enqueue(collector, 40);
            // The dropped frame stays queued with DataOk false and is not announced.
            collector.FrameDropped(bad);

            Assert.True(good.DataOk);
            Assert.False(bad.DataOk);
            Assert.Equal(new[] { good }, announced);
            // The queue copy holds both frames, in the order they were enqueued.
            Assert.Equal(new[] { good, bad }, collector.GetQueueCopy());
            Assert.Equal(1u, collector.NumFramesReceived);
            Assert.Equal(1u, collector.NumFramesDropped);
        }

        [Fact]
        public void Direct_buffer_access_is_refused_in_copy_mode()
        {
            // A collector that is not started but is in copy mode rejects both direct calls.
            var collector = new VideoFrameCollectorRawPtr(null, null, 1) { Mode = VideoFrameCollectorModeEnum.CopyBufferDeepCopyToRingBuffer };

            Assert.Throws<NotSupportedException>(() => collector.DirectRingBufferGetEmptyBuffer(16));
            Assert.Throws<NotSupportedException>(() => collector.DirectRingBufferEnqueueBuffer(new MediaSample()));
        }

        [Fact]
        public void Frames_are_handed_out_by_start_time_within_the_inclusive_window_and_sorted()
        {
            var collector = DirectCollector();
            // Frames are enqueued out of time order to check that the result comes out sorted.
            foreach (var ms in new[] { 120, 0, 80, 40, 160 })
                collector.FrameReceived(Enqueue(collector, ms));

            // The window from 40 to 120 ms includes both ends, so three frames come out sorted and
            // the frames at 0 and 160 ms remain.
            var frames = collector.GetFramesFromQueue(TimeSpan.FromMilliseconds(40), TimeSpan.FromMilliseconds(120)).ToList();

            Assert.Equal(new[] { 40.0, 80.0, 120.0 }, frames.Select(f => f.MediaTimeStart.TotalMilliseconds));
            Assert.Equal(2, collector.QueueSize);
        }

        [Theory]
        [InlineData(30, 2, 60)]
        [InlineData(29.97, 1, 30)]
        [InlineData(25, 0.1, 10)]
        public void The_ring_keeps_the_retention_seconds_of_frames_at_the_maximum_rate_but_never_fewer_than_ten(double fps, double seconds, int expected)
        {
            // Capacity is frame rate times retention seconds: 30 × 2 gives 60 and 29.97 × 1 gives
            // 30. For 25 × 0.1 the product of 2.5 is raised to the floor of 10.
            var collector = new VideoFrameCollectorRawPtr(null, null, seconds);

            collector.SetMaximumFrameRate(fps);

            Assert.Equal(expected, collector.QueueCapacity);
        }

        [Fact]
        public void A_locked_collector_has_every_slot_preallocated_and_refuses_to_give_them_up()
        {
            var collector = DirectCollector();
            // At 12 fps with the default 1 s retention, the ring holds 12 slots.
            collector.SetMaximumFrameRate(12);

            // Locking fills every slot with a 64-byte buffer and returns those buffers.
            var slots = collector.LockAndPreallocateRingBuffer(64);

            Assert.Equal(12, slots.Count);
            Assert.All(slots, s => Assert.Equal(64u, s.BufferSize));
            // Every slot is a separate object.
            Assert.Equal(12, slots.Distinct().Count());
            // While the ring is locked, resizing, clearing, releasing the slots and locking again
            // all throw.
            Assert.ThrowsAny<Exception>(() => collector.Resize(20));
            Assert.ThrowsAny<Exception>(() => collector.Clear());
            Assert.ThrowsAny<Exception>(() => collector.ReleaseFrames(slots));
            Assert.ThrowsAny<Exception>(() => collector.Lock());

            collector.Unlock();
            // After Unlock, the ring can be resized again.
            collector.Resize(20);
            Assert.Equal(20, collector.QueueCapacity);
        }
    }
}
