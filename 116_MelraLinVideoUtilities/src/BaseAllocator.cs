using System.Runtime.InteropServices;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Video.Core;

namespace MelraLin.Video.Utilities;

/// <summary>
/// Base of the native buffer allocators: a subclass only allocates a handle of the requested size
/// (InternalAlloc); this class keeps requests within MinSize and MaxSize and hands the memory out
/// as a NativeBuffer. A handle that is a SafeBuffer but not a NativeBuffer is wrapped, and the
/// wrapper releases it.
/// </summary>
public abstract class BaseAllocator<T> : INativeBufferAllocator where T : SafeHandle
{
    public ulong MaxSize { get; set; } = ulong.MaxValue;

    /// <summary>
    /// Smaller requests are allocated with this many bytes.
    /// </summary>
    public ulong MinSize { get; set; }

    protected abstract T InternalAlloc(ulong size);

    public NativeBuffer Alloc(ulong size)
    {
        if (size > MaxSize)
        {
            throw new ArgumentOutOfRangeException(nameof(size), size, $"The allocator hands out at most {MaxSize} bytes");
        }

        var allocSize = Math.Max(size, MinSize);
        var handle = InternalAlloc(allocSize);

        if (handle.IsInvalid && allocSize != 0)
        {
            handle.Dispose();
            throw new OutOfMemoryException($"Failed to allocate {allocSize} bytes");
        }

        return handle switch
        {
            NativeBuffer nativeBuffer => nativeBuffer,
            SafeBuffer safeBuffer => new NativeBufferWrapSafeBuffer(safeBuffer, checked((uint)allocSize)),
            _ => throw new NotSupportedException($"{handle.GetType().Name} is neither a NativeBuffer nor a SafeBuffer")
        };
    }
}
