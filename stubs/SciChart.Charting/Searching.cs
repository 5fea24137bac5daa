// Stand-in for SciChart: finding the index of a value in a list of X values.
using System;
using System.Collections.Generic;
using SciChart.Data.Model;

namespace SciChart.Data.Model
{
    /// <summary>How FindIndex treats a value that is not in the list: Nearest takes the index of the closest value.</summary>
    public enum SearchMode
    {
        Nearest
    }
}

namespace SciChart.Charting.Common.Extensions
{
    public static class ListSearchExtensions
    {
        /// <summary>
        /// Index of the value in the list, by the search mode (Nearest: the index of the closest value, the lower one on a
        /// tie); -1 for an empty list. The list is searched by bisection, so it must be sorted ascending (the caller passes
        /// isSorted: true).
        /// </summary>
        public static int FindIndex<T>(this IList<T> list, bool isSorted, IComparable value, SearchMode searchMode) where T : IComparable
        {
            if (list == null || list.Count == 0)
            {
                return -1;
            }

            var target = ToDouble(value);
            int lo = 0, hi = list.Count - 1;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (ToDouble(list[mid]) < target)
                {
                    lo = mid + 1;
                }
                else
                {
                    hi = mid;
                }
            }

            // lo is the first index whose value is not below the target; the one before it may be closer.
            if (lo > 0 && Math.Abs(ToDouble(list[lo - 1]) - target) <= Math.Abs(ToDouble(list[lo]) - target))
            {
                return lo - 1;
            }
            return lo;
        }

        private static double ToDouble(object value)
        {
            return value switch
            {
                TimeSpan t => t.Ticks,
                DateTime d => d.Ticks,
                _ => Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture),
            };
        }
    }
}
