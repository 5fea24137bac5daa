/*
 * Video frame contract: native image, timing, interlace options and optional processing
 * transforms. Clone takes a time offset, and ShareImage returns an image reference.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Video;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Core;

public interface IVideoFrame //immutable
	: IMediaFrame<ImageMediaType>
	  , IDisposable
	  , IEquatable<IVideoFrame>
{
	NativeImage Image { get; }
	InterlaceOptions Interlaced { get; }
	
	ImageProcessingTransforms? ProcessingTransforms { get; }

	IVideoFrame Clone( TimeSpan offset );
	Ref<NativeImage> ShareImage();
}
