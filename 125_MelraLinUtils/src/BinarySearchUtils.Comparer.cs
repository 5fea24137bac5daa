using System;
using System.Collections.Generic;

namespace MelraLin.Utils
{
    public static partial class BinarySearchUtils
    {
        /// <summary>
        /// Searches a list sorted ascending under comparer (the default comparer when null). Same
        /// result convention as the selector overloads: the index of a match, or the bitwise
        /// complement of the insertion point.
        /// </summary>
        public static int BinarySearchIndexOf<T>(this IList<T> list, T value, IComparer<T> comparer = null)
        {
            var c = comparer ?? Comparer<T>.Default;
            return list.BinarySearchIndexOf((item, v) => c.Compare(item, v), value);
        }
    }
}
