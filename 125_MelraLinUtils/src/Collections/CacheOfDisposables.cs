using System;
using System.Collections.Generic;
using DynamicData.Kernel;

namespace MelraLin.Utils.Collections
{
    /// <summary>
    /// A keyed cache that owns its values: a value that is removed, replaced or cleared is disposed,
    /// and disposing the cache disposes every value still held. Not thread-safe; callers lock.
    /// </summary>
    public class CacheOfDisposables<TKey, TValue> : IDisposable
        where TValue : IDisposable
    {
        private readonly Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();
        private bool _isDisposed;

        public int Count => _items.Count;

        public IReadOnlyCollection<TValue> Values => _items.Values;

        public Optional<TValue> Lookup(TKey key)
        {
            return _items.TryGetValue(key, out var value) ? Optional.Some(value) : Optional<TValue>.None;
        }

        /// <summary>Adds the value; a different value held under the same key is disposed.</summary>
        public void Add(TKey key, TValue value)
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(CacheOfDisposables<TKey, TValue>));
            }

            if (_items.TryGetValue(key, out var previous) && !ReferenceEquals(previous, value))
            {
                previous.Dispose();
            }

            _items[key] = value;
        }

        public void Remove(TKey key)
        {
            if (_items.Remove(key, out var value))
            {
                value.Dispose();
            }
        }

        public void Remove(IEnumerable<TKey> keys)
        {
            foreach (var key in keys)
            {
                Remove(key);
            }
        }

        public void Clear()
        {
            var values = new List<TValue>(_items.Values);
            _items.Clear();
            foreach (var value in values)
            {
                value.Dispose();
            }
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            Clear();
        }
    }
}
