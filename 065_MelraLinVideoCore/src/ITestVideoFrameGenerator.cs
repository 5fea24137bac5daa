/*
 * Produces test video frames through an image generator, optionally overriding each frame's start
 * time.
 */
using System;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Core;

public interface ITestVideoFrameGenerator
    : IDisposable
{
    ITestImageGenerator ImageGenerator { get; }

    ImageMediaType MediaType { get; }
    Ref<IVideoFrame> CreateFrame( TimeSpan? overrideTimeStart = null );
}
