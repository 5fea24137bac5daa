/*
 * Pairs captured frames with their video source. During construction it copies statistics and
 * frame size, computed by a helper over those frames, into the passed-in source's FrameStatistics
 * and Format, changing that source.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;
using MelraLin.Video.Utilities;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Collect.Video.Capture;

public sealed class VideoFramesForInterval : IVideoFramesForInterval
{
    private bool _isDisposed;

    public VideoFramesForInterval(RefArray<IVideoFrame> videoFrames, VideoSource videoSource)
    {
        ArgumentNullException.ThrowIfNull(videoSource);

        VideoFrames = videoFrames;
        VideoSource = videoSource;
        
        // The helper must exist before the two Assign calls, which read all their values from it;
        // it is keyed by the source identifier's string form.
        VideoFramesHelper = new CapturedVideoFramesHelper(((VideoSourceIdentifier)videoSource).ToString(), VideoFrames.Select(v => v.Value).ToArray());

        AssignFrameStatistics();
        AssignFormat();
    }

    public ICapturedVideoFramesHelper VideoFramesHelper { get; }

    private void AssignFrameStatistics()
    {
        IVideoFramesStats stats = VideoFramesHelper.VideoFramesStats;
        VideoSourceFrameStatistics vs = VideoSource.FrameStatistics;

        vs.Duration = stats.Duration;
        // Resolution receives the average time between frames.
        vs.Resolution = stats.AverageTimeBetweenFrames;
        vs.FrameRate = stats.AverageFrameRate;
        vs.TotalFrames = VideoFramesHelper.VideoFrames.Length;
    }

    private void AssignFormat()
    {
        VideoSource.Format.Size = VideoFramesHelper.SourceFormat.Size;
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            VideoFrames.Dispose();
        }
        finally
        {
            // Set in finally so that a throwing frame disposal still marks the object disposed and
            // later calls return early.
            _isDisposed = true;
        }
    }

    public RefArray<IVideoFrame> VideoFrames { get; }
    public VideoSource VideoSource { get; }
}
