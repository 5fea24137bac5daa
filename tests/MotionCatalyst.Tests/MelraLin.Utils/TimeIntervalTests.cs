/*
 * Pins down the behaviour of TimeInterval on the closed interval from 1 s to 3 s. It covers point
 * and interval containment with inclusive bounds and the direction of Before and After. It also
 * covers Shift, the clamp methods and equality, checked on the struct and again through
 * ITimeInterval.
 */
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using Xunit;

namespace MotionCatalyst.Tests.MelraLinUtils
{
    public class TimeIntervalTests
    {
        /// <summary>
        /// Converts seconds into a TimeSpan to keep the cases short.
        /// </summary>
        private static TimeSpan S(double seconds) => TimeSpan.FromSeconds(seconds);

        private static readonly TimeInterval OneToThree = new TimeInterval(S(1), S(3));

        /// <summary>
        /// Both bounds count as spanned. After(t) is true when the interval lies after t (0.5),
        /// Before(t) when it lies before t (3.5); at or inside the bounds both are false.
        /// </summary>
        [Theory]
        [InlineData(0.5, false, true, false)]
        [InlineData(1, true, false, false)]
        [InlineData(2, true, false, false)]
        [InlineData(3, true, false, false)]
        [InlineData(3.5, false, false, true)]
        public void A_point_is_spanned_on_the_bounds_and_before_or_after_only_outside(double t, bool spans, bool after, bool before)
        {
            Assert.Equal(spans, OneToThree.Spans(S(t)));
            Assert.Equal(after, OneToThree.After(S(t)));
            Assert.Equal(before, OneToThree.Before(S(t)));
            // The same rules through the interface overloads.
            ITimeInterval viaInterface = OneToThree;
            Assert.Equal(spans, viaInterface.Spans(S(t)));
            Assert.Equal(after, viaInterface.After(S(t)));
            Assert.Equal(before, viaInterface.Before(S(t)));
        }

        /// <summary>
        /// (0.5,2) starts before 1 and (2,3.5) ends after 3, so partial overlap is not spanning; an
        /// equal interval (1,3) is.
        /// </summary>
        [Theory]
        [InlineData(1, 3, true)]
        [InlineData(1.5, 2.5, true)]
        [InlineData(0.5, 2, false)]
        [InlineData(2, 3.5, false)]
        public void An_interval_spans_another_only_when_both_bounds_are_inside(double start, double end, bool expected)
        {
            Assert.Equal(expected, OneToThree.Spans(new TimeInterval(S(start), S(end))));
            Assert.Equal(expected, ((ITimeInterval)OneToThree).Spans(new TimeInterval(S(start), S(end))));
        }

        [Fact]
        public void Shift_keeps_the_duration_and_clamp_cuts_to_the_limits()
        {
            // Shifting by -2 moves both ends, so 1..3 becomes -1..1 and the 2-second duration
            // stays.
            var shifted = OneToThree.Shift(S(-2));
            Assert.Equal(new TimeInterval(S(-1), S(1)), shifted);
            Assert.Equal(OneToThree.Duration, shifted.Duration);

            // Clamping 0..10 to 1..3 gives 1..3; ClampStart(2) raises the start to 2, and
            // ClampEnd(2) lowers the end to 2.
            var clamped = new TimeInterval(S(0), S(10)).Clamp(OneToThree);
            Assert.Equal(OneToThree, clamped);
            Assert.Equal(new TimeInterval(S(2), S(3)), OneToThree.ClampStart(S(2)));
            Assert.Equal(new TimeInterval(S(1), S(2)), OneToThree.ClampEnd(S(2)));
        }

        [Fact]
        public void Interval_equality_needs_equal_start_and_end()
        {
            // == and != compare start and end; 1..4 differs only in its end and is unequal.
            Assert.True(new TimeInterval(S(1), S(3)) == OneToThree);
            Assert.True(new TimeInterval(S(1), S(4)) != OneToThree);
            Assert.True(OneToThree.Equals((ITimeInterval)new TimeInterval(S(1), S(3))));
        }
    }
}
