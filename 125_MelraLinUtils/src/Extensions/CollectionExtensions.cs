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

        /// <summary>
        /// Adds the item unless the collection already holds it (by the collection's Contains).
        /// </summary>
        public static void AddIfNotExists<T>(this ICollection<T> collection, T item)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }
            if (!collection.Contains(item))
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Adds, in their order, the items the collection does not hold yet.
        /// </summary>
        public static void AddIfNotExists<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }
            foreach (T item in items)
            {
                collection.AddIfNotExists(item);
            }
        }

        /// <summary>
        /// Removes the item if the collection holds it (by the collection's Remove).
        /// </summary>
        public static void RemoveIfExists<T>(this ICollection<T> collection, T item)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }
            collection.Remove(item);
        }

        /// <summary>
        /// Removes each of the items the collection holds.
        /// </summary>
        public static void RemoveIfExists<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }
            foreach (T item in items)
            {
                collection.RemoveIfExists(item);
            }
        }

        /// <summary>
        /// Removes every item that matches the predicate (found first, then removed one at a time
        /// through ICollection&lt;T&gt;.Remove); returns how many were removed.
        /// </summary>
        public static int RemoveAll<T>(this ICollection<T> collection, Func<T, bool> predicate)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }
            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }
            var matches = new List<T>();
            foreach (T item in collection)
            {
                if (predicate(item))
                {
                    matches.Add(item);
                }
            }
            foreach (T item in matches)
            {
                collection.Remove(item);
            }
            return matches.Count;
        }

        /// <summary>
        /// Inserts at the front of the list, in their order, the items the list does not hold yet
        /// (a stack's top); items already held stay where they are.
        /// </summary>
        public static void InsertIfNotExists<T>(this IList<T> list, IEnumerable<T> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }
            int index = 0;
            foreach (T item in items)
            {
                if (!list.Contains(item))
                {
                    list.Insert(index++, item);
                }
            }
        }
    }
}
