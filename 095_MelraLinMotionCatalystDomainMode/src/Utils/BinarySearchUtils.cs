using System.Diagnostics.CodeAnalysis;
using System.Numerics;

namespace MelraLin.MotionCatalyst.DomainModel.Utils;

public static partial class BinarySearchUtils
{
    /// <summary>
    ///     Searches a sorted <see cref="IList{T}" /> for a target value using the binary search algorithm.
    /// </summary>
    /// <returns>The index of the target value if it found, the bitwise complement of where the target could be added.</returns>
    public static int BinarySearchIndexOf<T>([NotNull] this IList<T> list, [NotNull] IComparer<T> comparer, T value) where T : IComparable<T>
    {
        ArgumentNullException.ThrowIfNull(list);
        ArgumentNullException.ThrowIfNull(comparer);

        // On an empty list this returns -1, which is ~0, so it is the same insertion-point
        // encoding as the end of the loop.
        if (list.Count == 0)
            return -1;

        var left = 0;
        var right = list.Count - 1;

        while (left <= right)
        {
            // To avoid overflow in cases lo/hi are big
            var middle = (left + right) >>> 1;
            var comparerResult = comparer.Compare(list[middle], value);
            if (comparerResult < 0)
            {
                // The middle element is smaller than the value, so the value can only be to its
                // right.
                left = middle + 1;
            }
            else if (comparerResult == 0)
            {
                return middle;
            }
            else
            {
                // The middle element is larger than the value, so the value can only be to its
                // left.
                right = middle - 1;
            }
        }

        // When nothing matches, left is the insertion point. Its complement is always negative, so
        // callers can tell "not found" from a real index. Example: searching [10,20,30] for 24
        // returns ~2, which is -3.
        return ~left;
    }

    private static int GetIndexOfNearestFromSearchResultBy<TValue>([NotNull] IList<TValue> list, TValue targetValue, int notFoundIndex)
        where TValue : INumberBase<TValue>, IComparisonOperators<TValue, TValue, bool>
    {
        // Turns the complement back into the insertion point, the index of the first element
        // larger than the target.
        var origLenIfInMiddle = ~notFoundIndex;
        // Clamped at 0 so that an insertion point of 0 does not give index -1.
        var indexBefore = Math.Max(0, origLenIfInMiddle - 1);

        // Only reached when the insertion point is 0, meaning the target is below the first
        // element. The first element is then the nearest.
        if (indexBefore == origLenIfInMiddle)
            return origLenIfInMiddle;

        //is after the list -> give last
        if (origLenIfInMiddle == list.Count)
            return list.Count - 1;

        // Example: for [10,20,30] and target 24 the insertion point is 2, so the candidates are 30
        // at index 2 and 20 at index 1.
        var valueInListAfter = list[origLenIfInMiddle];
        var valueInListBefore = list[indexBefore];

        var newLen = ChooseClosestValue(valueInListAfter, targetValue, valueInListBefore, indexBefore, origLenIfInMiddle);

        return newLen;
    }

    private static int GetIndexOfNearestFromSearchResultBy<TItem, TValue>([NotNull] IReadOnlyList<TItem> list, [NotNull] Func<TItem, TValue> selector, TValue targetValue,
        int notFoundIndex)
        where TValue : INumberBase<TValue>, IComparisonOperators<TValue, TValue, bool>
    {
        var origLenIfInMiddle = ~notFoundIndex;
        var indexBefore = Math.Max(0, origLenIfInMiddle - 1);

        if (indexBefore == origLenIfInMiddle)
            return origLenIfInMiddle;

        //is after the list -> give last
        if (origLenIfInMiddle == list.Count)
            return list.Count - 1;

        var valueInListAfter = selector(list[origLenIfInMiddle]);
        var valueInListBefore = selector(list[indexBefore]);

        var newLen = ChooseClosestValue(valueInListAfter, targetValue, valueInListBefore, indexBefore, origLenIfInMiddle);

        return newLen;
    }

    private static int GetIndexOfNearestFromSearchResultBy<TItem, TValue>([NotNull] IList<TItem> list, [NotNull] Func<TItem, TValue> selector, TValue targetValue,
        int notFoundIndex)
        where TValue : INumberBase<TValue>, IComparisonOperators<TValue, TValue, bool>
    {
        var origLenIfInMiddle = ~notFoundIndex;
        var indexBefore = Math.Max(0, origLenIfInMiddle - 1);

        if (indexBefore == origLenIfInMiddle)
            return origLenIfInMiddle;

        //is after the list -> give last
        if (origLenIfInMiddle == list.Count)
            return list.Count - 1;

        var valueInListAfter = selector(list[origLenIfInMiddle]);
        var valueInListBefore = selector(list[indexBefore]);

        var newLen = ChooseClosestValue(valueInListAfter, targetValue, valueInListBefore, indexBefore, origLenIfInMiddle);

        return newLen;
    }

