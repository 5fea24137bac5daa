using MelraLin.Video.Core;

namespace MelraLin.Video.Utilities;

/// <summary>
/// The frames of one capture of one source: their format and transforms are those of the first
/// frame (a capture has one format), their statistics are computed from their timestamps on first use.
/// </summary>
public sealed class CapturedVideoFramesHelper : ICapturedVideoFramesHelper
{
    private readonly string _sourceName;
    private readonly Lazy<IVideoFramesStats> _videoFramesStats;

    /// <param name="sourceName">The source the frames came from, named in the error of an empty capture.</param>
    /// <param name="videoFrames">The frames in capture order; the array is kept, not copied.</param>
    public CapturedVideoFramesHelper(string sourceName, IVideoFrame[] videoFrames)
    {
        ArgumentNullException.ThrowIfNull(videoFrames);

        _sourceName = sourceName;
        VideoFrames = videoFrames;
        _videoFramesStats = new Lazy<IVideoFramesStats>(() => new VideoFramesStats(VideoFrames));
    }

    public IVideoFrame[] VideoFrames { get; }

    public ImageMediaType SourceFormat => FirstFrame.MediaType;

    public ImageProcessingTransforms SourceTransforms => FirstFrame.ProcessingTransforms;

    public IVideoFramesStats VideoFramesStats => _videoFramesStats.Value;

    private IVideoFrame FirstFrame => VideoFrames.Length > 0
        ? VideoFrames[0]
        : throw new InvalidOperationException($"No video frames were captured from {_sourceName}");
}
