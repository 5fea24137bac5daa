/*
 * Finds the element of an ascending sorted list whose value is closest to a target, for int and
 * uint lists and for any item type through a long-valued selector. A hand-written binary search
 * either returns the index of an exact match or the bitwise complement of the insertion point. The
 * nearest-index methods pass a negative result to a helper, which compares the neighbours on
 * either side of that insertion point using a type-specific distance function. The wrappers
 * without "Index" in their name index the list with the chosen position. IList and IReadOnlyList
 * have parallel copies because neither interface derives from the other.
 */
using System;
using System.Collections.Generic;

namespace MelraLin.Utils
{
    public static partial class BinarySearchUtils
    {
        public static int BinarySearchNearest(this IList<int> list, int targetValue)
        {
            // For an empty list the index comes back as 0, so this indexer then fails; callers
            // need at least one element.
            int indexOfNearest = list.BinarySearchIndexOfNearest(targetValue);
            return list[indexOfNearest];
        }

        public static uint BinarySearchNearest(this IList<uint> list, uint targetValue)
        {
            int indexOfNearest = list.BinarySearchIndexOfNearest(targetValue);
            return list[indexOfNearest];
        }

        public static int BinarySearchIndexOfNearest(this IList<int> list, int targetValue)
        {
            // A negative result is read as the complement of an insertion point, the convention of
            // BinarySearchIndexOf below.
            int indexOfValue = list.BinarySearchIndexOf(targetValue, null);
            if (indexOfValue < 0)
                return GetIndexOfNearestFromSearchResultBy(list: list, selector: v => v, distanceFunc: IntDistance, targetValue: targetValue, notFoundIndex: indexOfValue);

            return indexOfValue;
        }

        static int BinarySearchIndexOfNearest(this IList<uint> list, uint targetValue)
        {
            int indexOfValue =
                list.BinarySearchIndexOf(targetValue, null);
            if (indexOfValue < 0)
                return GetIndexOfNearestFromSearchResultBy(list, v => v, UintDistance, targetValue, indexOfValue);

            return indexOfValue;
        }

        public static TItem BinarySearchNearestBy<TItem>(this IList<TItem> list, Func<TItem, long> selector, long targetValue)
        {
            var indexOfNearest = list.BinarySearchIndexOfNearestBy<TItem>(selector, targetValue);
            return list[indexOfNearest];
        }

        public static int BinarySearchIndexOfNearestBy<TItem>(this IList<TItem> list, Func<TItem, long> selector, long targetValue)
        {
            // The comparer yields the sign of the item's selected key against the target, so the
            // list must be sorted ascending by that same key.
            int indexOfValue =
                list.BinarySearchIndexOf(
                    comparer: (item, data) => selector(item).CompareTo(data),
                    value: targetValue);
            if (indexOfValue < 0)
                return GetIndexOfNearestFromSearchResultBy(list: list,
                                                           selector: selector,
                                                           distanceFunc: LongDistance,
                                                           targetValue: targetValue,
                                                           notFoundIndex: indexOfValue);

            return indexOfValue;
        }


        public static TItem BinarySearchNearestBy<TItem>(this IReadOnlyList<TItem> list, Func<TItem, long> selector, long targetValue)
        {
            var indexOfNearest = list.BinarySearchIndexOfNearestBy<TItem>(selector, targetValue);
            return list[indexOfNearest];
        }

        public static int BinarySearchIndexOfNearestBy<TItem>(this IReadOnlyList<TItem> list, Func<TItem, long> selector, long targetValue)
        {
            int indexOfValue =
                list.BinarySearchIndexOf<TItem, long>(
                    comparer: (item, data) => selector(item).CompareTo(data),
                    value: targetValue);
            if (indexOfValue < 0)
                return GetIndexOfNearestFromSearchResultBy(list: list,
                                                           selector: selector,
                                                           distanceFunc: LongDistance,
                                                           targetValue: targetValue,
                                                           notFoundIndex: indexOfValue);

            return indexOfValue;
        }

