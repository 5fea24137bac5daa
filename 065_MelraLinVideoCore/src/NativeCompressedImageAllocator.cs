// Lifted unchanged from CaptureSources.cs, which is left out of the build (it also holds older copies of four interfaces of 064 src/Video).
using TelnoRen.Utilities;

namespace MelraLin.Video.Core;

public interface NativeCompressedImageAllocator : IObjectAllocator<NativeCompressedImage, NativeCompressedImageSize>
{
    void CopyImage (IVideoFrame src,
        IVideoFrame dst);

    bool CanReuse (NativeCompressedImageSize a,
        NativeCompressedImageSize b);
}
