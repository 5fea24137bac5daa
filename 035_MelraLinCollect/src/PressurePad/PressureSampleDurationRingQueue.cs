/*
 * Keeps pressure samples in a deque limited to a time window that ends at the newest sample's
 * Time. Each enqueue appends at the back, then drops front samples that fall outside the window
 * and hands them to PressureSamplePool.ReturnAll. Every enqueue, dequeue, peek, clear and Count
 * access locks the deque, so calls from different threads are serialized. Clear also returns
 * samples to the pool, but Dequeue and DequeueAll hand them to the caller instead.
 */
using System;
using System.Collections.Generic;
using Nito.Collections;
using MelraLin.Collect.Core.PressurePad;

namespace MelraLin.Collect.PressurePad;

public sealed class PressureSampleDurationRingQueue
{
    private readonly TimeSpan _ringDuration;
    private readonly Deque<PressureSample> _list = new Deque<PressureSample>();

    public PressureSampleDurationRingQueue(TimeSpan ringDuration)
    {
        if (ringDuration <= TimeSpan.Zero)
        {
            throw new ArgumentException("Ring duration must be greater than zero.", nameof(ringDuration));
        }

        _ringDuration = ringDuration;
    }

    public void Enqueue(PressureSample item)
    {
        lock (_list)
        {
            _list.AddToBack(item);
            // Trimming runs after the append, so the newly added sample's Time sets the end of the
            // window.
            RemoveTooOldItems();
        }
    }

    public void Enqueue(PressureSample[] items)
    {
        lock (_list)
        {
            // Trimming runs once after the whole batch, and it measures from the last array
            // element's Time, not from the latest time in the batch.
            foreach (var pressureSample in items)
            {
                _list.AddToBack(pressureSample);
            }

            RemoveTooOldItems();
        }
    }

    public PressureSample Dequeue()
    {
        lock (_list)
        {
            return _list.RemoveFromFront();
        }
    }

    public List<PressureSample> DequeueAll()
    {
        lock (_list)
        {
            var result = new List<PressureSample>(_list.Count);
            for (var i = 0; i < _list.Count; i++)
            {
                result.Add(_list[i]);
            }

            // Samples taken out here are not returned to the pool; the caller now owns them.
            _list.Clear();
            return result;
        }
    }

    public void Clear()
    {
        lock (_list)
        {
            // Copy list before clear so we can return samples to pool
            var samples = new List<PressureSample>(_list.Count);
            for (var i = 0; i < _list.Count; i++)
            {
                samples.Add(_list[i]);
            }
            _list.Clear();

            // Return all samples to pool
            PressureSamplePool.ReturnAll(samples);
        }
    }

    public PressureSample? PeekFirst()
    {
        lock (_list)
        {
            // Returns null on an empty queue, whereas PeekAt with an out-of-range index does not.
            return _list.Count > 0 ? _list[0] : null;
        }
    }

    public PressureSample? PeekLast()
    {
        lock (_list)
        {
            return _list.Count > 0 ? _list[_list.Count - 1] : null;
        }
    }

    public PressureSample PeekAt(int index)
    {
        lock (_list)
        {
            return _list[index];
        }
    }

    public List<PressureSample> PeekAll()
    {
        lock (_list)
        {
            var result = new List<PressureSample>(_list.Count);
            for (var i = 0; i < _list.Count; i++)
            {
                result.Add(_list[i]);
            }
            return result;
        }
    }

    public int Count
    {
        get
        {
            lock (_list)
            {
                return _list.Count;
            }
        }
    }

    public void EnqueueRange(IReadOnlyList<PressureSample> data)
    {
        lock (_list)
        {
            foreach (var sample in data)
            {
                _list.AddToBack(sample);
            }

            RemoveTooOldItems();
        }
    }

    private void RemoveTooOldItems()
    {
        if (_list.Count == 0)
        {
            return;
        }

        var lastEventTime = _list[_list.Count - 1].Time;
        var removed = new List<PressureSample>();
        // For example, with a 2s window and times 0, 1 and 3.5, both the 0 and 1 samples are
        // removed. A sample exactly 2s older than the last one stays, because the comparison is
        // strict.
        while (_list.Count > 0 && (lastEventTime - _list[0].Time) > _ringDuration)
        {
            var removedItem = _list.RemoveFromFront();
            removed.Add(removedItem);
        }

        // Return removed samples to pool
        if (removed.Count > 0)
        {
            PressureSamplePool.ReturnAll(removed);
        }
    }
}
