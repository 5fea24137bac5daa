/*
 * Buffers incoming time samples in a private in-memory cache and runs the subclass analysis at a
 * throttled rate. DataReceived stores each sample under a fresh key with a wall-clock expiration
 * and records the newest sample. It calls RunAnalysis once sample time has advanced by the run
 * interval; the analysis then pulls time windows through GetSamplesForInterval and reports hits
 * through InvokeTrigger. A separate key dictionary tracks which entries are still cached and is
 * pruned by the cache's removal callback.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MotionCatalyst.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.Caching;

namespace TelnoRen.Model.Capture.Trigger
{
    /// <summary>
    /// A common class for generic model trigger logic. Caches the given data.
    /// </summary>
    public abstract class SampleTriggerModel<T> : ISampleTriggerModel<T>
        where T: ITimeSample
    {
        private readonly MemoryCache _frameCache;
        /// <summary>
        /// Keys of live cache entries; GetSamplesForInterval walks these keys to look up samples.
        /// </summary>
        private readonly ConcurrentDictionary<string,string> _frameCacheItems;
        private readonly CacheItemPolicy _frameCachePolicy;
        private readonly TimeSpan _intervalBetweenRuns;
        private readonly TimeSpan _cacheExpirationTime;
        /// <summary>
        /// Sample time of the last analyzed frame, starting at zero; it is compared with sample
        /// times, not wall-clock time.
        /// </summary>
        protected TimeSpan _lastAnalyzedFrameTime;
        protected T LastAddedFrame;
        protected bool IsDisposed;

        protected SampleTriggerModel(TimeSpan intervalBetweenRuns, TimeSpan cacheExpirationTime)
        {
            _intervalBetweenRuns = intervalBetweenRuns;
            _cacheExpirationTime = cacheExpirationTime;

            // Each instance gets its own uniquely named cache, limited to 50 MB and polled every
            // 30 seconds.
            var cacheConfig = new NameValueCollection() { { "cacheMemoryLimitMegabytes", "50" }, { "pollingInterval", "00:00:30" } };
            _frameCache = new MemoryCache(Guid.NewGuid().ToString(), cacheConfig);
            _frameCachePolicy = new CacheItemPolicy
            {
                Priority = CacheItemPriority.Default,
                RemovedCallback = RemoveInvalidatedEntries
            };

            _frameCacheItems = new ConcurrentDictionary<string, string>();
        }

        private void RemoveInvalidatedEntries(CacheEntryRemovedArguments arguments)
        {
            if (_frameCacheItems.TryRemove(arguments.CacheItem.Key, out _) == false)
            {
                Log.Model.Error($"Unable to remove the item with key {arguments.CacheItem.Key} from the dictionary");
            }
        }

        public void DataReceived(IEnumerable<T> data)
        {
            // The shared policy is updated once per call, so all frames of one batch expire
            // together, _cacheExpirationTime of wall-clock time after the call.
            _frameCachePolicy.AbsoluteExpiration =
                new DateTimeOffset(DateTime.UtcNow.AddMilliseconds(_cacheExpirationTime.TotalMilliseconds));

            foreach (var frame in data)
            {
                var key = Guid.NewGuid().ToString();
                if (_frameCache.Add(new CacheItem(key, frame), _frameCachePolicy))
                {
                    if (_frameCacheItems.TryAdd(key, "S") == false)
                    {
                        Log.Model.Error("Adding an element to the cache items failed");
                    }

                    LastAddedFrame = frame;
                    continue;
                }

                Log.Model.Error("Adding an element to the cache failed");
            }

            if (LastAddedFrame == null) return;

            // Throttles analysis by sample time: with a 150 ms interval and the last analysis at
            // 1.000 s, a newest frame at 1.120 s is skipped and one at 1.160 s runs.
            if (LastAddedFrame.Time - _lastAnalyzedFrameTime < _intervalBetweenRuns) return;

            _lastAnalyzedFrameTime = LastAddedFrame.Time;
            RunAnalysis();
        }

        protected abstract void RunAnalysis();

        protected IList<T> GetSamplesForInterval(TimeSpan requiredInterval)
        {
            if (IsDisposed || LastAddedFrame == null)
                return null;

            // Frames at or after the newest time minus the interval are collected, then sorted
            // oldest first.
            var timeFrom = LastAddedFrame.Time - requiredInterval;
            var cacheItems = new List<T>();
            try
            {
                foreach (var key in _frameCacheItems.Keys)
                {
                    var item = _frameCache.Get(key, null);
                    if (item is not T) continue;
                    var d = (T)item;
                    if (d.Time >= timeFrom)
                    {
                        cacheItems.Add(d);
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                // Returns null if the cache was disposed during the scan.
                return null;
            }

            if (cacheItems.Count == 0) return null;

            cacheItems.Sort((a, b) => a.Time.CompareTo(b.Time));
            // Returns null unless the selected frames span the full interval. For 400 ms ending at
            // 5.000 s with the oldest kept frame at 4.700 s, the 300 ms span yields null.
            return (cacheItems[^1].Time - cacheItems[0].Time) < requiredInterval ? null : cacheItems;
        }

        public event Action<TimeSpan?> Trigger;

        protected void InvokeTrigger(TimeSpan? time)
        {
            Trigger?.Invoke(time);
        }

        /// <summary>
        /// Disposes all strong references to values, and remove all elements from the cache.
        /// Please call Dispose after usage.
        /// </summary>
        public virtual void Dispose()
        {
            if (IsDisposed == false)
            {
                IsDisposed = true;
                // Trim(100) asks the cache to remove all its entries before disposal.
                _frameCache.Trim(100);
                _frameCache.Dispose();
                _frameCacheItems.Clear();
            }
        }
    }
}
