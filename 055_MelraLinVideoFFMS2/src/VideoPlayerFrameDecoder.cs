/*
 * Exposes a VideoPlayerFFMS2 as an IFrameDecoder by forwarding frame count, frame duration and
 * index-based decoding to it.
 */
using System;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Playback;
using MelraLin.Video.Playback;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.FFMS2;

/// <summary>
/// Adapts a ready-to-use VideoPlayerFFMS2 instance to IFrameDecoder.
/// </summary>
public sealed class VideoPlayerFrameDecoder : IFrameDecoder
{
    private readonly VideoPlayerFFMS2 _player;

    public VideoPlayerFrameDecoder(VideoPlayerFFMS2 player)
    {
        _player = player ?? throw new ArgumentNullException(nameof(player));
    }

    public int FrameCount => _player.FrameCount;
    public TimeSpan FrameDuration => _player.FrameDuration;

    /// <summary>
    /// Decodes with default player transforms, so only the metadata rotation and any deinterlacing
    /// apply; throws if the player was not loaded.
    /// </summary>
    public Ref<IVideoFrame>? DecodeFrame(int frameIndex)
    {
        return _player.GetFrameByIndex(frameIndex);
    }
}
