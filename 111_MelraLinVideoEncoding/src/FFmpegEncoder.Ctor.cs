using System.Globalization;
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Encoding;
using MelraLin.Video.FFmpeg.Encoder;
using MelraLin.Video.FFmpeg.Encoder.Profiles;
using MelraLin.Video.Filtering;
using SharpDX.DXGI;

namespace MelraLin.Video.Encoding;

public sealed partial class FFmpegEncoder {

    /// <summary>
    /// Opens <paramref name="dstFile"/> with a video stream for the filter chain's output (and an audio stream when
    /// <paramref name="audioMediaType"/> is given) and writes the header. The GPU binding follows
    /// <see cref="SelectHardwareContext"/>: the filter chain's own D3D11 device when its frames stay on the GPU; for an
    /// NVENC/AMF codec with an <paramref name="adapter"/>, a device context bound to that adapter (NVENC: the CUDA device
    /// of the adapter, else its gpu option, else a D3D11 device of its own on the adapter); otherwise none.
    /// Frames handed in later must match <paramref name="imageMediaType"/>.
    /// </summary>
    internal unsafe FFmpegEncoder(
        IVideoFilterChain videoFilterChain,
        ImageMediaType imageMediaType,
        AVRational videoTimeBase,
        AudioMediaType? audioMediaType,
        AVRational audioTimeBase,
        FileInfo dstFile,
        FFEncoderOptions encoderOptions,
        VideoFileContainerFormat fileContainerFormat,
        CancellationToken ct,
        Adapter? adapter = null) {
        ArgumentNullException.ThrowIfNull(videoFilterChain);
        ArgumentNullException.ThrowIfNull(imageMediaType);
        ArgumentNullException.ThrowIfNull(dstFile);
        ArgumentNullException.ThrowIfNull(encoderOptions);

        _videoFilterChain = videoFilterChain;
        _imageMediaType = imageMediaType;
        _audioMediaType = audioMediaType;
        _dstFile = dstFile;
        _ct = ct;
        _syncRoot = new Lock();
        _hwDeviceCtxType = AVHWDeviceType.AV_HWDEVICE_TYPE_NONE;
        _sessionKind = EncoderSessionKind.None;

        var outputMediaType = videoFilterChain.OutputMediaType
                              ?? throw new ArgumentException("The filter chain has no output media type yet", nameof(videoFilterChain));

        _encoder = new FFEncoder(dstFile, fileContainerFormat);
        try {
            Dictionary<string, string>? extraCodecParameters = null;
            switch (SelectHardwareContext(videoFilterChain, encoderOptions, adapter is not null)) {
                case HardwareContextKind.SharedFilterChainDevice: {
                    var gpuChain = (VideoFilterChainGpu)videoFilterChain;
                    _dxDevice = gpuChain.TryGetDevice() ?? throw new ObjectDisposedException(nameof(VideoFilterChainGpu));
                    _dxDeviceContext = gpuChain.TryGetDeviceContext();
                    _hwDeviceCtxRef = ConfigureHwDeviceContext(_dxDevice.Value.Value, _dxDeviceContext?.Value);
                    _hwFrameCtxRef = ConfigureHwFrameContext(outputMediaType, _hwDeviceCtxRef);
                    _hwDeviceCtxType = AVHWDeviceType.AV_HWDEVICE_TYPE_D3D11VA;
                    _sessionKind = EncoderSessionKind.Direct3D11;
                    break;
                }
                case HardwareContextKind.OwnedAdapterDevice: {
                    if (HardwareEncoderCodecs.IsNvenc(encoderOptions.VideoAvCodecName)) {
                        AVBufferRef* cudaDeviceCtxRef = null;
                        _sessionKind = OpenNvencSession(adapter!, &cudaDeviceCtxRef, out int? gpuOrdinal);
                        if (cudaDeviceCtxRef is not null) {
                            _hwDeviceCtxRef = cudaDeviceCtxRef;
                            _hwDeviceCtxType = AVHWDeviceType.AV_HWDEVICE_TYPE_CUDA;
                            break;
                        }

                        if (gpuOrdinal is { } ordinal) {
                            extraCodecParameters = new Dictionary<string, string> { ["gpu"] = ordinal.ToString(CultureInfo.InvariantCulture) };
                            break;
                        }
                    }
                    else {
                        _sessionKind = EncoderSessionKind.Direct3D11;
                    }

                    // AMF, and NVENC on an adapter with no CUDA device: a D3D11 device of this encoder's own on the adapter.
                    _ownedDxDevice = CreateHardwareEncoderDevice(adapter!);
                    _hwDeviceCtxRef = ConfigureHwDeviceContext(_ownedDxDevice.Value.Value, null);
                    _hwDeviceCtxType = AVHWDeviceType.AV_HWDEVICE_TYPE_D3D11VA;
                    break;
                }
            }

            _encoderVideoStream = _hwFrameCtxRef is null && _hwDeviceCtxRef is null && extraCodecParameters is null
                ? _encoder.AddVideoStream(outputMediaType, videoTimeBase, encoderOptions)
                : _encoder.AddVideoStream(outputMediaType, videoTimeBase, encoderOptions, _hwFrameCtxRef, _hwDeviceCtxRef, extraCodecParameters);

            if (audioMediaType is not null) {
                _encodeAudioStream = _encoder.AddAudioStream(audioMediaType, audioTimeBase, encoderOptions);
            }

            _encodingScope = _encoder.StartEncoding();
        }
        catch (Exception ex) {
            // Nothing is left half-open: the streams hold their own context references, so these can all go.
            ffmpeg.av_buffer_unref(ref _hwFrameCtxRef);
            ffmpeg.av_buffer_unref(ref _hwDeviceCtxRef);
            _encoder.Dispose();
            _dxDeviceContext?.Dispose();
            _dxDevice?.Dispose();
            _ownedDxDevice?.Dispose();
            EncoderSessionKindMarker.MarkEncoderSessionKind(ex, _sessionKind);
            throw;
        }
    }
}
