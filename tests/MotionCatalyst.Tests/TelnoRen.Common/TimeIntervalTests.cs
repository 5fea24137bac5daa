/*
 * Tests TimeInterval: how Clamp fits an interval inside another, how Start, End and Duration stay
 * consistent when one of them is set, how Slide moves the interval, and how Spans, After and
 * Before treat its ends.
 */
using TelnoRen.Common;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenCommon
{
    // TimeInterval is compared by its parts: as a whole it would need NHibernate (IUserType) at compile time.
    public class TimeIntervalTests
    {
        private static TimeInterval Seconds(double start, double end) =>
            new TimeInterval(TimeSpan.FromSeconds(start), TimeSpan.FromSeconds(end));

        [Theory]
        [InlineData(8, 12, 8, 10)]    // end pulled in to the boundary
        [InlineData(-3, 4, 0, 4)]     // start pulled in to the boundary
        [InlineData(12, 15, 10, 10)]  // wholly after: collapses onto the end
        [InlineData(-5, -2, 0, 0)]    // wholly before: collapses onto the start
        [InlineData(2, 5, 2, 5)]      // inside: unchanged
        public void Clamp_keeps_the_interval_inside_the_boundary(double start, double end, double expStart, double expEnd)
        {
            var interval = Seconds(start, end);

            // Clamp changes this interval in place and returns nothing to check.
            interval.Clamp(Seconds(0, 10));

            Assert.Equal(TimeSpan.FromSeconds(expStart), interval.Start);
            Assert.Equal(TimeSpan.FromSeconds(expEnd), interval.End);
            // Duration must still equal End − Start after clamping, including the zero-length
            // collapsed cases.
            Assert.Equal(interval.End - interval.Start, interval.Duration);
        }

        [Fact]
        public void Setters_keep_duration_equal_to_end_minus_start()
        {
            var interval = Seconds(2, 5);

            // Setting Duration keeps Start at 2 s and moves End from 5 s to 3 s.
            interval.Duration = TimeSpan.FromSeconds(1);
            Assert.Equal(TimeSpan.FromSeconds(3), interval.End);

            // Setting Start keeps End at 3 s, so Duration becomes 3 s.
            interval.Start = TimeSpan.FromSeconds(0);
            Assert.Equal(TimeSpan.FromSeconds(3), interval.Duration);

            interval.Slide(TimeSpan.FromSeconds(4));
            Assert.Equal(TimeSpan.FromSeconds(4), interval.Start);
            Assert.Equal(TimeSpan.FromSeconds(7), interval.End);
            // After the slide the interval runs from 4 s to 7 s and keeps its 3 s length.
            Assert.Equal(TimeSpan.FromSeconds(3), interval.Duration);
        }

        [Theory]
        [InlineData(1, true, false, false)]
        [InlineData(4, true, false, false)]
        [InlineData(0.5, false, true, false)]
        [InlineData(4.5, false, false, true)]
        public void Spans_is_inclusive_at_both_ends(double time, bool spans, bool after, bool before)
        {
            var interval = Seconds(1, 4);
            var t = TimeSpan.FromSeconds(time);

            Assert.Equal(spans, interval.Spans(t));
            // After(t) is true when t lies before the start (0.5 s), and Before(t) is true when t
            // lies past the end (4.5 s); both are false at either end.
            Assert.Equal(after, interval.After(t));
            Assert.Equal(before, interval.Before(t));
        }
    }
}
