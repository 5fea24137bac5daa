using System;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Playback;
using MelraLin.Video.Playback;

namespace MelraLin.Video.FFMS2 {
  /// <summary>
  /// Adapter that allows VideoPlayerFFmpeg to be used as an IFrameDecoder.
  /// This provides direct access to decoded video frames by index.
  /// </summary>
  public sealed class VideoPlayerFFmpegFrameDecoder : IFrameDecoder {
    private readonly VideoPlayerFFmpeg _player;

    /// <summary>
    /// Initializes a new instance of the <see cref="VideoPlayerFFmpegFrameDecoder"/> class.
    /// </summary>
    /// <param name="player">The VideoPlayerFFmpeg instance to wrap.</param>
    /// <exception cref="ArgumentNullException">Thrown when player is null.</exception>
    public VideoPlayerFFmpegFrameDecoder(VideoPlayerFFmpeg player) {
      _player = player ?? throw new ArgumentNullException(nameof(player));
    }

    /// <inheritdoc />
    public int FrameCount => _player.FrameCount;

    /// <inheritdoc />
    public TimeSpan FrameDuration => _player.FrameDuration;

    /// <inheritdoc />
    public TelnoRen.Utilities.Ref.Ref<IVideoFrame>? DecodeFrame(int frameIndex) {
      // Use GetFrameByIndex which returns owned reference directly
      // Pass default transforms (no transformations needed for decoder use)
      return _player.GetFrameByIndex(frameIndex);
    }
  }
}
