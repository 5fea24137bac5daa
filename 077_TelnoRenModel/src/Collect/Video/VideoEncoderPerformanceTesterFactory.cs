/*
 * Builds performance testers. It holds the application paths and encoder factory it was given
 * once, so callers supply only frame rate, duration and frame size.
 */
using System;
using MelraLin.Utils.Types;
using MelraLin.Video.Encoding;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Collect.Video;

public sealed class VideoEncoderPerformanceTesterFactory : IVideoEncoderPerformanceTesterFactory
{
    private readonly IApplicationPaths _applicationPaths;
    private readonly VideoFramesEncoderFactory _videoFramesEncoderFactory;

    public VideoEncoderPerformanceTesterFactory(
        IApplicationPaths applicationPaths,
        VideoFramesEncoderFactory videoFramesEncoderFactory)
    {
        // Both dependencies are checked here, so a null fails when the factory is built instead of
        // on a later Create.
        ArgumentNullException.ThrowIfNull(videoFramesEncoderFactory);
        _applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
        _videoFramesEncoderFactory = videoFramesEncoderFactory;
    }

    /// <summary>
    /// Each call returns a new tester that the factory does not keep, so the caller is responsible
    /// for disposing it.
    /// </summary>
    public IVideoEncoderPerformanceTester Create(int fps, int seconds,
        in Size size) =>
        new VideoEncoderPerformanceTester(fps, seconds, size, _applicationPaths, _videoFramesEncoderFactory);
}
