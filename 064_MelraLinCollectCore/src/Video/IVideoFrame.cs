/*
 * A disposable, equatable video media frame that exposes its image, processing transforms and
 * interlace options; Clone returns another frame for a given time offset.
 */
using System;
using MelraLin.Video.Core;
using MelraLin.Utils.Utils;

namespace MelraLin.Collect.Core.Video
{
    public interface IVideoFrame : IDisposable, IEquatable<IVideoFrame>, IMediaFrame<VideoMediaType>
    {
        ImageProcessingTransforms ProcessingTransforms { get; }

        INativeImage Image { get; }
        
        InterlaceOptions Interlaced { get; }
        
        IVideoFrame Clone(TimeSpan offset);
    }
}
