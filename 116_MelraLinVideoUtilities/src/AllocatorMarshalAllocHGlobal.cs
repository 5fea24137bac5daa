using System.Runtime.InteropServices;
using MelraLin.MotionCatalyst.DomainModel;

namespace MelraLin.Video.Utilities;

/// <summary>
/// Hands out buffers from the process heap (Marshal.AllocHGlobal); the memory is freed when the
/// buffer is released.
/// </summary>
public sealed class AllocatorMarshalAllocHGlobal : BaseAllocator<AllocatorMarshalAllocHGlobal.NativeLocalAllocHandle>
{
    /// <summary>
    /// One buffer of exactly size bytes, without the MinSize/MaxSize rules of an allocator instance.
    /// </summary>
    public static NativeLocalAllocHandle Allocate(ulong size) => new(size);

    protected override NativeLocalAllocHandle InternalAlloc(ulong size) => Allocate(size);

    /// <summary>
    /// Memory from Marshal.AllocHGlobal, freed with Marshal.FreeHGlobal.
    /// </summary>
    public sealed class NativeLocalAllocHandle : NativeBuffer
    {
        public NativeLocalAllocHandle(ulong size)
            : base(Marshal.AllocHGlobal(checked((nint)size)), size)
        {
        }

        protected override bool ReleaseHandle()
        {
            Marshal.FreeHGlobal(handle);
            return true;
        }
    }
}
