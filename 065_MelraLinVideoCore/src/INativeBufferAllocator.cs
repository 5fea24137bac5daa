/*
 * Allocator of native buffers keyed by a ulong size, with settable bounds.
 */
using MelraLin.MotionCatalyst.DomainModel;
using TelnoRen.Utilities;

namespace MelraLin.Video.Core;

public interface INativeBufferAllocator : IObjectAllocator<NativeBuffer, ulong>
{
    ulong MaxSize { get; set; }
    ulong MinSize { get; set; }
}
