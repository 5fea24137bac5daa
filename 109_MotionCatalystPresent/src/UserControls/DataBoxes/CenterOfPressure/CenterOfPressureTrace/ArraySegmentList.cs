/*
 * Exposes a read-only window of count items that starts at offset in another IList, and keeps a
 * reference to that list rather than copying it. This lets a slice go to APIs that take an IList,
 * such as the PolyLineTo call in the renderer. Reads add offset to the index, and every mutating
 * member throws NotSupportedException.
 */
using System.Collections;

namespace MotionCatalyst.Present.UserControls.DataBoxes.CenterOfPressure.CenterOfPressureTrace;

internal readonly struct ArraySegmentList<T>(IList<T> list, int offset, int count) : IList<T>
{
    private readonly IList<T> _list = list;
    private readonly int _offset = offset;
    private readonly int _count = count;

    public T this[int index]
    {
        // Index 2 with offset 5 reads element 7 of the underlying list. The index is not checked
        // against count, so callers keep it within 0..count-1.
        get => _list[_offset + index];
        set => throw new NotSupportedException("Read-only list");
    }

    public int Count => _count;

    public bool IsReadOnly => true;

    public void Add(T item) => throw new NotSupportedException("Read-only list");

    public void Clear() => throw new NotSupportedException("Read-only list");

    public bool Contains(T item) => IndexOf(item) >= 0;

    public void CopyTo(T[] array, int arrayIndex)
    {
        for (var i = 0; i < _count; i++)
        {
            array[arrayIndex + i] = _list[_offset + i];
        }
    }

    public IEnumerator<T> GetEnumerator()
    {
        for (var i = _offset; i < _offset + _count; i++)
        {
            yield return _list[i];
        }
    }

    public int IndexOf(T item)
    {
        var comparer = EqualityComparer<T>.Default;
        for (var i = 0; i < _count; i++)
        {
            if (comparer.Equals(_list[_offset + i], item))
            {
                // The result is a position inside the window, not in the underlying list. A match
                // at underlying index 7 with offset 5 returns 2.
                return i;
            }
        }

        return -1;
    }

    public void Insert(int index, T item) => throw new NotSupportedException("Read-only list");

    public bool Remove(T item) => throw new NotSupportedException("Read-only list");

    public void RemoveAt(int index) => throw new NotSupportedException("Read-only list");

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
