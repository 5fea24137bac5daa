/*
 * Exercises RingBuffer<MediaSample>, a queue of frames with fixed capacity whose memory is drawn
 * from its Allocator. GetEmptyBuffer supplies a frame to fill and EnqueueFrame adds it; a full
 * ring reuses its oldest frame. GetFrames moves matching frames into ExternalUseFrames until
 * ReleaseFrames gives their buffers back. Resize empties the ring, and Dispose stops both buffer
 * and enqueue calls.
 */
using System;
using System.Linq;
using TelnoRen.Video.Common;
using TelnoRen.Video.Common.Utils;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenVideoCommon
{
    public class RingBufferTests
    {
        /// <summary>
        /// Takes a 64-byte buffer, stamps its start time and enqueues it. The frame is returned so
        /// tests can compare instances.
        /// </summary>
        private static MediaSample Fill(RingBuffer<MediaSample> ring, int ms)
        {
            var frame = ring.GetEmptyBuffer(64);
            frame.MediaTimeStart = TimeSpan.FromMilliseconds(ms);
            ring.EnqueueFrame(frame);
            return frame;
        }

        [Fact]
        public void A_full_ring_pushes_out_the_oldest_frame_and_reuses_its_memory()
        {
            using var ring = new RingBuffer<MediaSample>(2, null);
            var first = Fill(ring, 0);
            var second = Fill(ring, 40);

            // With both slots full, the third request gets the oldest frame's object back. So
            // third is first, and the allocator stays at 2 buffers.
            var third = Fill(ring, 80);

            Assert.Same(first, third);
            Assert.Equal(2, ring.QueueSize);
            Assert.Equal(new[] { second, third }, ring.GetQueue());
            Assert.Equal(2, ring.Allocator.NumAllocBuffers);
        }

        [Fact]
        public void Frames_taken_out_are_held_for_external_use_until_released()
        {
            using var ring = new RingBuffer<MediaSample>(5, null);
            var frames = new[] { 0, 40, 80, 120 }.Select(ms => Fill(ring, ms)).ToList();

            // The predicate keeps start times 40 to 80 ms inclusive, so frames 1 and 2 are removed
            // from the queue.
            var taken = ring.GetFrames(f => f.MediaTimeStart >= TimeSpan.FromMilliseconds(40) && f.MediaTimeStart <= TimeSpan.FromMilliseconds(80));

            Assert.Equal(new[] { frames[1], frames[2] }, taken);
            Assert.Equal(new[] { frames[0], frames[3] }, ring.GetQueue());
            Assert.Equal(taken, ring.ExternalUseFrames);

            ring.ReleaseFrames(taken);

            Assert.Empty(ring.ExternalUseFrames);
            // Releasing the two taken frames returns both of their buffers to the allocator.
            Assert.Equal(2, ring.Allocator.BuffersReleased.Count());
        }

        [Fact]
        public void Resizing_empties_the_ring()
        {
            using var ring = new RingBuffer<MediaSample>(3, null);
            Fill(ring, 0);
            Fill(ring, 40);

            // Resizing drops the two queued frames and releases their buffers.
            ring.Resize(10);

            Assert.Equal(0, ring.QueueSize);
            Assert.Equal(10, ring.QueueCapacity);
            Assert.Equal(2, ring.Allocator.BuffersReleased.Count());
            Assert.Throws<ArgumentException>(() => ring.Resize(-1));
        }

        [Fact]
        public void A_disposed_ring_hands_out_no_buffer()
        {
            var ring = new RingBuffer<MediaSample>(3, null);
            ring.Dispose();

            // Assert.Throws matches the exact type. So GetEmptyBuffer throws a plain Exception,
            // while EnqueueFrame throws ObjectDisposedException.
            Assert.Throws<Exception>(() => ring.GetEmptyBuffer(64));
            Assert.Throws<ObjectDisposedException>(() => ring.EnqueueFrame(new MediaSample()));
        }
    }
}
