/*
 * Sequence helpers for a closest-number search, monotonic-order checks, lazy trimming of items
 * from either end, and cancellation checks while iterating. FindClosestTo wraps each number in
 * NumberDistance and takes the smallest with Min, so ordering and tie-breaking live in
 * NumberDistance.CompareTo. The order checks pass a pairwise rule to IsMonotonic, and SkipFirst
 * and SkipLast both delegate to Shrink.
 */
namespace MelraLin.Utils.Extensions
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    public static class LinqExtensions
    {
        public static int? FindClosestTo(this IEnumerable<int> numbers, int targetNumber)
        {
            // Min over a sequence of reference types returns null when the sequence is empty,
            // which becomes a null result.
            var numberDistance = numbers.Select(number => new NumberDistance(targetNumber, number)).Min();
            return numberDistance?.Number;
        }

        public static int? FindClosestTo(this int[] numbers, int targetNumber)
        {
            var numberDistance = numbers.Select(number => new NumberDistance(targetNumber, number)).Min();
            return numberDistance?.Number;
        }

        /// <summary>
        /// Non-strict, so equal neighbours pass: {3, 3, 1} counts as decreasing, while the strict
        /// variants reject equal neighbours.
        /// </summary>
        public static bool IsDecreasing<T>(this IEnumerable<T> seq)
            where T : IComparable => IsMonotonic(seq, (prev, current) => prev.CompareTo(current) >= 0);

        public static bool IsIncreasing<T>(this IEnumerable<T> seq)
            where T : IComparable => IsMonotonic(seq, (prev, current) => prev.CompareTo(current) <= 0);

        public static bool IsMonotonic<T>(IEnumerable<T> seq, Func<T, T, bool> comparer)
            where T : IComparable
        {
            if (seq == null)
            {
                throw new ArgumentNullException(nameof(seq));
            }
            if (comparer == null)
            {
                throw new ArgumentNullException(nameof(comparer));
            }
            // The counter keeps the first element from being compared with default(T); empty and
            // one-element sequences return true.
            int i = 0;
            T previous = default(T);
            foreach (T current in seq)
            {
                if (i > 0 && !comparer(previous, current))
                {
                    return false;
                }
                previous = current;
                i++;
            }
            return true;
        }

        public static bool IsStrictlyDecreasing<T>(this IEnumerable<T> seq)
            where T : IComparable => IsMonotonic(seq, (prev, current) => prev.CompareTo(current) > 0);

        public static bool IsStrictlyIncreasing<T>(this IEnumerable<T> seq)
            where T : IComparable => IsMonotonic(seq, (prev, current) => prev.CompareTo(current) < 0);

        /// <summary>
        /// Skips the first left items, then holds items in a queue and releases one only when more
        /// than right are waiting, so the last right items are never yielded. Example: 1..5 with
        /// left 1 and right 2 skips 1 and buffers 2 and 3. It yields 2 when 4 arrives and 3 when 5
        /// arrives, giving 2, 3.
        /// </summary>
        public static IEnumerable<T> Shrink<T>(this IEnumerable<T> source, int left, int right)
        {
            var queue = new Queue<T>(right + 1);
            using (var en = source.GetEnumerator())
            {
                int index = 0;
                while (en.MoveNext())
                {
                    if (index >= left)
                    {
                        queue.Enqueue(en.Current);
                        if (queue.Count > right)
                        {
                            yield return queue.Dequeue();
                        }
                    }
                    else
                    {
                        index++;
                    }
                }
            }
        }
        
        public static IEnumerable<T> SkipFirst<T>(this IEnumerable<T> source, int n = 1) { return source.Shrink(n, 0); }

        public static IEnumerable<T> SkipLast<T>(this IEnumerable<T> source, int n = 1) { return source.Shrink(0, n); }

        /// <summary>
        /// The token is checked before each item is yielded, so cancellation throws
        /// OperationCanceledException at the next item, but not once the source is exhausted.
        /// </summary>
        public static IEnumerable<T> WithCancellation<T>(this IEnumerable<T> en, CancellationToken token)
        {
            foreach (var item in en)
            {
                token.ThrowIfCancellationRequested();
                yield return item;
            }
        }

        private class NumberDistance : IComparable<NumberDistance>
        {
            internal NumberDistance(int targetNumber, int number)
            {
                Number = number;
                Distance = Math.Abs(targetNumber - number);
            }

            internal int Number { get; }

            private int Distance { get; }

            /// <summary>
            /// Orders by distance, then by absolute value, then by the number itself. Example:
            /// target 0 with 3 and -3 ties twice and picks -3; target 5 with 3 and 7 ties on
            /// distance and picks 3.
            /// </summary>
            public int CompareTo(NumberDistance other)
            {
                int distanceComparison = Distance.CompareTo(other.Distance);

                if (distanceComparison == 0)
                {
                    distanceComparison = Math.Abs(Number).CompareTo(Math.Abs(other.Number));
                    if (distanceComparison == 0)
                    {
                        distanceComparison = Number.CompareTo(other.Number);
                    }
                }

                return distanceComparison;
            }
        }
    }
}
