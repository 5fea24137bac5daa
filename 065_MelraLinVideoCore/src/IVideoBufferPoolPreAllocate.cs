/*
 * Pool that locks and preallocates a number of images, returning them along with a disposable
 * handle.
 */
using System;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Core;

public interface IVideoBufferPoolPreAllocate : IVideoBufferPool
{
    IDisposable LockAndPreAllocateBuffers( UInt32 numFrames, ImageMediaType mediaType,
        NativeImageSize imageSize, out Ref<NativeImage>[] images );
}