    private static int GetIndexOfNearestFromSearchResultBy([NotNull] IList<TimeSpan> list, TimeSpan targetValueTimeSpan, int notFoundIndex)
    {
        var origLenIfInMiddle = ~notFoundIndex;
        var indexBefore = Math.Max(0, origLenIfInMiddle - 1);

        if (indexBefore == origLenIfInMiddle)
            return origLenIfInMiddle;

        //is after the list -> give last
        if (origLenIfInMiddle == list.Count)
            return list.Count - 1;

        // Compares ticks rather than TimeSpan values, so the same numeric closest-value choice is
        // used as for other number types.
        var targetValue = targetValueTimeSpan.Ticks;
        var valueInListAfter = list[origLenIfInMiddle].Ticks;
        var valueInListBefore = list[indexBefore].Ticks;

        var newLen = ChooseClosestValue(valueInListAfter, targetValue, valueInListBefore, indexBefore, origLenIfInMiddle);

        return newLen;
    }

    /// <summary>
    ///     Searches a sorted <see cref="IList{T}" /> for a target value using the binary search algorithm, returns the exact match
    ///     or the closest value if the exact match is not found
    /// </summary>
    /// <returns>The value from the list.</returns>
    public static T BinarySearchNearest<T>(this IList<T> list, T targetValue)
        where T : INumberBase<T>, IComparisonOperators<T, T, bool>
    {
        // The list must be sorted ascending, or the binary search can land on the wrong neighbour.
        var index = list.BinarySearchIndexOfNearest(targetValue);
        return list[index];
    }

    /// <summary>
    ///     Searches a sorted <see cref="IList{T}" /> for a target value using the binary search algorithm, returns the exact
    ///     match or the closest value if the exact match is not found
    /// </summary>
    /// <returns>The <see cref="TimeSpan" /> from the list.</returns>
    public static TimeSpan BinarySearchNearest(this IList<TimeSpan> list, TimeSpan targetValue)
    {
        var index = list.BinarySearchIndexOfNearest(targetValue);
        return list[index];
    }

    /// <summary>
    ///     Searches a sorted <see cref="IList{T}" /> for a target value using the binary search algorithm, returns the exact
    ///     match or the closest value if the exact match is not found
    /// </summary>
    /// <returns>The index of the value from the list.</returns>
    public static int BinarySearchIndexOfNearest<T>(this IList<T> list, T targetValue)
        where T : INumberBase<T>, ISubtractionOperators<T, T, T>, IComparisonOperators<T, T, bool>
    {
        var index = list.BinarySearchIndexOf(targetValue);
        if (index < 0)
            return GetIndexOfNearestFromSearchResultBy(list, targetValue, index);
        return index;
    }

    /// <summary>
    ///     Searches a sorted <see cref="IList{T}" /> for a target value using the binary search algorithm, returns the exact
    ///     match or the closest value if the exact match is not found
    /// </summary>
    /// <returns>The index of the value from the list.</returns>
    public static int BinarySearchIndexOfNearest(this IList<TimeSpan> list, TimeSpan targetValue)
    {
        // Uses the default exact comparer. Only a value that matches exactly counts as found; any
        // other value goes through the nearest-neighbour step.
        var index = list.BinarySearchIndexOf(Comparer<TimeSpan>.Default, targetValue);
        if (index < 0)
            return GetIndexOfNearestFromSearchResultBy(list, targetValue, index);
        return index;
    }

    /// <summary>
    ///     Searches a sorted <see cref="IReadOnlyList{T}" /> for a target value using the binary search algorithm, returns the exact
    ///     match or the closest value if the exact match is not found
    /// </summary>
    /// <returns>The item from the list.</returns>
    public static TItem BinarySearchNearestBy<TItem, T>(this IReadOnlyList<TItem> list, Func<TItem, T> selector, T targetValue)
        where T : INumberBase<T>, ISubtractionOperators<T, T, T>, IComparisonOperators<T, T, bool>
    {
        var index = list.BinarySearchIndexOfNearestBy(selector, targetValue);
        return list[index];
    }

    /// <summary>
    ///     Searches a sorted <see cref="IReadOnlyList{T}" /> for a target value using the binary search algorithm, returns the exact
    ///     match or the closest value if the exact match is not found
    /// </summary>
    /// <returns>The index of the value from the list.</returns>
    public static int BinarySearchIndexOfNearestBy<TItem, T>(this IReadOnlyList<TItem> list, Func<TItem, T> selector, T targetValue)
        where T : INumberBase<T>, ISubtractionOperators<T, T, T>, IComparisonOperators<T, T, bool>
    {
        // The selector's values must be sorted ascending along the list for the result to be the
        // nearest.
        var index = list.BinarySearchIndexOf(selector, targetValue);
        if (index < 0)
            return GetIndexOfNearestFromSearchResultBy(list, selector, targetValue, index);
        return index;
    }

    /// <summary>
    ///     Searches a sorted <see cref="IList{T}" /> for a target value using the binary search algorithm, returns the exact
    ///     match or the closest value if the exact match is not found
    /// </summary>
    /// <returns>The index of the value from the list.</returns>
    public static int BinarySearchIndexOfNearestBy<TItem, T>(this IList<TItem> list, Func<TItem, T> selector, T targetValue)
        where T : INumberBase<T>, ISubtractionOperators<T, T, T>, IComparisonOperators<T, T, bool>
    {
        var index = list.BinarySearchIndexOf(selector, targetValue);
        if (index < 0)
            return GetIndexOfNearestFromSearchResultBy(list, selector, targetValue, index);
        return index;
    }
}
