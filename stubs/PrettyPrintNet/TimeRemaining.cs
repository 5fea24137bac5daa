// Stand-in for PrettyPrintNet: a time remaining as one number in its largest unit ("1.5 minutes").
using System;
using System.Globalization;

namespace PrettyPrintNet
{
    /// <summary>How unit names are written.</summary>
    public enum UnitStringRepresentation
    {
        Long
    }

    /// <summary>The units a time span can be shown in, largest first.</summary>
    public enum TimeSpanUnit
    {
        Days,
        Hours,
        Minutes,
        Seconds,
        Milliseconds
    }

    public static class TimeRemainingExtensions
    {
        static readonly (string Singular, string Plural, long Ticks)[] Units =
        {
            ("day", "days", TimeSpan.TicksPerDay),
            ("hour", "hours", TimeSpan.TicksPerHour),
            ("minute", "minutes", TimeSpan.TicksPerMinute),
            ("second", "seconds", TimeSpan.TicksPerSecond),
            ("millisecond", "milliseconds", TimeSpan.TicksPerMillisecond)
        };

        /// <summary>
        /// The span as one number in the largest unit, from largestUnit down to smallestUnit, in which
        /// it is at least 1 (else in smallestUnit), rounded to decimalPlaces: 90 seconds gives
        /// "1.5 minutes", 3 seconds "3 seconds". A negative span gets a leading "-".
        /// </summary>
        public static string ToTimeRemainingString(this TimeSpan timeSpan, int decimalPlaces = 0,
            UnitStringRepresentation representation = UnitStringRepresentation.Long,
            TimeSpanUnit largestUnit = TimeSpanUnit.Days, TimeSpanUnit smallestUnit = TimeSpanUnit.Seconds)
        {
            if (decimalPlaces < 0)
                throw new ArgumentOutOfRangeException(nameof(decimalPlaces));
            if (largestUnit > smallestUnit)
                throw new ArgumentException("The largest unit is smaller than the smallest unit", nameof(largestUnit));

            var ticks = Math.Abs((double)timeSpan.Ticks);
            var unit = (int)smallestUnit;
            for (var i = (int)largestUnit; i < (int)smallestUnit; i++)
            {
                if (ticks >= Units[i].Ticks)
                {
                    unit = i;
                    break;
                }
            }

            var value = Math.Round(ticks / Units[unit].Ticks, decimalPlaces, MidpointRounding.AwayFromZero);
            var name = value == 1 ? Units[unit].Singular : Units[unit].Plural;
            var sign = timeSpan < TimeSpan.Zero && value != 0 ? "-" : "";
            return sign + value.ToString("0." + new string('#', decimalPlaces), CultureInfo.CurrentCulture) + " " + name;
        }
    }
}
