using System.Runtime.InteropServices;
using MelraLin.MotionCatalyst.DomainModel;

namespace MelraLin.Video.Utilities;

/// <summary>
/// Hands out buffers from the native heap whose start address is a multiple of the alignment
/// (in bytes, a power of two), e.g. 32 for vectorised image code.
/// </summary>
public sealed class AllocatorNativeMemory : BaseAllocator<AllocatorNativeMemory.AlignedNativeBuffer>
{
    private readonly uint _alignment;

    public AllocatorNativeMemory(uint alignment)
    {
        _alignment = alignment;
    }

    protected override AlignedNativeBuffer InternalAlloc(ulong size)
    {
        return new AlignedNativeBuffer(size, _alignment);
    }

    /// <summary>
    /// Aligned native memory, freed when the buffer is released.
    /// </summary>
    public sealed unsafe class AlignedNativeBuffer : NativeBuffer
    {
        public AlignedNativeBuffer(ulong size, uint alignment)
            : base((nint)NativeMemory.AlignedAlloc((nuint)size, alignment), size)
        {
        }

        protected override bool ReleaseHandle()
        {
            NativeMemory.AlignedFree((void*)handle);
            return true;
        }
    }
}
