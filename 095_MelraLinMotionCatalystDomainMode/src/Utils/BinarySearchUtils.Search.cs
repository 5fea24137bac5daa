using System.Diagnostics.CodeAnalysis;
using System.Numerics;

namespace MelraLin.MotionCatalyst.DomainModel.Utils;

public static partial class BinarySearchUtils
{
    /// <summary>
    ///     Searches a sorted <see cref="IList{T}" /> for a target value, comparing with T's operators.
    /// </summary>
    /// <returns>The index of the target value if it found, the bitwise complement of where the target could be added.</returns>
    public static int BinarySearchIndexOf<T>([NotNull] this IList<T> list, T value) where T : IComparisonOperators<T, T, bool>
    {
        ArgumentNullException.ThrowIfNull(list);
        return BinarySearchIndexOf(list.Count, i => list[i], value);
    }

    /// <summary>
    ///     Searches a <see cref="IReadOnlyList{T}" />, sorted by the selected value, for a target value.
    /// </summary>
    /// <returns>The index of an item whose selected value equals the target, else the bitwise complement of where it could be added.</returns>
    public static int BinarySearchIndexOf<TItem, T>([NotNull] this IReadOnlyList<TItem> list, [NotNull] Func<TItem, T> selector, T value)
        where T : IComparisonOperators<T, T, bool>
    {
        ArgumentNullException.ThrowIfNull(list);
        ArgumentNullException.ThrowIfNull(selector);
        return BinarySearchIndexOf(list.Count, i => selector(list[i]), value);
    }

    /// <summary>
    ///     Searches a <see cref="IList{T}" />, sorted by the selected value, for a target value.
    /// </summary>
    /// <returns>The index of an item whose selected value equals the target, else the bitwise complement of where it could be added.</returns>
    public static int BinarySearchIndexOf<TItem, T>([NotNull] this IList<TItem> list, [NotNull] Func<TItem, T> selector, T value)
        where T : IComparisonOperators<T, T, bool>
    {
        ArgumentNullException.ThrowIfNull(list);
        ArgumentNullException.ThrowIfNull(selector);
        return BinarySearchIndexOf(list.Count, i => selector(list[i]), value);
    }

    private static int BinarySearchIndexOf<T>(int count, Func<int, T> valueAt, T value)
        where T : IComparisonOperators<T, T, bool>
    {
        var left = 0;
        var right = count - 1;

        while (left <= right)
        {
            var middle = (left + right) >>> 1;
            var middleValue = valueAt(middle);
            if (middleValue < value)
                left = middle + 1;
            else if (middleValue > value)
                right = middle - 1;
            else
                return middle;
        }

        // Same encoding as the comparer overload: the complement of the insertion point.
        return ~left;
    }

    /// <summary>
    /// Picks the index of whichever neighbour lies closer to the target; on a tie the one before
    /// wins.
    /// </summary>
    private static int ChooseClosestValue<T>(T valueAfter, T targetValue, T valueBefore, int indexBefore, int indexAfter)
        where T : INumberBase<T>, IComparisonOperators<T, T, bool>
    {
        return valueAfter - targetValue < targetValue - valueBefore ? indexAfter : indexBefore;
    }
}
