/*
 * Array helpers: element-wise equality with an optional comparer, lazy reading of one row of a
 * two-dimensional array, and a check for arrays that are null, empty or all default.
 */
using MelraLin.Utils.Extensions;

namespace TelnoRen.Utilities;

public static class ArrayExtensions
{
    /// <summary>
    /// Lengths are compared first, then elements in order, and the method returns false at the
    /// first mismatch; a null comparer falls back to EqualityComparer&lt;T&gt;.Default.
    /// </summary>
    public static bool SequenceEqualArray<T>(this T[] a, T[] b, IEqualityComparer<T> comparer = null)
    {
        if (comparer == null)
        {
            comparer = EqualityComparer<T>.Default;
        }

        if (a.Length != b.Length)
        {
            return false;
        }

        for (int i = 0; i < a.Length; i++)
        {
            if (!comparer.Equals(a[i], b[i]))
            {
                return false;
            }
        }

        return true;
    } 

    public static IEnumerable<T> GetRow<T>(this T[,] array, int rowIndex)
    {
        int columnsCount = array.GetLength(1);

        for (int colIndex = 0; colIndex < columnsCount; colIndex++)
        {
            yield return array[rowIndex, colIndex];
        }
    }
    
    public static bool IsNullEmptyOrAllDefault<T>(this T[] array)
    {
        return array is null or [] || array.All(v => v.IsDefault());
    }
}
