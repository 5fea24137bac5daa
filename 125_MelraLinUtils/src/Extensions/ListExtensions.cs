/*
 * Helpers for IList and IReadOnlyList: adding many items at once, index reads that fall back to a
 * default, and replacing the first or last element.
 */
using System;
using System.Collections.Generic;

namespace MelraLin.Utils.Extensions
{
    public static class ListExtensions
    {
        public static void AddRange<T>(this IList<T> list, IEnumerable<T> items)
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }
            // Items are added one at a time through IList.Add, in enumeration order.
            foreach (T item in items)
            {
                list.Add(item);
            }
        }

        public static T GetOrDefault<T>(this IList<T> c, int index, T @default = default(T))
        {
            // An index at or beyond Count, including any index on an empty list, returns the
            // fallback instead of throwing.
            return index < c.Count ? c[index] : @default;
        }

        public static T GetOrDefaultReadOnly<T>(this IReadOnlyList<T> c, int index, T @default = default(T))
        {
            return index < c.Count ? c[index] : @default;
        }

        public static T ReplaceFirst<T>(this IList<T> c, T value)
        {
            if (c.Count == 0)
            {
                throw new InvalidOperationException("List was empty, need at least one element.");
            }
            // The value of the assignment is returned, which is the value just stored.
            return c[0] = value;
        }

        public static T ReplaceLast<T>(this IList<T> c, T value)
        {
            if (c.Count == 0)
            {
                throw new InvalidOperationException("List was empty, need at least one element.");
            }
            return c[c.Count - 1] = value;
        }
    }
}
