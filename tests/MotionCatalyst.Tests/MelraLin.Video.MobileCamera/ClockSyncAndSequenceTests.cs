using MelraLin.Video.MobileCamera.Models;
using MelraLin.Video.MobileCamera.Transport;
using MotionCatalyst.Logging;
using Xunit;

namespace MotionCatalyst.Tests.MobileCamera
{
    /// <summary>
    /// The receive-side rules of the phone link: how preview sequence numbers are classified
    /// (SequenceGapTracker) and how ping/pong timestamps become a clock offset (ClockSyncFilter).
    /// </summary>
    public sealed class ClockSyncAndSequenceTests
    {
        public ClockSyncAndSequenceTests()
        {
            // Both classes log through the Video logger; the first set-up wins.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        [Theory]
        [InlineData(new[] { 1, 2, 3 }, 0, 0, 0, 0, 0)]
        [InlineData(new[] { 10, 10 }, 0, 0, 1, 0, 0)]           // duplicate keeps the anchor
        [InlineData(new[] { 10, 13, 14 }, 2, 0, 0, 0, 0)]       // two missed frames
        [InlineData(new[] { 65535, 2 }, 2, 0, 0, 1, 0)]         // forward across the 16-bit wrap: 0 and 1 missed
        [InlineData(new[] { 110, 100, 111 }, 0, 1, 0, 0, 0)]    // late frame within 64: anchor stays at 110
        [InlineData(new[] { 110, 46, 111 }, 0, 1, 0, 0, 0)]     // 64 back is still a reorder
        [InlineData(new[] { 5000, 3, 4 }, 0, 0, 0, 0, 1)]       // large backward jump: restart, re-anchored at 3
        [InlineData(new[] { 40000, 3 }, 25538, 0, 0, 1, 0)]     // more than half the space back reads as a forward gap
        public void Sequence_numbers_are_classified_per_stream(int[] sequence, long gap, long reorder, long duplicate, long wrap, long restart)
        {
            var tracker = new SequenceGapTracker("test");
            foreach (var seq in sequence)
                tracker.Observe((ushort)seq);

            Assert.Equal(new SequenceGapStats(sequence.Length, gap, reorder, duplicate, wrap, restart), tracker.Snapshot());
        }

        private long _nowMs;

        private ClockSyncFilter NewFilter() => new(ConnectionType.USB, () => _nowMs);

        /// <summary>One probe (µs) with the phone clock offsetMs ahead and 2 ms each way.</summary>
        private static (long, long, long, long) Probe(long t1Us, long offsetMs)
        {
            var t2 = t1Us + 2_000 + offsetMs * 1000;
            var t3 = t2 + 500;
            return (t1Us, t2, t3, t1Us + 4_500);
        }

        [Fact]
        public void First_probe_seeds_the_offset_midpoint_and_the_round_trip_excludes_phone_hold_time()
        {
            var filter = NewFilter();
            Assert.Equal(ClockSyncState.Unsynced, filter.SyncState);
            Assert.Equal(0, filter.EstimatedOffsetMs);

            var (t1, t2, t3, t4) = Probe(1_000_000, 100);
            filter.Update(t1, t2, t3, t4);

            Assert.True(filter.IsConverged);
            Assert.Equal(100, filter.EstimatedOffsetMs);
            Assert.Equal(100_000, filter.EstimatedOffsetUs);
            Assert.Equal(4, filter.EstimatedRttMs);
            Assert.Equal(1, filter.BurstSampleCount);
        }

        [Theory]
        [InlineData(0, 10_000, 20_000, 5_000)]                    // phone held it longer than the round trip: negative RTT
        [InlineData(0, 200_000_000_000_000, 200_000_000_000_001, 10)] // phone time in another clock domain
        public void Impossible_probes_are_dropped_without_touching_the_filter(long t1, long t2, long t3, long t4)
        {
            var filter = NewFilter();
            filter.Update(t1, t2, t3, t4);

            Assert.False(filter.IsConverged);
            Assert.Equal(ClockSyncState.Unsynced, filter.SyncState);
        }

        [Theory]
        [InlineData(5_000, ClockSyncState.Locked)]
        [InlineData(5_001, ClockSyncState.Holdover)]
        [InlineData(30_000, ClockSyncState.Holdover)]
        [InlineData(30_001, ClockSyncState.Stale)]
        public void Sync_state_ages_from_the_last_accepted_probe(long elapsedMs, ClockSyncState expected)
        {
            var filter = NewFilter();
            var (t1, t2, t3, t4) = Probe(1_000_000, 100);
            filter.Update(t1, t2, t3, t4);

            _nowMs = elapsedMs;

            Assert.Equal(expected, filter.SyncState);
            Assert.Equal(elapsedMs, filter.TimeSinceLastSampleMs);
        }

        [Fact]
        public void An_offset_jump_is_rejected_twice_and_taken_on_the_third_consecutive_outlier()
        {
            var filter = NewFilter();
            var (t1, t2, t3, t4) = Probe(1_000_000, 100);
            filter.Update(t1, t2, t3, t4);

            for (var i = 1; i <= 3; i++)
            {
                _nowMs = i * 500;
                (t1, t2, t3, t4) = Probe(1_000_000 + i * 500_000, 10_000);
                filter.Update(t1, t2, t3, t4);
                Assert.Equal(i < 3 ? 100 : 10_000, filter.EstimatedOffsetMs);
            }
        }
    }
}
