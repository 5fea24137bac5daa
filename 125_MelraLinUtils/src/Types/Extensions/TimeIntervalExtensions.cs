using System;

namespace MelraLin.Utils.Types.Extensions {
    public static class TimeIntervalExtensions {
        /// <summary>
        /// Does outer span inner? If an inner bound is on the outer bound it is considered spanning.
        /// </summary>
        public static bool Spans(this TimeInterval outer, TimeInterval inner) {
            // Both inner bounds must fall inside, so shared bounds count. An inverted inner
            // interval is judged only by its two endpoints.
            return outer.Spans(inner.Start) && outer.Spans(inner.End);
        }

        /// <summary>
        /// Does the interval span the point?
        /// </summary>
        public static bool Spans(this TimeInterval t, TimeSpan time) {
            // When Start is after End, no point qualifies.
            return time >= t.Start && time <= t.End;
        }

        /// <summary>
        /// Is the interval after the time, i.e. is the time smaller than the interval's start? (Not inclusive)
        /// </summary>
        public static bool After(this TimeInterval t, TimeSpan time) {
            // When Start <= End, exactly one of After, Spans and Before holds for any point. A
            // point on a bound counts as spanned.
            return time < t.Start;
        }

        /// <summary>
        /// Is the interval before the time, i.e. is the time greater than the interval's end? (Not inclusive)
        /// </summary>
        public static bool Before(this TimeInterval t, TimeSpan time) {
            return t.End < time;
        }

        /// <summary>
        /// Shift an interval by the time time.
        /// </summary>
        public static TimeInterval Shift(this TimeInterval t, TimeSpan time) {
            // Duration is preserved, and a negative time shifts the interval earlier. TimeSpan
            // addition throws OverflowException if the result leaves its range.
            return new TimeInterval(t.Start + time, t.End + time);
        }

        /// <summary>
        /// Clamp the interval's times within the interval of the time limits.
        /// </summary>
        public static TimeInterval Clamp(this TimeInterval t, TimeInterval interval) {
            return new TimeInterval(
                    t.Start.Clamp(interval.Start, interval.End), 
                    t.End.Clamp(interval.Start, interval.End)
                );
        }

        /// <summary>
        /// Clamp the start time to within a certain time
        /// </summary>
        public static TimeInterval ClampStart(this TimeInterval t, TimeSpan time) {
            // Only Start moves. End is kept and Duration is recomputed.
            return new TimeInterval(t.Start.Max(time), t.End);
        }

        /// <summary>
        /// Clamp the end time to within a certain time
        /// </summary>
        public static TimeInterval ClampEnd(this TimeInterval t, TimeSpan time) {
            return new TimeInterval(t.Start, t.End.Min(time));
        }
    }
}
