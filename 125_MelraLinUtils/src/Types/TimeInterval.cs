/*
 * Holds an immutable pair of TimeSpan bounds and caches their difference as Duration, computed
 * once in the constructor. Equality, hashing and the operators all compare Start, End and Duration
 * field by field. Implicit conversions let a (start, end) tuple stand in for an interval and back.
 * Nothing enforces Start before End, so Duration may be negative.
 */
using System;
using System.Globalization;

namespace MelraLin.Utils.Types {
    public readonly struct TimeInterval : IEquatable<TimeInterval>, IEquatable<ITimeInterval>, ITimeInterval {
        public TimeSpan Start { get; }

        public TimeSpan End { get; }

        public TimeSpan Duration { get; }

        public TimeInterval(TimeSpan startTime, TimeSpan endTime) {
            Start = startTime;
            End = endTime;
            // Example: start 5s and end 3s give a Duration of -2s.
            Duration = endTime - startTime;
        }

        public static TimeInterval Zero => new TimeInterval(TimeSpan.Zero, TimeSpan.Zero);

        public bool Equals(ITimeInterval timeInterval) {
            // The two-argument Equals call binds to the static object.Equals, so each TimeSpan is
            // boxed and compared by value.
            if (!Equals(Start, timeInterval.Start)) return false;
            if (!Equals(End, timeInterval.End)) return false;
            if (!Equals(Duration, timeInterval.Duration)) return false;

            return true;
        }

        public bool Equals(TimeInterval timeInterval) {
            if (!Equals(Start, timeInterval.Start)) return false;
            if (!Equals(End, timeInterval.End)) return false;
            if (!Equals(Duration, timeInterval.Duration)) return false;

            return true;
        }

        public override bool Equals(object obj) {
            // Only this struct matches here, so another ITimeInterval implementation is unequal
            // even when Equals(ITimeInterval) would return true.
            if (!(obj is TimeInterval timeInterval)) {
                return false;
            }
            return Equals(timeInterval);
        }

        public override int GetHashCode() {
            int hash = Start.GetHashCode();
            // Each step multiplies by 29 before adding the next field's hash, so swapping Start
            // and End usually changes the result.
            hash = hash * 29 + End.GetHashCode();
            hash = hash * 29 + Duration.GetHashCode();

            return hash;
        }

        public static bool operator ==(TimeInterval timeInterval1, TimeInterval timeInterval2) {
            return timeInterval1.Equals(timeInterval2);
        }

        public static bool operator !=(TimeInterval timeInterval1, TimeInterval timeInterval2) {
            return !(timeInterval1 == timeInterval2);
        }

        public static implicit operator (TimeSpan startTime, TimeSpan endTime)(TimeInterval interval) {
            return (interval.Start, interval.End);
        }

        /// <summary>
        /// Duration is recomputed by the constructor, not taken from the tuple.
        /// </summary>
        public static implicit operator TimeInterval((TimeSpan startTime, TimeSpan endTime) t) {
            return new TimeInterval(t.startTime, t.endTime);
        }

        public override string ToString() {
            string format = "Interval of [{0:g}] from [{1:g}] to [{2:g}].";
            return string.Format(CultureInfo.InvariantCulture, format, Duration, Start, End);
        }
    }
}
