/*
 * Exposes a raw pointer and length as Memory<T>. It owns nothing: Pin only offsets the pointer,
 * and Unpin and Dispose do nothing. The memory must stay alive at the same address for as long as
 * the Memory is used.
 */
using System.Buffers;
using System.Runtime.InteropServices;

namespace MelraLin.Video.ML.Helpers;

/// <summary>
/// Helper to create Memory from unmanaged pointer
/// </summary>
public sealed unsafe class UnmanagedMemoryManager<T> : MemoryManager<T> where T : unmanaged
{
    private readonly T* _pointer;
    private readonly int _length;

    public UnmanagedMemoryManager(Span<T> span)
    {
        fixed (T* pointer = &MemoryMarshal.GetReference(span))
        {
            _pointer = pointer;
            _length = span.Length;
        }
    }

    public UnmanagedMemoryManager(T* pointer, int length)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(length);
        _pointer = pointer;
        _length = length;
    }

    public override Span<T> GetSpan() => new(_pointer, _length);

    /// <summary>
    /// Index zero is rejected when the length is zero, so an empty manager cannot be pinned.
    /// </summary>
    public override MemoryHandle Pin(int elementIndex = 0)
    {
        if (elementIndex < 0 || elementIndex >= _length)
        {
            throw new ArgumentOutOfRangeException(nameof(elementIndex));
        }

        return new MemoryHandle(_pointer + elementIndex);
    }

    public override void Unpin()
    {
    }

    protected override void Dispose(bool disposing)
    {
    }
}
