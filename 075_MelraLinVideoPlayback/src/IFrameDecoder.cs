using TelnoRen.Utilities.Ref;
using MelraLin.Video.Core;

namespace MelraLin.Video.Playback;

/// <summary>
/// Abstraction for frame decoding used by the decode producer.
/// </summary>
/// <remarks>
/// Decouples <see cref="VideoDecodeProducer"/> from the concrete decoder,
/// keeping the producer unit-testable with mock implementations.
/// </remarks>
public interface IFrameDecoder
{
    /// <summary>
    /// Decodes a single frame at the specified index.
    /// </summary>
    Ref<IVideoFrame>? DecodeFrame(int frameIndex);

    /// <summary>
    /// Total number of source frames available for decode.
    /// </summary>
    int FrameCount { get; }

    /// <summary>
    /// Duration of a single source frame.
    /// </summary>
    TimeSpan FrameDuration { get; }
}
