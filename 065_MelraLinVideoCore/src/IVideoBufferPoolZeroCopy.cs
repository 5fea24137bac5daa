/*
 * Pool that hands out empty images for a given definition and resizes by frame count.
 */
using System;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Core;

public interface IVideoBufferPoolZeroCopy : IVideoBufferPool
{
    Ref<NativeImage> GetEmptyImage( NativeImageDef frameSize );
    void ResizePoolSize( UInt32 numFrames );
}
