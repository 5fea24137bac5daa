/*
 * Caches one value made by an async factory and hands it out until the value is older than the
 * configured duration. GetOrSet reads the current entry into a local, then either returns its
 * value or awaits the factory and stores a new entry stamped with the current time. HasValue uses
 * the same freshness test without fetching anything.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Utils.Extensions;

namespace MelraLin.Utils.Utils
{
    /// <summary>
    /// A thread-safe asynchronous class for caching objects.
    /// </summary>
    public class AsyncCache<TValue>
    {
        readonly TimeSpan _cacheDuration;
        readonly Func<CancellationToken, Task<TValue>> _valueFunc;

        CacheInfo? _cache;

        public AsyncCache(TimeSpan cacheDuration, Func<CancellationToken, Task<TValue>> valueFunc)
        {
            if (cacheDuration < TimeSpan.Zero)
            {
                throw new ArgumentException($"Expected Zero or positive duration.", nameof(cacheDuration));
            }

            _cacheDuration = cacheDuration;
            _valueFunc = valueFunc ?? throw new ArgumentNullException(nameof(valueFunc));
        }

        public bool HasValue
        {
            get
            {
                var cache = _cache;
                return cache != null && IsCacheFresh(cache);
            }
        }

        public async Task<TValue> GetOrSet(CancellationToken ct = default)
        {
            // Copying the field to a local means the null check and the freshness check see the
            // same entry, even if another call replaces _cache in between.
            var cache = _cache;

            // If cache is null or is expired fetch a new one.
            if (cache == null || !IsCacheFresh(cache))
            {
                // If the factory throws or is cancelled through ct, the old entry is kept and the
                // exception reaches the caller.
                var value = await _valueFunc(ct).ConfigureAwait(false);
                _cache = new CacheInfo(value);
                return value;
            }

            // Otherwise continue with the value stored in the cache.
            return cache.Value;
        }

        private bool IsCacheFresh(CacheInfo cache)
        {
            if (cache == null)
            {
                throw new ArgumentNullException(nameof(cache));
            }

            return (DateTimeOffset.Now - cache.SetOn).IsBetween(TimeSpan.Zero, _cacheDuration);
        }

        class CacheInfo
        {
            public readonly DateTimeOffset SetOn;
            public readonly TValue Value;

            public CacheInfo(TValue value, DateTimeOffset? setOn = null)
            {
                Value = value;
                SetOn = setOn ?? DateTimeOffset.Now;
            }
        }
    }
}
