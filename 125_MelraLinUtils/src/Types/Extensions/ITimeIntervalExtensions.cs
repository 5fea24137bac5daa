using System;

namespace MelraLin.Utils.Types.Extensions {
    /// <summary>
    /// Values typed as TimeInterval bind to the TimeIntervalExtensions overloads instead. Results
    /// here are always a boxed TimeInterval.
    /// </summary>
    public static class ITimeIntervalExtensions {
        /// <summary>
        /// Does outer span inner?
        /// </summary>
        public static bool Spans(this ITimeInterval outer, ITimeInterval inner) {
            // Both ends are inclusive, as in the TimeInterval overloads. An interval whose Start
            // is after its End spans nothing.
            return outer.Spans(inner.Start) && outer.Spans(inner.End);
        }

        /// <summary>
        /// Does the interval span the point?
        /// </summary>
        public static bool Spans(this ITimeInterval t, TimeSpan time) {
            return time >= t.Start && time <= t.End;
        }

        /// <summary>
        /// Is the time before the interval's start time. (Not inclusive)
        /// </summary>
        public static bool After(this ITimeInterval t, TimeSpan time) {
            // A time exactly at Start is not After; it counts as spanned.
            return time < t.Start;
        }

        /// <summary>
        /// Is the time after the interval's end time. (Not inclusive)
        /// </summary>
        public static bool Before(this ITimeInterval t, TimeSpan time) {
            return t.End < time;
        }

        /// <summary>
        /// Shift an interval by the time time.
        /// </summary>
        public static ITimeInterval Shift(this ITimeInterval t, TimeSpan time) {
            // A new TimeInterval is returned, so the type of the caller's implementation is not
            // kept.
            return new TimeInterval(t.Start + time, t.End + time);
        }

        /// <summary>
        /// Clamp the interval's times within the interval of the time limits.
        /// </summary>
        public static ITimeInterval Clamp(this ITimeInterval t, ITimeInterval interval) {
            return new TimeInterval(
                t.Start.Clamp(interval.Start, interval.End),
                t.End.Clamp(interval.Start, interval.End)
            );
        }

        /// <summary>
        /// Clamp the start time to within a certain time
        /// </summary>
        public static ITimeInterval ClampStart(this ITimeInterval t, TimeSpan time) {
            return new TimeInterval(t.Start.Max(time), t.End);
        }

        /// <summary>
        /// Clamp the end time to within a certain time
        /// </summary>
        public static ITimeInterval ClampEnd(this ITimeInterval t, TimeSpan time) {
            return new TimeInterval(t.Start, t.End.Min(time));
        }
    }
}
