/*
 * Builds VideoCaptureFileEncoder objects from gathered frames, passing each one the encoding
 * settings model and the frames-encoder factory given at construction. Create consumes the
 * caller's frame reference and hands the encoder a share of its own.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities.Ref;
using MelraLin.Video.Encoding;
using MelraLin.Video.Filtering.DirectX;
using ReactiveUI;

namespace MelraLin.Collect.Video.Capture;

/// <summary>
/// Creates the <see cref="VideoCaptureFileEncoder"/> objects.
/// </summary>
public sealed class VideoCaptureFileEncoderFactory
{
    private readonly IVideoEncodingSettingsModel _videoEncodingSettingsModel;

    private readonly VideoFramesEncoderFactory _videoFramesEncoderFactory;

    public VideoCaptureFileEncoderFactory(IVideoEncodingSettingsModel videoEncodingSettingsModel, VideoFramesEncoderFactory videoFramesEncoderFactory)
    {
        _videoEncodingSettingsModel = videoEncodingSettingsModel;
        _videoFramesEncoderFactory = videoFramesEncoderFactory;
    }

    public VideoCaptureFileEncoder Create(Ref<IVideoFramesForInterval> videoFramesForInterval, VideoSource videoSource, IVideoFilterProcessingStateModel? videoFilterProcessingStateModel = null)
    {
        // The passed reference is disposed when Create returns, so callers give it up. The encoder
        // gets a separate share, taken before that disposal.
        using var vf = videoFramesForInterval;
        return new VideoCaptureFileEncoder(
            videoFramesForInterval.Share(),
            videoSource,
            _videoEncodingSettingsModel,
            _videoFramesEncoderFactory,
            videoFilterProcessingStateModel
            );
    }
}
