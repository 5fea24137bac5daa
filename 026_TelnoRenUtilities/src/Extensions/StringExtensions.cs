using System;

namespace TelnoRen.Utilities.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// How alike two strings are, from 0 (nothing alike) to 1 (equal): one minus the edit
        /// distance (insertions, deletions, substitutions) divided by the longer length. Two empty
        /// strings are equal. The comparison is case sensitive.
        /// </summary>
        public static double GetSimilarity(this string first, string second)
        {
            first = first ?? string.Empty;
            second = second ?? string.Empty;
            var longest = System.Math.Max(first.Length, second.Length);
            if (longest == 0)
            {
                return 1.0;
            }

            var previous = new int[second.Length + 1];
            var current = new int[second.Length + 1];
            for (var j = 0; j <= second.Length; j++)
            {
                previous[j] = j;
            }
            for (var i = 1; i <= first.Length; i++)
            {
                current[0] = i;
                for (var j = 1; j <= second.Length; j++)
                {
                    var cost = first[i - 1] == second[j - 1] ? 0 : 1;
                    current[j] = System.Math.Min(System.Math.Min(current[j - 1] + 1, previous[j] + 1), previous[j - 1] + cost);
                }
                var swap = previous;
                previous = current;
                current = swap;
            }
            return 1.0 - (double)previous[second.Length] / longest;
        }
    }
}
