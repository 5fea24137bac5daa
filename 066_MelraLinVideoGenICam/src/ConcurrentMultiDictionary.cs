/*
 * Keeps several distinct values per key by mapping each key to a private hash-set Bag, with every
 * read and write of a bag done under a lock on that bag. When a Remove empties a bag, it marks the
 * bag discarded before taking the key out of the outer dictionary. Any caller still holding that
 * bag sees the mark and either retries (Add, and Remove when another caller discarded it) or
 * reports it missing (Contains, TryGetValues). Reads return an array snapshot that the bag caches
 * until its contents next change.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace MelraLin.Video.GenICam;

/// <summary>
/// A thread-safe dictionary that can store multiple values for the same key.
/// </summary>
/// <typeparam name="TKey">The type of keys.</typeparam>
/// <typeparam name="TValue">The type of values.</typeparam>
public sealed class ConcurrentMultiDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue[]>>
    where TKey : notnull
{
    private readonly ConcurrentDictionary<TKey, Bag> _dictionary;

    public ConcurrentMultiDictionary()
    {
        _dictionary = new ConcurrentDictionary<TKey, Bag>();
    }

    public int Count => _dictionary.Count;

    public ICollection<TKey> Keys => _dictionary.Keys;

    public bool Add(TKey key, TValue value)
    {
        var spin = default(SpinWait);
        while (true)
        {
            // GetOrAdd can return a bag another caller has just emptied and discarded but not yet
            // removed. Adding to it would lose the value, so the loop spins until that key is gone
            // and GetOrAdd creates a fresh bag. A duplicate value returns false.
            var bag = _dictionary.GetOrAdd(key, _ => new Bag());
            lock (bag)
            {
                if (!bag.IsDiscarded)
                {
                    return bag.Add(value);
                }
            }

            spin.SpinOnce();
        }
    }

    public bool Contains(TKey key, TValue value)
    {
        if (!_dictionary.TryGetValue(key, out var bag))
            return false;

        lock (bag)
        {
            return !bag.IsDiscarded && bag.Contains(value);
        }
    }

    public bool ContainsKey(TKey key)
    {
        return _dictionary.ContainsKey(key);
    }

    public IEnumerator<KeyValuePair<TKey, TValue[]>> GetEnumerator()
    {
        // Keys are read while other threads may change them. A key that vanishes or whose bag is
        // discarded makes TryGetValues fail, so it is skipped.
        foreach (var key in _dictionary.Keys)
        {
            if (TryGetValues(key, out var values))
            {
                yield return new(key, values!);
            }
        }
    }

    public bool Remove(TKey key, TValue value)
    {
        var spin = default(SpinWait);
        while (true)
        {
            if (!_dictionary.TryGetValue(key, out var bag))
                return false;

            var discarded = false;
            lock (bag)
            {
                // Another caller discarded this bag and will remove the key. Spinning lets a retry
                // see either no key (false) or a newly added bag.
                if (bag.IsDiscarded)
                {
                    discarded = true;
                }
                else if (!bag.Remove(value))
                {
                    return false;
                }
                else if (bag.Count == 0)
                {
                    // Mark as discarded so concurrent callers holding the same bag see that it's gone.
                    bag.IsDiscarded = true;
                }
                else
                {
                    return true;
                }
            }

            // discarded is true only for a bag another caller discarded. When this call emptied
            // the bag itself, the loop exits so this caller performs the TryRemove.
            if (!discarded)
                break;

            spin.SpinOnce();
        }

        // We own the discarded bag; safe to remove the dictionary entry.
        _dictionary.TryRemove(key, out _);
        return true;
    }

    public bool TryGetValues(TKey key, out TValue[]? values)
    {
        if (!_dictionary.TryGetValue(key, out var bag))
        {
            values = null;
            return false;
        }

        bool discarded;
        lock (bag)
        {
            discarded = bag.IsDiscarded;
            // The snapshot is the cached array, so repeated calls with no changes in between
            // return the same array instance.
            values = bag.GetSnapshot();
        }

        if (discarded)
        {
            values = null;
            return false;
        }

        return true;
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    private sealed class Bag : HashSet<TValue>
    {
        /// <summary>
        /// Cleared by Add and Remove only when the set actually changed, so a duplicate add or
        /// missing remove keeps the cache.
        /// </summary>
        private TValue[]? _snapshot;

        /// <summary>
        /// True once the bag has been detached from the outer dictionary.
        /// </summary>
        public bool IsDiscarded { get; set; }

        /// <summary>
        /// Hides HashSet.Add rather than overriding it; the outer class only calls it through
        /// Bag-typed references, so the cache reset always runs.
        /// </summary>
        new public bool Add(TValue value)
        {
            if (!base.Add(value))
                return false;
            _snapshot = null;
            return true;
        }

        new public bool Remove(TValue value)
        {
            if (!base.Remove(value))
                return false;
            _snapshot = null;
            return true;
        }

        public TValue[] GetSnapshot()
        {
            var snapshot = _snapshot;
            if (snapshot is not null)
                return snapshot;

            // An empty bag caches the shared empty array instead of allocating one.
            if (Count == 0)
            {
                _snapshot = Array.Empty<TValue>();
            }
            else
            {
                var copy = new TValue[Count];
                CopyTo(copy);
                _snapshot = copy;
            }

            return _snapshot;
        }
    }
}
