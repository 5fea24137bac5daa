/*
 * Produces test images of one media type from a frame index and time.
 */
using System;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Core;

public interface ITestImageGenerator
    : IDisposable
{
	ImageMediaType MediaType { get; }
	Ref<NativeImage> CreateImage( Int32 frameIndex, TimeSpan time );
}
