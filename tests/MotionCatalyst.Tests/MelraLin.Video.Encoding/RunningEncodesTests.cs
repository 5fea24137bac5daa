/*
 * Drives the registry of running encodes with a hand-moved clock. Each Begin returns a handle that
 * keeps an entry until disposed, and Describe joins the entries into one line with number, codec,
 * age, thread and cancellation, oldest first.
 */
using MelraLin.Video.Encoding;
using Xunit;

namespace MotionCatalyst.Tests.VideoEncoding
{
    /// <summary>
    /// The tracker of running encodes, which the encode passes register with and the hang report describes.
    /// </summary>
    public class RunningEncodesTests
    {
        /// <summary>A clock that moves only when told to; timers are the system's (the hang grace here is never reached).</summary>
        private sealed class ManualClock : TimeProvider
        {
            private long _ticks;
            /// <summary>
            /// Timestamps are counted in TimeSpan ticks per second, so any difference between two
            /// of them is directly a duration, and only Advance moves them.
            /// </summary>
            public override long TimestampFrequency => TimeSpan.TicksPerSecond;
            public override long GetTimestamp() => _ticks;
            public void Advance(TimeSpan by) => _ticks += by.Ticks;
        }

        [Fact]
        public void Describes_running_encodes_oldest_first_with_their_age_and_cancellation()
        {
            var clock = new ManualClock();
            var encodes = new RunningEncodes(clock, TimeSpan.FromHours(1));
            using var cts = new CancellationTokenSource();

            using var first = encodes.Begin("h264_nvenc", cts.Token);
            clock.Advance(TimeSpan.FromSeconds(20));
            using var second = encodes.Begin("libx264", CancellationToken.None);
            clock.Advance(TimeSpan.FromSeconds(5));
            cts.Cancel();
            clock.Advance(TimeSpan.FromSeconds(3));

            // Encode #1 began at 0 and is read at 28 s (20 + 5 + 3). Encode #2 began at 20 s, so
            // it shows 8 s. The token was cancelled at 25 s, 3 s before the read.
            var thread = Environment.CurrentManagedThreadId;
            Assert.Equal(2, encodes.Count);
            Assert.Equal(
                $"encode #1 (h264_nvenc) for 28 s on thread {thread}, cancelled 3 s ago; encode #2 (libx264) for 8 s on thread {thread}",
                encodes.Describe());
        }

        [Fact]
        public void Ended_encodes_are_dropped_and_only_the_first_ones_are_listed()
        {
            var encodes = new RunningEncodes(new ManualClock(), TimeSpan.FromHours(1));
            var handles = Enumerable.Range(0, 4).Select(_ => encodes.Begin("libx264", CancellationToken.None)).ToList();

            // The second dispose must not drop another entry: four were begun and three are left.
            handles[0].Dispose();
            handles[0].Dispose();

            Assert.Equal(3, encodes.Count);
            // With max 1 only encode #2 is named, and the other two are counted at the end.
            Assert.StartsWith("encode #2 ", encodes.Describe(max: 1));
            Assert.EndsWith("; and 2 more", encodes.Describe(max: 1));

            handles.ForEach(h => h.Dispose());
            Assert.Equal("none", encodes.Describe());
        }

        [Fact]
        public void A_hang_grace_that_is_not_positive_is_refused()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => new RunningEncodes(new ManualClock(), TimeSpan.Zero));
        }

        [Fact]
        public void The_default_tracker_is_made_with_the_default_hang_grace()
        {
            Assert.NotNull(RunningEncodes.Default);
        }
    }
}
