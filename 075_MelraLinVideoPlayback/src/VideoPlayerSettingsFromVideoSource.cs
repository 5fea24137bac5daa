using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Playback;

namespace MelraLin.Video.Playback;

/// <summary>
/// Adapter that implements <see cref="IVideoPlayerSettings"/> by wrapping an
/// <see cref="IVideoSource"/>, allowing the player to derive settings
/// from VideoSource persistent configuration instead of requiring separate
/// settings management.
/// </summary>
internal sealed class VideoPlayerSettingsFromVideoSource : IVideoPlayerSettings
{
    private readonly IVideoSource _videoSource;

    /// <summary>
    /// Initializes a new instance of the <see cref="VideoPlayerSettingsFromVideoSource"/> class.
    /// </summary>
    /// <param name="videoSource">The video source containing persistent settings.</param>
    /// <param name="playerMode">The player mode.</param>
    public VideoPlayerSettingsFromVideoSource(IVideoSource videoSource, VideoPlayerMode playerMode = VideoPlayerMode.Player)
    {
        ArgumentNullException.ThrowIfNull(videoSource);
        _videoSource = videoSource;
        PlayerMode = playerMode;
    }

    /// <inheritdoc />
    public bool Flip => _videoSource.SettingsCommon.Flip;

    /// <inheritdoc />
    public bool Mirror => _videoSource.SettingsCommon.Mirror;

    /// <inheritdoc />
    public int Rotate => _videoSource.SettingsCommon.Rotate;

    /// <inheritdoc />
    public ImageProcessingTransforms? ImageSettingsTransforms => _videoSource.ImageSettingsTransforms;

    /// <inheritdoc />
    public int FrameMultiplier => ImageSettingsTransforms?.DeinterlaceFilter?.OutputMode == VideoDeinterlaceOutputModeEnum.DoubleFramerate ? 2 : 1;

    /// <inheritdoc />
    public VideoPlayerMode PlayerMode { get; }
}
