/*
 * Keeps only the most recent maxCount items in arrival order and drops the oldest once full. Add
 * and enumeration take the same lock, and enumeration walks a copied list, so Adds made later do
 * not change an enumeration already started.
 */
namespace MelraLin.Video.FFmpeg.Utils;

using System;
using System.Collections.Generic;

public sealed class SlidingBuffer<T> : IEnumerable<T>
{
    private readonly int _maxCount;
    private readonly object _lock = new();
    private readonly Queue<T> _queue;

    public SlidingBuffer(int maxCount)
    {
        if (maxCount <= 0)
            throw new ArgumentOutOfRangeException(nameof(maxCount), "maxCount must be > 0");

        _maxCount = maxCount;
        _queue = new Queue<T>(maxCount);
    }

    public void Add(T item)
    {
        lock (_lock)
        {
            // With maxCount 3 holding a, b, c, adding d dequeues a and leaves b, c, d.
            if (_queue.Count == _maxCount)
                _queue.Dequeue(); // drop oldest

            _queue.Enqueue(item);
        }
    }

    public IEnumerator<T> GetEnumerator()
    {
        lock (_lock)
        {
            // The list copy is taken under the lock, and the caller then enumerates the copy after
            // the lock is released.
            return new List<T>(_queue).GetEnumerator();
        }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        => GetEnumerator();
}
