using System;
using System.Collections.Generic;
using System.Linq;

namespace TelnoRen.Utilities.LinqStatistics
{
    /// <summary>
    /// Spread of a sequence of numbers. StandardDeviation is that of a sample (divides by n - 1);
    /// VarianceP is the variance of the whole population (divides by n).
    /// </summary>
    public static class EnumerableStats
    {
        /// <summary>
        /// A single value has no spread (0); an empty sequence throws InvalidOperationException.
        /// </summary>
        public static double StandardDeviation(this IEnumerable<double> source)
        {
            var values = source.ToList();
            if (values.Count == 0)
            {
                throw new InvalidOperationException("StandardDeviation of an empty sequence");
            }
            if (values.Count == 1)
            {
                return 0;
            }
            var mean = values.Average();
            return System.Math.Sqrt(values.Sum(v => (v - mean) * (v - mean)) / (values.Count - 1));
        }

        /// <summary>
        /// Throws InvalidOperationException for an empty sequence.
        /// </summary>
        public static double VarianceP(this IEnumerable<double> source)
        {
            var values = source.ToList();
            if (values.Count == 0)
            {
                throw new InvalidOperationException("VarianceP of an empty sequence");
            }
            var mean = values.Average();
            return values.Sum(v => (v - mean) * (v - mean)) / values.Count;
        }

        /// <summary>
        /// Largest value minus smallest; throws InvalidOperationException for an empty sequence.
        /// </summary>
        public static double Range(this IEnumerable<double> source)
        {
            var values = source.ToList();
            if (values.Count == 0)
            {
                throw new InvalidOperationException("Range of an empty sequence");
            }
            return values.Max() - values.Min();
        }
    }
}
