/*
 * Keeps at most a fixed number of items in insertion order and drops the oldest from the front
 * once that limit is passed. Every member locks the backing list, but separate calls such as
 * PeekFirst then Dequeue are not atomic together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Utils.Extensions;

namespace TelnoRen.Utilities;

public sealed class ThreadSafeRingQueue<T>
{
    private readonly int _ringLength;
    private readonly List<T> _list;

    public ThreadSafeRingQueue(int ringLength)
    {
        if(ringLength <= 0) throw new ArgumentException("Ring length must be greater than zero.", nameof(ringLength));
        _ringLength = ringLength;
        _list = new List<T>();
    }
    
    public void Enqueue(T item)
    {
        lock (_list)
        {
            _list.Add(item);
            // The add and the trim happen under one lock, so a single Add can pass the limit by at
            // most one. For example, length 3 holding 3 items gives an excess of 1, and the oldest
            // item is removed.
            int excessItemsCount = _list.Count - _ringLength;
            if (excessItemsCount <= 0) return;
            if(excessItemsCount == 1)
                _list.RemoveAt(0);
            if(excessItemsCount > 1)
                throw new InvalidOperationException(
                    "After enqueuing a single object, the ring buffer had too many objects in the ring. This should never happen and indicates a bug in the thread-safety."
                ).AddData(excessItemsCount, "excessItemsCount");
        }
    }
    
    public T Dequeue()
    {
        lock (_list)
        {
            // First() throws InvalidOperationException when the queue is empty.
            var first = _list.First();
            _list.RemoveAt(0);
            return first;
        }
    }

    public List<T> DequeueAll()
    {
        lock (_list)
        {
            var listCopy = _list.ToList();
            _list.Clear();
            return listCopy;
        }
    }
    
    public T? PeekFirst()
    {
        lock (_list)
        {
            // Returns default instead of throwing when empty, so a stored default value looks the
            // same as an empty queue.
            return _list.Count <= 0 ? default : _list.First();
        }
    }
   
    public T? PeekLast()
    {
        lock (_list)
        {
            return _list.Count <= 0 ? default : _list.Last();
        }
    }

    public T PeekAt(int index)
    {
        lock (_list)
        {
            // Index 0 is the oldest item.
            return _list[index];
        }
    }
    
    public List<T> PeekAll()
    {
        lock (_list)
        {
            return _list.ToList();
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

    public void EnqueueRange(IEnumerable<T> data)
    {
        lock (_list)
        {
            _list.AddRange(data);
            // The trim runs after the whole range is added, so an oversized batch keeps only its
            // newest items. Length 3 holding [a,b] plus [c,d,e] gives 5 items and an excess of 2,
            // which leaves [c,d,e].
            int excessItemsCount = _list.Count - _ringLength;
            if(excessItemsCount <= 0)
                return;
            for (int i = 0; i < excessItemsCount; i++)
                _list.RemoveAt(0);
        }
    }
}
