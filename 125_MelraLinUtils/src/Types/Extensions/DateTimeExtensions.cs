using System;

namespace MelraLin.Utils.Types.Extensions {
    public static class DateTimeExtensions {
        /// <summary>
        /// Return the absolute time interval of the input DateTimes.
        /// </summary>
        public static TimeSpan AbsoluteTimeTo(this DateTime a, DateTime b) {
            // The order of a and b doesn't matter: 10:00 and 10:05 give 5 minutes either way.
            TimeSpan diff = a - b;

            return diff >= TimeSpan.Zero ? diff : -diff;
        }

        /// <summary>
        /// A near B ?
        /// </summary>
        public static bool IsNear(this DateTime a, DateTime b, TimeSpan maxRange) {
            // The test is inclusive, so a gap exactly equal to maxRange counts as near.
            return a.AbsoluteTimeTo(b) <= maxRange;
        }
    }
}
