/*
 * Holds time samples in a window that slides with time, and locks the deque itself around every
 * access. Each enqueue appends to the back, then drops samples from the front while the newest
 * sample's time minus the oldest's exceeds the ring duration. Pruning compares only the front
 * against the back, so it assumes samples arrive in time order. Dequeue, DequeueAll and the peeks
 * never prune.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;
using Nito.Collections;

namespace MelraLin.Collect;

public sealed class ThreadSafeDurationRingQueue<T> where T : ITimeSample
{
    private readonly TimeSpan _ringDuration;
    private readonly Deque<T> _list = new Deque<T>();

    public ThreadSafeDurationRingQueue(TimeSpan ringDuration)
    {
        // A zero or negative window is rejected in the constructor.
        if (ringDuration <= TimeSpan.Zero)
        {
            throw new ArgumentException("Ring duration must be greater than zero.", nameof(ringDuration));
        }
        _ringDuration = ringDuration;
    }

    public void Enqueue(T item)
    {
        lock (_list)
        {
            _list.AddToBack(item);
            RemoveTooOldItems();
        }
    }

    /// <summary>
    /// With an empty queue, an empty array leaves the queue empty.
    /// </summary>
    public void Enqueue(T[] items)
    {
        lock (_list)
        {
            foreach (T item in items)
            {
                _list.AddToBack(item);
            }

            // Pruning runs once after the whole batch, measured against the batch's last sample.
            // Samples early in the batch can therefore be dropped straight away.
            RemoveTooOldItems();
        }
    }

    public T Dequeue()
    {
        lock (_list)
        {
            return _list.RemoveFromFront();
        }
    }

    public List<T> DequeueAll()
    {
        lock (_list)
        {
            List<T> result = _list.ToList();
            _list.Clear();
            return result;
        }
    }

    public T? PeekFirst()
    {
        lock (_list)
        {
            // On an empty queue this returns default(T) and does not throw.
            return _list.FirstOrDefault();
        }
    }

    public T? PeekLast()
    {
        lock (_list)
        {
            return _list.LastOrDefault();
        }
    }

    public T PeekAt(int index)
    {
        lock (_list)
        {
            return _list[index];
        }
    }

    public List<T> PeekAll()
    {
        lock (_list)
        {
            List<T> result = _list.ToList();
            return result;
        }
    }

    public int Count
    {
        get
        {
            lock (_list) return _list.Count;
        }
    }

    public void EnqueueRange(IReadOnlyList<T> data)
    {
        lock (_list)
        {
            // This works the same as the array overload but accepts any read-only list.
            foreach (T d in data)
                _list.AddToBack(d);

            RemoveTooOldItems();
        }
    }

    private void RemoveTooOldItems()
    {
        if (_list.Count == 0)
        {
            return;
        }

        TimeSpan last = _list.Last().Time;

        // For example, with a 2 s window and times 0, 1, 2 and 3, adding 3 removes 0 because 3 − 0
        // > 2. The loop then stops at 1, since 3 − 1 = 2 is not greater than 2. The newest sample
        // always stays, so the loop cannot empty the deque.
        while (last - _list.First().Time > _ringDuration)
        {
            _list.RemoveFromFront();
        }
    }
}
