/*
 * Bundles captured frames with their source format, transforms and frame timing statistics.
 */
using System.Collections.Immutable;

namespace MelraLin.Video.Core;

public interface ICapturedVideoFramesHelper
{
    ImageMediaType SourceFormat { get; }
    ImageProcessingTransforms SourceTransforms { get; }

    IVideoFrame[] VideoFrames { get; }
    IVideoFramesStats VideoFramesStats { get; }
}
