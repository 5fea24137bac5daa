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
    }
}
