// Lifted unchanged from CaptureSources.cs, which is left out of the build (it also holds older copies of four interfaces of 064 src/Video).
using TelnoRen.Utilities;

namespace MelraLin.Video.Core;

public interface NativeBufferBaseAllocator : IObjectAllocator<NativeBufferBase, ulong>
{
    /// <summary>
    /// Bounds on the buffer sizes this allocator hands out.
    /// </summary>
    ulong MaxSize { get; set; }

    ulong MinSize { get; set; }
}
