/*
 * Audio frame contract: media timing plus raw sample bytes, equatable and disposable.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using System;

namespace MelraLin.Video.Core;

public interface IAudioFrame //permanent: immutable
    : IMediaFrame<AudioMediaType>
      , IEquatable<IAudioFrame>
      , IDisposable
{
	int FrameSize { get; }

	byte[] Samples { get; }
}
