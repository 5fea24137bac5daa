/*
 * Reads a video file's width, height, duration, frame rate and rotation through an FFmpeg probe
 * job. It uses the first video stream found, and falls back to the container's duration when
 * needed.
 */
using MelraLin.Video.FFmpeg.Utils;
using TelnoRen.Model.Interfaces.Services;

namespace MelraLin.Video.FFmpeg;

/// <summary>
/// Windows implementation of IVideoProbeService using FFmpeg.
/// </summary>
/// <seealso cref="FFmpegProbeService"/>
/// <seealso cref="IVideoProbeService"/>
public sealed class WindowsVideoProbeService : IVideoProbeService
{
    private readonly FFmpegProbeService _probeService;

    /// <summary>
    /// If no probe service is given, the shared default instance is used.
    /// </summary>
    public WindowsVideoProbeService(FFmpegProbeService? probeService = null)
    {
        _probeService = probeService ?? FFmpegProbeService.Default;
    }

    public async Task<VideoProbeResult> ProbeAsync(FileInfo videoFile, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(videoFile);

        var info = await _probeService.CreateProbeJob(videoFile, false, false, ct).Start().ConfigureAwait(false);

        var videoStream = info.Streams.FirstOrDefault(s => s.Type == CodecType.Video);
        if (videoStream == null)
        {
            // A file with no video stream returns all zero values rather than throwing.
            return new VideoProbeResult
            {
                Width = 0,
                Height = 0,
                Duration = TimeSpan.Zero,
                FrameRate = 0,
                Rotation = 0
            };
        }

        var duration = videoStream.Duration;
        // If the stream reports zero duration, the container format's duration is used instead,
        // when format info exists.
        if (duration == TimeSpan.Zero && info.Format != null)
        {
            duration = info.Format.Duration;
        }

        return new VideoProbeResult
        {
            Width = videoStream.Width,
            Height = videoStream.Height,
            Duration = duration,
            FrameRate = (double)videoStream.FrameRate,
            Rotation = videoStream.Rotation
        };
    }
}
