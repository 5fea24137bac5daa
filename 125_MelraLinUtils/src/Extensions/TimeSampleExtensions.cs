using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Utils.Types;

namespace MelraLin.Utils.Extensions
{
    public static class TimeSampleExtensions
    {
        /// <summary>
        /// Get the nearest sample to a specific time point
        /// </summary>
        /// <returns>
        /// Sample nearest to a given time point, or default if it lies outside the limit
        /// </returns>
        public static TimeSample<T> GetNearestWithinOrNull<T>(this IList<TimeSample<T>> samples, TimeSpan t, TimeSpan limit)
        {
            // A null or empty list returns default instead of searching.
            if (samples?.Any() != true) return default;
            // The search goes by tick count, so the list is assumed to be ordered by time.
            var find = samples.BinarySearchNearestBy(s => s.Time.Ticks, t.Ticks);
            // The window is inclusive at both ends. With t = 10s and limit = 2s, samples at 8s
            // through 12s are accepted and anything else yields default.
            if (find.Time < t - limit || find.Time > t + limit) find = default;
            return find;
        }
    }
}
