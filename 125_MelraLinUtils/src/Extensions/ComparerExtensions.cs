/*
 * Builds IComparer chains: a comparer can be reversed, followed by a tie-breaking comparer, or
 * followed by a predicate rule that moves matching items first or last. A composite comparer asks
 * its inner comparers in turn and stops at the first that finds a difference, so an earlier
 * comparer always wins and a later one only orders its ties.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelraLin.Utils.Extensions {
    public static class ComparerExtensions {
        public static IComparer<T> Invert<T>(this IComparer<T> comparer) {
            return new InvertedComparer<T>(comparer);
        }

        public static IComparer<T> ThenBy<T>(this IComparer<T> first, IComparer<T> second) {
            return new CompositeComparer<T>(first, second);
        }

        public static IComparer<T> ThenByDescending<T>(this IComparer<T> first, IComparer<T> second) {
            return new CompositeComparer<T>(first, second.Invert());
        }

        public static IComparer<T> Prefer<T>(this IComparer<T> first, Predicate<T> test) {
            return first.ThenBy(new PredicateComparer<T>(test));
        }

        public static IComparer<T> Defer<T>(this IComparer<T> first, Predicate<T> test) {
            return first.ThenByDescending(new PredicateComparer<T>(test));
        }
    }

    public class CompositeComparer<T> : IComparer<T> {
        public static readonly IComparer<T> Empty = new CompositeComparer<T>();

        public CompositeComparer(params IComparer<T>[] comparers) {
            Comparers = comparers;
        }

        private IComparer<T>[] Comparers { get; }

        /// <summary>
        /// Gives the first non-zero result; when every comparer returns 0, or there are none as in
        /// Empty, FirstOrDefault yields 0 and the items count as equal.
        /// </summary>
        public int Compare(T x, T y) {
            return Comparers.Select(c => c.Compare(x, y)).FirstOrDefault(r => r != 0);
        }
    }

    public class InvertedComparer<T> : IComparer<T> {
        public InvertedComparer(IComparer<T> inner) {
            Inner = inner;
        }

        private IComparer<T> Inner { get; }

        public int Compare(T x, T y) {
            return Inner.Compare(y, x);
        }
    }

    public class PredicateComparer<T> : IComparer<T> {
        public PredicateComparer(Predicate<T> test) {
            Test = test;
        }

        private Predicate<T> Test { get; }

        /// <summary>
        /// Items that pass the test sort before those that fail, and two passing or two failing
        /// items tie; with test x &gt; 0, Compare(5, -1) gives -1.
        /// </summary>
        public int Compare(T x, T y) {
            bool xa = Test(x);
            bool ya = Test(y);
            if (!xa && !ya) {
                return 0;
            }

            if (!xa) {
                return 1;
            }

            if (!ya) {
                return -1;
            }

            return 0;
        }
    }
}
