using System;
using System.Diagnostics;

namespace MelraLin.Utils.Types.Extensions
{
    /// <summary>
    /// Short suffixes turn a number into a span, e.g. 5.s() is five seconds and 250.ms() a quarter
    /// second.
    /// </summary>
    public static class TimeSpanExtensions
    {
        /// <summary>Returns a TimeSpan that represents a specified number of days</summary>
        [DebuggerStepThrough]
        public static TimeSpan d(this int val) => TimeSpan.FromDays(val);
        [DebuggerStepThrough]
        public static TimeSpan h(this int val) => TimeSpan.FromHours(val);
        [DebuggerStepThrough]
        public static TimeSpan s(this int val) => TimeSpan.FromSeconds(val);
        [DebuggerStepThrough]
        public static TimeSpan ms(this int val) => TimeSpan.FromMilliseconds(val);

        [DebuggerStepThrough]
        public static TimeSpan d(this uint val) => TimeSpan.FromDays(val);
        [DebuggerStepThrough]
        public static TimeSpan h(this uint val) => TimeSpan.FromHours(val);
        [DebuggerStepThrough]
        public static TimeSpan s(this uint val) => TimeSpan.FromSeconds(val);
        [DebuggerStepThrough]
        public static TimeSpan ms(this uint val) => TimeSpan.FromMilliseconds(val);

        /// <summary>
        /// The double overloads accept fractions, so 1.5.s() is 1500 ms; TimeSpan.From* with a
        /// double rounds to whole milliseconds on this framework.
        /// </summary>
        [DebuggerStepThrough]
        public static TimeSpan d(this double val) => TimeSpan.FromDays(val);
        [DebuggerStepThrough]
        public static TimeSpan h(this double val) => TimeSpan.FromHours(val);
        [DebuggerStepThrough]
        public static TimeSpan s(this double val) => TimeSpan.FromSeconds(val);
        [DebuggerStepThrough]
        public static TimeSpan ms(this double val) => TimeSpan.FromMilliseconds(val);

        [DebuggerStepThrough]
        public static TimeSpan d(this long val) => TimeSpan.FromDays(val);
        [DebuggerStepThrough]
        public static TimeSpan h(this long val) => TimeSpan.FromHours(val);
        [DebuggerStepThrough]
        public static TimeSpan s(this long val) => TimeSpan.FromSeconds(val);
        [DebuggerStepThrough]
        public static TimeSpan ms(this long val) => TimeSpan.FromMilliseconds(val);

        /// <summary>
        /// Returns a new timespan that is clamped between min and max.
        /// </summary>
        public static TimeSpan Clamp(this TimeSpan value, TimeSpan min, TimeSpan max) => min.Max(max.Min(value));
        /// <summary>
        /// Returns a new timespan that is bigger than this 
        /// </summary>
        public static TimeSpan Max(this TimeSpan t1, TimeSpan t2) => t1 < t2 ? t2 : t1;
        /// <summary>
        /// Returns a new timespan that is smaller than this 
        /// </summary>
        public static TimeSpan Min(this TimeSpan t1, TimeSpan t2) => t1 > t2 ? t2 : t1;
        /// <summary>
        /// Returns a new timespan that is greater or equal to zero
        /// </summary>
        public static TimeSpan Abs(this TimeSpan span) => TimeSpan.FromTicks(System.Math.Abs(span.Ticks));

        /// <summary>
        /// Rounds the ticks to the nearest value of the given span
        /// </summary>
        public static long Round(this long dateTicks, TimeSpan span)
        {
            // A zero span would divide by zero, so the input is returned unchanged; zero ticks is
            // returned as is.
            if (dateTicks == 0 || span.Ticks == 0) return dateTicks;
            // Adding half a span before dividing rounds to the nearest multiple, with halves going
            // up: span 10, 14 gives 10 and 15 gives 20.
            return ((dateTicks + (span.Ticks / 2)) / span.Ticks) * span.Ticks;
        }
        /// <summary>
        /// Rounds the ticks to the largest value of the given span
        /// </summary>
        public static long Round(this long dateTicks, TimeSpan span, TimeSpan grace)
        {
            if (dateTicks == 0 || span.Ticks == 0) return dateTicks;
            // Adding span minus grace means values up to grace past a multiple stay there and
            // anything later moves up: span 10, grace 3, 12 gives 10 and 13 gives 20.
            return ((dateTicks + (span.Ticks - grace.Ticks)) / span.Ticks) * span.Ticks;
        }
        /// <summary>
        /// Floors the given ticks value to the nearest value of the given span
        /// </summary>
        public static long Floor(this long dateTicks, TimeSpan span)
        {
            if (dateTicks == 0 || span.Ticks == 0) return dateTicks;
            // Integer division drops the remainder: span 10, 19 gives 10.
            return (dateTicks / span.Ticks) * span.Ticks;
        }
        /// <summary>
        /// Ceils the given ticks value to the largest value of the given span
        /// </summary>
        public static long Ceil(this long dateTicks, TimeSpan span)
        {
            if (dateTicks == 0 || span.Ticks == 0) return dateTicks;
            // Adding span minus one moves any remainder up to the next multiple while exact
            // multiples stay: span 10, 11 gives 20 and 10 gives 10.
            return ((dateTicks + span.Ticks - 1) / span.Ticks) * span.Ticks;
        }

        /// <summary>
        /// Rounds the time to the nearest value of the given span
        /// </summary>
        public static TimeSpan Round(this TimeSpan time, TimeSpan span) => new TimeSpan(Round(time.Ticks, span));
        /// <summary>
        /// Rounds the time to the largest value of the given span
        /// </summary>
        public static TimeSpan Round(this TimeSpan time, TimeSpan span, TimeSpan grace) => new TimeSpan(Round(time.Ticks, span, grace));
        /// <summary>
        /// Floors the time to the nearest value of the given span
        /// </summary>
        public static TimeSpan Floor(this TimeSpan time, TimeSpan span) => new TimeSpan(Floor(time.Ticks, span));
        /// <summary>
        /// Ceils the time to the largest value of the given span
        /// </summary>
        public static TimeSpan Ceil(this TimeSpan time, TimeSpan span) => new TimeSpan(Ceil(time.Ticks, span));

        /// <summary>
        /// Creates a new TimeSpan from the given amount of microseconds expressed as an integer
        /// </summary>
        public static TimeSpan FromMicroseconds(long microSeconds) => TimeSpan.FromTicks(microSeconds * 10);
        /// <summary>
        /// Returns the microseconds of this timespane expressed as an integer
        /// </summary>
        public static long TotalMicroseconds(this TimeSpan t) => t.Ticks / 10;
    }
}
