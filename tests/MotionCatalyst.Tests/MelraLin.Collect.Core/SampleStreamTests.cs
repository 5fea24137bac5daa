/*
 * Tests an emitter that replays a short recording in a loop on a clock's time, and a monitor that
 * reports repeated timestamps. LoopingSamplesEmitter takes samples with strictly increasing times,
 * a clock and a wrap gap. On each Read it returns every sample whose restamped time has come since
 * the previous Read. The test clock is set by hand, so each read sees exactly the time the test
 * chose. HardwareDataMonitor checks batches of timestamps and raises DuplicateTimestampsDetected.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Helpers;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Utilities.Time;
using MotionCatalyst.Logging;
using Xunit;

namespace MotionCatalyst.Tests.Collect.Core
{
    public class SampleStreamTests
    {
        public SampleStreamTests()
        {
            // The data monitor logs through the Collect logger, which the program sets up at start; the first set-up wins.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        private sealed record Sample(int Index, TimeSpan Time) : ITimeSample<Sample>
        {
            /// <summary>
            /// Lets the emitter restamp a sample while keeping its index.
            /// </summary>
            public Sample WithTime(TimeSpan t) => this with { Time = t };
        }

        private sealed class ManualClock : IPrecisionClock
        {
            public TimeSpan Now { get; set; }
            public ClockEpoch Epoch => ClockEpoch.Uptime;
            public TimeSpan GetTimeSpan() => Now;
            public void Dispose() { }
        }

        private static TimeSpan Ms(double ms) => TimeSpan.FromMilliseconds(ms);

        // Samples at 0, 10 and 20 ms; with a 10 ms wrap one pass lasts 30 ms.
        private static readonly Sample[] Recording = [new(0, Ms(0)), new(1, Ms(10)), new(2, Ms(20))];

        private static (int Index, double Ms)[] Read(LoopingSamplesEmitter<Sample> emitter) =>
            emitter.Read().Select(s => (s.Index, s.Time.TotalMilliseconds)).ToArray();

        [Fact]
        public void Each_read_gives_the_samples_due_since_the_last_one_on_the_clocks_time()
        {
            var clock = new ManualClock { Now = Ms(1000) };
            var emitter = new LoopingSamplesEmitter<Sample>(Recording, clock, Ms(10));

            // The first read starts the loop at the clock's 1000 ms, so sample 0 is due at once.
            Assert.Equal(new[] { (0, 1000.0) }, Read(emitter));

            clock.Now = Ms(1015);
            // At 1015 only sample 1 (due at 1010) is returned; sample 2 waits for 1020.
            Assert.Equal(new[] { (1, 1010.0) }, Read(emitter));

            clock.Now = Ms(1015.5);
            Assert.Empty(Read(emitter));

            // Past the end of the recording the replay starts over.
            clock.Now = Ms(1045);
            // The second pass starts 30 ms after the first, so samples 0 and 1 fall at 1030 and
            // 1040.
            Assert.Equal(new[] { (2, 1020.0), (0, 1030.0), (1, 1040.0) }, Read(emitter));
        }

        [Fact]
        public void A_shared_reference_time_starts_the_loop_and_nothing_is_given_before_it()
        {
            var clock = new ManualClock { Now = Ms(1990) };
            var emitter = new LoopingSamplesEmitter<Sample>(Recording, clock, Ms(10), sharedReferenceTime: Ms(2000));

            // Ten milliseconds before the shared start, nothing is due.
            Assert.Empty(Read(emitter));

            clock.Now = Ms(2012);
            Assert.Equal(new[] { (0, 2000.0), (1, 2010.0) }, Read(emitter));
        }

        [Theory]
        [InlineData(new double[0])]
        [InlineData(new double[] { 0, 10, 10 })]
        public void A_recording_must_have_strictly_increasing_times(double[] times)
        {
            var samples = times.Select((t, i) => new Sample(i, Ms(t))).ToArray();

            // An empty recording and one with a repeated time are both refused.
            Assert.Throws<ArgumentException>(() => new LoopingSamplesEmitter<Sample>(samples, new ManualClock(), Ms(10)));
        }

        [Fact]
        public void Repeated_timestamps_are_reported_within_a_batch_and_across_batches()
        {
            var monitor = new HardwareDataMonitor("test");
            int reports = 0;
            monitor.DuplicateTimestampsDetected += () => reports++;

            monitor.OnBatchReceived([Ms(0), Ms(1)]);
            monitor.OnBatchReceived([Ms(2), Ms(3)]);
            Assert.Equal(0, reports);

            // The 3 that ended the previous batch also starts this one, so the repeat is found
            // across batches.
            monitor.OnBatchReceived([Ms(3), Ms(4)]);
            Assert.Equal(1, reports);

            monitor.OnBatchReceived([Ms(5), Ms(6), Ms(5)]);
            // The 5 repeats within one batch even though the two are not adjacent.
            Assert.Equal(2, reports);
        }
    }
}
