using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace MelraLin.MotionCatalyst.DomainModel;

/// <summary>
/// Exposes a SafeBuffer's memory as a NativeBuffer. Both release and dispose go to the wrapped
/// SafeBuffer.
/// </summary>
public sealed class NativeBufferWrapSafeBuffer : NativeBuffer
{
    private readonly SafeBuffer _safeBuffer;

    /// <summary>
    /// The raw handle is read once here. The SafeBuffer must stay valid and hold at least size
    /// bytes for the spans to be in range.
    /// </summary>
    public NativeBufferWrapSafeBuffer(SafeBuffer safeBuffer, uint size)
        : base(safeBuffer.DangerousGetHandle(), size)
    {
        _safeBuffer = safeBuffer;
    }

    protected override bool ReleaseHandle()
    {
        _safeBuffer.Dispose();
        return true;
    }

    protected override void Dispose(bool disposing)
    {
        _safeBuffer.Dispose();
        base.Dispose(disposing);
    }
}

/// <summary>   Represents a wrapper class for a native buffer handle. </summary>
/// <remarks>
///     This class is derived from the SafeHandleZeroOrMinusOneIsInvalid class.
///     The class provides methods to create sub-buffers and to dispose native buffers, as well as accessing the buffer data
///     through various spans and pointers.
///     Sub-buffers created from a buffer are disposed together with it.
///     It is important to dispose of the NativeBuffer instance properly to avoid memory leaks.
/// </remarks>
public abstract class NativeBuffer : SafeHandleZeroOrMinusOneIsInvalid
{
    private readonly object _disposeLock = new();
    private bool _isDisposed;

    private List<NativeBufferHandleRef> _subBuffers;

    /// <summary>   Initializes a new instance of the <see cref="NativeBuffer" /> class. </summary>
    /// <param name="ownsHandle">    True to owns handle. </param>
    protected NativeBuffer(bool ownsHandle = true) : base(ownsHandle) { }

    /// <summary>   Initializes a new instance of the <see cref="NativeBuffer" /> class. </summary>
    /// <param name="handle">       Handle. </param>
    /// <param name="size">       The Size of the buffer </param>
    /// <param name="ownsHandle">    True to owns handle. </param>
    protected NativeBuffer(nint handle, ulong size, bool ownsHandle = true) : base(ownsHandle)
    {
        SetHandle(handle);
        Size = size;
    }

    public unsafe Span<T> AsSpan<T>()
    {
        // The element count rounds down. Example: Size 10 with a 4-byte T gives 2 elements, and
        // the last 2 bytes are not reachable. Size must fit in int for the cast.
        return new Span<T>((void*)handle, (int)Size / Marshal.SizeOf<T>());
    }

    public unsafe Span<byte> ByteSpan
    {
        get { return new Span<byte>((void*)handle, (int)Size); }
    }

    public ulong Size { get; protected init; }

    protected override void Dispose(bool managed)
    {
        lock (_disposeLock)
        {
            // Checked under the lock, so repeated or concurrent Dispose calls run the teardown
            // only once.
            if (_isDisposed)
                return;

            _isDisposed = true;


            // Sub-buffers are disposed only on explicit disposal, not when called from the
            // finalizer.
            if (managed && _subBuffers is not null)
            {
                foreach (var subBuffer in _subBuffers) subBuffer.Dispose();
                _subBuffers.Clear();
            }

            base.Dispose(managed);
        }
    }

    /// <summary>   Creates a sub-buffer handle. </summary>
    /// <param name="dataPtr">   Pointer to the other data. </param>
    /// <returns>   A NativeBufferHandleRef. </returns>
    /// <exception cref="ArgumentException"></exception>
    public NativeBufferHandleRef GetSubBuffer(nint dataPtr)
    {
        // The implicit conversion yields the raw start address of this buffer.
        nint otherPtr = this;

        if (dataPtr < otherPtr)
            throw new ArgumentException("Buffer ptr outside expected area", nameof(dataPtr));

        // A pointer exactly at the end is accepted and yields a zero-length sub-buffer.
        if (dataPtr > otherPtr + (nint)Size)
            throw new ArgumentException("Buffer ptr outside expected area", nameof(dataPtr));

        // Example: a buffer at 0x1000 with Size 0x100 and dataPtr 0x1040 gives newSize 0xC0,
        // reaching to the same end.
        ulong newSize = (ulong)otherPtr + Size - (ulong)dataPtr;


        var handleRef = new NativeBufferHandleRef(dataPtr, (uint)newSize, this);

        lock(_disposeLock)
        {
            // The list is created lazily under the same lock Dispose takes, so registering a
            // sub-buffer and tearing down do not interleave.
            _subBuffers ??= [];
            _subBuffers.Add(handleRef);
        }
        return handleRef;
    }

    /// <summary>   Creates a sub-buffer handle. </summary>
    /// <param name="offset">   offset. </param>
    /// <returns>   A NativeBufferHandleRef. </returns>
    /// <exception cref="ArgumentException"></exception>
    public NativeBufferHandleRef GetSubBufferOffset(nint offset)
    {
        nint otherPtr = this;

        if (offset > (nint)Size)
            throw new ArgumentException("Buffer offset outside expected area", nameof(offset));

        // Example: Size 100 and offset 30 give a 70-byte view starting 30 bytes in. An offset
        // equal to Size gives an empty view.
        ulong newSize = Size - (ulong)offset;

        var newPtr = new nint(otherPtr + offset);

        var handleRef = new NativeBufferHandleRef(newPtr, (uint)newSize, this);

        lock (_disposeLock)
        {
            _subBuffers ??= [];
            _subBuffers.Add(handleRef);
        }
        return handleRef;
    }

    public override string ToString()
    {
        return $"NativeBuffer: Handle.Ptr 0x{handle.ToInt64():X}, Size {Size}";
    }

    /// <summary>
    /// Both conversions hand out the raw handle without checking whether the buffer has been
    /// disposed.
    /// </summary>
    public static unsafe implicit operator void*(NativeBuffer v)
    {
        return (void*)v.handle;
    }
    public static unsafe implicit operator nint(NativeBuffer v)
    {
        return v.handle;
    }
}

/// <summary>
/// A non-owning view into another buffer's memory. ownsHandle is false, so releasing this view
/// never frees that memory.
/// </summary>
public sealed class NativeBufferHandleRef : NativeBuffer
{
    private HandleRef _handleRef;

    /// <summary>   Initializes a new instance of the <see cref="NativeBuffer" /> class. </summary>
    /// <param name="ptr">       Handle. </param>
    /// <param name="size">       The size of the observed buffer. </param>
    /// <param name="owner">    The disposable owner of the memory. </param>
    public NativeBufferHandleRef(nint ptr, uint size, IDisposable owner)
        : base(ptr, size, false)
    {
        // Keep a permanent reference to the owner object to keep the owner alive to keep the underling native memory alive.
        _handleRef = new HandleRef(owner, ptr);
    }

    /// <inheritdoc />
    protected override bool ReleaseHandle()
    {
        // Only drops the reference to the owner. The memory itself is released by the owner.
        _handleRef = default;
        return true;
    }
}