        /// <summary>
        /// Requires the list sorted ascending under the comparer. With duplicate keys, whichever
        /// matching index the halving lands on first is returned, not necessarily the first one.
        /// </summary>
        static int BinarySearchIndexOf<TItem, TValue>(this IList<TItem> list, Func<TItem, TValue, int> comparer, TValue value)
        {
            if (list == null) throw new ArgumentNullException(nameof(list));
            if (comparer == null) throw new ArgumentNullException(nameof(comparer));

            // An empty list gives -1, the complement of insertion point 0.
            if (list.Count == 0) return -1;

            var lower = 0;
            var upper = list.Count - 1;

            while (lower <= upper)
            {
                // Shift binds looser than subtraction, so this is lower + (upper - lower) / 2,
                // which cannot overflow the way lower + upper could.
                var middle = lower + (upper - lower >> 1);
                var comparisonResult = comparer(list[middle], value);
                if (comparisonResult == 0)
                    return middle;
                if (comparisonResult < 0)
                    lower = middle + 1;
                else
                    upper = middle - 1;
            }

            // lower is now the first index whose item compares greater than the value (0 to
            // Count), and its complement is always negative, telling callers the value was absent.
            // For keys [10, 20, 30] and target 25 this returns ~2.
            return ~lower;
        }

        static int BinarySearchIndexOf<TItem, TValue>(this IReadOnlyList<TItem> list, Func<TItem, TValue, int> comparer, TValue value)
        {
            if (list == null) throw new ArgumentNullException(nameof(list));
            if (comparer == null) throw new ArgumentNullException(nameof(comparer));

            if (list.Count == 0) return -1;

            var lower = 0;
            var upper = list.Count - 1;

            while (lower <= upper)
            {
                var middle = lower + (upper - lower >> 1);
                var comparisonResult = comparer(list[middle], value);
                if (comparisonResult == 0)
                    return middle;
                if (comparisonResult < 0)
                    lower = middle + 1;
                else
                    upper = middle - 1;
            }

            return ~lower;
        }

        static int GetIndexOfNearestFromSearchResultBy<TItem, TValue>(IList<TItem> list, Func<TItem, TValue> selector, Func<TValue, TValue, TValue> distanceFunc, TValue targetValue, int notFoundIndex) where TValue : IComparable, IComparable<TValue>
        {
            // Recovers the insertion point: the first element greater than the target, or Count if
            // there is none.
            var indexOf = ~notFoundIndex;
            var prevIndex = System.Math.Max(0, indexOf - 1);

            // Only true when the insertion point is 0, so the target lies below every element and
            // the first element is nearest.
            if (prevIndex >= indexOf) return indexOf;

            // Target is above every element, so the last one is nearest.
            if (indexOf == list.Count) return list.Count - 1;

            var value = selector(list[indexOf]);
            var min = selector(list[prevIndex]);

            var thanLast = distanceFunc(value, targetValue);
            var thanMin = distanceFunc(min, targetValue);

            // A tie goes to the larger neighbour. For keys [10, 20] and target 15 both distances
            // are 5, so index 1 is returned; for target 12 the distances are 8 and 2, and index 0
            // wins.
            var diff = thanMin.CompareTo(thanLast);
            if (diff >= 0)
                return indexOf;
            return prevIndex;
        }

        static int GetIndexOfNearestFromSearchResultBy<TItem, TValue>(IReadOnlyList<TItem> list,
                                                                      Func<TItem, TValue> selector,
                                                                      Func<TValue, TValue, TValue> distanceFunc,
                                                                      TValue targetValue,
                                                                      int notFoundIndex)
            where TValue : IComparable, IComparable<TValue>
        {
            // Same selection as the IList version above: insertion point, then edge cases, then
            // the closer of the two neighbours.
            var indexOf = ~notFoundIndex;
            var prevIndex = System.Math.Max(0, indexOf - 1);

            if (prevIndex >= indexOf) return indexOf;

            if (indexOf == list.Count) return list.Count - 1;

            var value = selector(list[indexOf]);
            var min = selector(list[prevIndex]);

            var thanLast = distanceFunc(value, targetValue);
            var thanMin = distanceFunc(min, targetValue);

            var diff = thanMin.CompareTo(thanLast);
            if (diff >= 0)
                return indexOf;
            return prevIndex;
        }

        static uint UintDistance(uint a, uint b)
        {
            // Subtracts as signed ints and takes the absolute value, so 3 and 7 give 4 in either
            // order.
            var val = System.Math.Abs((int) a - (int) b);
            return (uint) val;
        }

        static int IntDistance(int a, int b)
        {
            return System.Math.Abs(a - b);
        }

        static long LongDistance(long a, long b)
        {
            // Distance used for selector keys: the absolute difference of the two longs.
            return System.Math.Abs(a - b);
        }
    }
}
