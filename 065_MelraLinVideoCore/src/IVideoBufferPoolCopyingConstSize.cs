/*
 * Copying pool with a fixed frame count and optional preallocation by image definition.
 */
namespace MelraLin.Video.Core;

public interface IVideoBufferPoolCopyingConstSize : IVideoBufferPoolCopying
{
    //resizing & preallocating
    void Resize( uint bufferFrames );

    void PreAllocate(NativeImageDef imageSize);
}
