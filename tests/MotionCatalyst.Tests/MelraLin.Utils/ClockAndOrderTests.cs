/*
 * Exercises clock and ordering helpers. PrecisionClockSynchronizer is tested measuring and
 * re-measuring the gap between two clock functions; the third test uses the synchronizer from the
 * TelnoRen.Utilities.Time namespace. The file also covers outlier filtering with Peirce's
 * criterion, monotonic checks, FirstIndexBy, interval Lerp and the disposal order of
 * DependentCompositeDisposable. The clocks are local lambdas over captured variables, so each test
 * decides exactly what every reading returns.
 */
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Math;
using MelraLin.Utils.Time;
using MelraLin.Utils.Types;
using MotionCatalyst.Logging;
using Xunit;

namespace MotionCatalyst.Tests.MelraLinUtils
{
    public class ClockAndOrderTests
    {
        [Fact]
        public void Synchronizer_measures_the_offset_between_two_clocks()
        {
            // Clock B runs 250 ms behind clock A; each reading advances both by 1 ms.
            long ticks = 0;
            // Only ClockA advances the shared counter, so when A is read before B both readings
            // see the same tick and differ by exactly 250 ms, which the assertion expects to six
            // decimal places.
            TimeSpan ClockA() => TimeSpan.FromMilliseconds(++ticks + 250);
            TimeSpan ClockB() => TimeSpan.FromMilliseconds(ticks);

            var synchronizer = new PrecisionClockSynchronizer(ClockA, ClockB);
            synchronizer.Synchronize();

            Assert.Equal(250, synchronizer.Diff.TotalMilliseconds, 6);
        }

        [Fact]
        public void Resynchronize_follows_a_drifting_clock()
        {
            var offset = 100.0;
            // Apart from the captured offset both clocks are constant, so Diff equals the offset;
            // raising it to 130 and resynchronizing shows that the new gap replaces the old one.
            var synchronizer = new PrecisionClockSynchronizer(() => TimeSpan.FromMilliseconds(1000 + offset), () => TimeSpan.FromMilliseconds(1000));
            synchronizer.Synchronize();
            Assert.Equal(100, synchronizer.Diff.TotalMilliseconds, 6);

            offset = 130;
            synchronizer.Resynchronize();
            Assert.Equal(130, synchronizer.Diff.TotalMilliseconds, 6);
        }

        /// <summary>
        /// The first Synchronize reads only a throwing camera clock, so it gets no sample; the test
        /// expects no exception from it and a later Resynchronize that yields 1100 − 1000 = 100.
        /// </summary>
        [Fact]
        public void A_synchronize_that_got_no_sample_leaves_the_next_resynchronize_a_full_one()
        {
            // The camera clock can be read only once the camera runs; then it is 100 ms behind.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
            var cameraRunning = false;
            var synchronizer = new TelnoRen.Utilities.Time.PrecisionClockSynchronizer(
                () => TimeSpan.FromMilliseconds(1100),
                () => cameraRunning ? TimeSpan.FromMilliseconds(1000) : throw new InvalidOperationException("camera not running"));
            synchronizer.Synchronize();

            cameraRunning = true;
            synchronizer.Resynchronize();

            Assert.Equal(100, synchronizer.Diff.TotalMilliseconds, 6);
        }

        [Fact]
        public void Peirces_criterion_drops_an_outlier_and_keeps_the_rest()
        {
            // Seven values cluster around 10 and 25.0 lies far off, so exactly that one value is
            // expected to be dropped; a two-element input comes back unchanged.
            var samples = new[] { 10.0, 10.1, 9.9, 10.05, 9.95, 10.02, 9.98, 25.0 };

            var kept = samples.PeircesCriterion().ToList();

            Assert.DoesNotContain(25.0, kept);
            Assert.Equal(7, kept.Count);
            Assert.Equal(new[] { 1.0, 2.0 }, new[] { 1.0, 2.0 }.PeircesCriterion());
        }

        /// <summary>
        /// {1,2,2,3} repeats a value, so it increases but not strictly; {1,3,2} falls, so it passes
        /// neither check; the assert variant throws ArgumentException whenever the strict check
        /// fails.
        /// </summary>
        [Theory]
        [InlineData(new long[] { 1, 2, 2, 3 }, true, false)]
        [InlineData(new long[] { 1, 2, 3, 4 }, true, true)]
        [InlineData(new long[] { 1, 3, 2 }, false, false)]
        public void Monotonic_checks_tell_strict_from_plain_increase(long[] values, bool increasing, bool strict)
        {
            Assert.Equal(increasing, values.IsIncreasingMonotonically());
            Assert.Equal(strict, values.IsIncreasingMonotonicallyStrict());
            if (strict)
                values.AssertIncreasesMonotonicallyStrict();
            else
                Assert.Throws<ArgumentException>(() => values.AssertIncreasesMonotonicallyStrict());
        }

        [Fact]
        public void FirstIndexBy_also_tests_a_zero_item()
        {
            // The first match is the zero at index 1, so the predicate is applied to a zero item
            // rather than that item being skipped.
            Assert.Equal(1, new[] { -1, 0, 1 }.FirstIndexBy(v => v >= 0));
        }

        [Fact]
        public void Lerp_maps_and_clamps_between_intervals()
        {
            var source = new Interval<double>(0, 10);
            var dest = new Interval<double>(100, 200);

            // 5 is the midpoint of 0..10 and maps to 150 in 100..200; 20 and -5 lie outside the
            // source and clamp to 200 and 100.
            Assert.Equal(150, MathUtils.Lerp(5, source, dest), 9);
            Assert.Equal(200, MathUtils.Lerp(20, source, dest), 9);
            Assert.Equal(100, MathUtils.Lerp(-5, source, dest), 9);
        }

        /// <summary>
        /// Appends its name to a shared log when disposed, so the log records the dispose order.
        /// </summary>
        private sealed class Recording : IDisposable
        {
            private readonly List<string> _log;
            private readonly string _name;
            public Recording(List<string> log, string name) { _log = log; _name = name; }
            public void Dispose() => _log.Add(_name);
        }

        /// <summary>
        /// BeforeDisposables puts the dependent ahead of a and b, and AfterDisposables puts it
        /// after them; a and b keep the order given. Disposing twice still leaves three entries, so
        /// the second call disposes nothing again.
        /// </summary>
        [Theory]
        [InlineData(DisposeOrder.BeforeDisposables, "dependent,a,b")]
        [InlineData(DisposeOrder.AfterDisposables, "a,b,dependent")]
        public void Dependent_is_disposed_in_the_order_asked_for(DisposeOrder order, string expected)
        {
            var log = new List<string>();
            var composite = new DependentCompositeDisposable<Recording>(
                new Recording(log, "dependent"), order, new Recording(log, "a"), new Recording(log, "b"));

            composite.Dispose();
            composite.Dispose();

            Assert.Equal(expected, string.Join(",", log));
        }
    }
}
