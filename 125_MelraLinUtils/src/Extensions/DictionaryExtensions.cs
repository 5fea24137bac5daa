namespace MelraLin.Utils.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Returns the value stored under key; when there is none, calls valueFactory once, stores
        /// its result (null included) under key and returns it, so later calls with the same key do
        /// not call the factory again.
        /// </summary>
        public static TValue GetOrSet<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> valueFactory)
        {
            if (dictionary.TryGetValue(key, out var value))
            {
                return value;
            }

            value = valueFactory();
            dictionary[key] = value;
            return value;
        }

        /// <summary>
        /// Adds value to the list kept under key, creating the list when there is none.
        /// addedFirst tells whether the list held nothing before.
        /// </summary>
        public static void Add<TKey, TValue>(this IDictionary<TKey, List<TValue>> dictionary, TKey key, TValue value, out bool addedFirst)
        {
            if (!dictionary.TryGetValue(key, out var list))
            {
                list = new List<TValue>();
                dictionary[key] = list;
            }

            addedFirst = list.Count == 0;
            list.Add(value);
        }

        /// <summary>
        /// Removes value from the list kept under key and drops the key once its list is empty.
        /// removedLast tells whether this removal emptied the list.
        /// </summary>
        public static void RemoveAndClean<TKey, TValue>(this IDictionary<TKey, List<TValue>> dictionary, TKey key, TValue value, out bool removedLast)
        {
            removedLast = false;
            if (!dictionary.TryGetValue(key, out var list) || !list.Remove(value))
            {
                return;
            }

            if (list.Count == 0)
            {
                dictionary.Remove(key);
                removedLast = true;
            }
        }
    }
}
