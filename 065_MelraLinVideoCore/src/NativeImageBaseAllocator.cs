// Lifted unchanged from CaptureSources.cs, which is left out of the build (it also holds older copies of four interfaces of 064 src/Video).
using TelnoRen.Utilities;

namespace MelraLin.Video.Core;

public interface NativeImageBaseAllocator : IObjectAllocator<NativeImageBase, NativeImageSize>
{
    void CopyImage (IVideoFrame src,
        IVideoFrame dst);

    /// <summary>
    /// Decides whether an image allocated at one size can be handed out again for a request of the
    /// other size.
    /// </summary>
    bool CanReuse (NativeImageSize size,
        NativeImageSize nativeImageSize);
}
