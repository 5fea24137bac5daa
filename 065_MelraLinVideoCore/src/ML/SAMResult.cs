using System.Drawing;

namespace MelraLin.Video.Core.ML;

/// <summary>
/// Result model containing detected corners and timing information from SAM segmentation.
/// </summary>
public record SAMResult
{
    /// <summary>
    /// Gets the detected corner points.
    /// </summary>
    public PointF[] Corners { get; init; } = [];

    /// <summary>
    /// Gets the elapsed time in milliseconds for the encoder inference to complete.
    /// </summary>
    public long EncoderElapsedMilliseconds { get; init; }

    /// <summary>
    /// Gets the elapsed time in milliseconds for the decoder inference to complete.
    /// </summary>
    public long DecoderElapsedMilliseconds { get; init; }

    /// <summary>
    /// Gets the elapsed time in milliseconds for corner detection post-processing.
    /// </summary>
    public long CornerDetectionElapsedMilliseconds { get; init; }
}
