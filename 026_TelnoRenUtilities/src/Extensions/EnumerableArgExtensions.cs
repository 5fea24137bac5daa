using System;
using System.Collections.Generic;

namespace TelnoRen.Utilities.Extensions
{
    public static class EnumerableArgExtensions
    {
        /// <summary>
        /// The element for which function gives the largest value; the first one on a tie.
        /// Throws InvalidOperationException for an empty collection.
        /// </summary>
        public static T ArgMax<T, TValue>(this IEnumerable<T> collection, Func<T, TValue> function)
            where TValue : IComparable<TValue>
        {
            using (var enumerator = collection.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                {
                    throw new InvalidOperationException("ArgMax of an empty collection");
                }
                var best = enumerator.Current;
                var bestValue = function(best);
                while (enumerator.MoveNext())
                {
                    var value = function(enumerator.Current);
                    if (value.CompareTo(bestValue) > 0)
                    {
                        best = enumerator.Current;
                        bestValue = value;
                    }
                }
                return best;
            }
        }
    }
}
