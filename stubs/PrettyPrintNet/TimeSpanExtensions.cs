// Stand-in for PrettyPrintNet: TimeSpan as words ("1 hour 30 minutes").
using System;
using System.Collections.Generic;

namespace PrettyPrintNet
{
    public static class TimeSpanExtensions
    {
        static readonly (string Name, long Ticks)[] Units =
        {
            ("day", TimeSpan.TicksPerDay),
            ("hour", TimeSpan.TicksPerHour),
            ("minute", TimeSpan.TicksPerMinute),
            ("second", TimeSpan.TicksPerSecond),
            ("millisecond", TimeSpan.TicksPerMillisecond)
        };

        /// <summary>
        /// The span in at most maxUnitGroups units, largest first, skipping units that are zero
        /// after the first one shown: 90 minutes with 2 groups gives "1 hour 30 minutes". The
        /// last unit shown is rounded as integerRounding says. A zero span gives "0 milliseconds";
        /// a negative one gets a leading "-".
        /// </summary>
        public static string ToPrettyString(this TimeSpan timeSpan, int maxUnitGroups = 1,
            IntegerRounding integerRounding = IntegerRounding.ToZero)
        {
            if (maxUnitGroups < 1)
                throw new ArgumentOutOfRangeException(nameof(maxUnitGroups));

            bool negative = timeSpan < TimeSpan.Zero;
            long rest = negative ? -timeSpan.Ticks : timeSpan.Ticks;
            int first = 0;
            while (first < Units.Length - 1 && rest < Units[first].Ticks)
                first++;

            int last = Math.Min(first + maxUnitGroups - 1, Units.Length - 1);
            var counts = new long[Units.Length];
            for (int i = first; i <= last; i++)
            {
                counts[i] = rest / Units[i].Ticks;
                rest -= counts[i] * Units[i].Ticks;
            }

            bool roundUp = integerRounding switch
            {
                IntegerRounding.DecimalPoint => rest * 2 >= Units[last].Ticks,
                IntegerRounding.AwayFromZero => rest > 0,
                _ => false
            };
            if (roundUp)
            {
                counts[last]++;
                // Carry into larger units (60 minutes become 1 hour, and so on).
                for (int i = last; i > 0 && counts[i] * Units[i].Ticks >= Units[i - 1].Ticks; i--)
                {
                    counts[i] = 0;
                    counts[i - 1]++;
                    if (i - 1 < first)
                        first = i - 1;
                }
            }

            var parts = new List<string>();
            for (int i = first; i <= last; i++)
            {
                if (counts[i] == 0 && parts.Count > 0)
                    continue;
                if (counts[i] == 0 && i < last)
                    continue;
                parts.Add(counts[i] + " " + Units[i].Name + (counts[i] == 1 ? "" : "s"));
            }

            return (negative ? "-" : "") + string.Join(" ", parts);
        }
    }
}
