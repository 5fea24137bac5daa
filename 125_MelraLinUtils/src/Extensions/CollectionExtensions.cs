using System;
using System.Collections.Generic;

namespace MelraLin.Utils.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds the items one at a time through ICollection&lt;T&gt;.Add, in their order; a set
        /// keeps its own rule for items it already holds.
        /// </summary>
        public static void AddAll<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }
            foreach (T item in items)
            {
                collection.Add(item);
            }
        }
    }
}
