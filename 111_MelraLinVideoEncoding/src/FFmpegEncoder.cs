using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Encoding;
using MelraLin.Video.Core.GPU;
using MelraLin.Video.Filtering;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.FFmpeg.Encoder;
using MelraLin.Video.FFmpeg.Encoder.Profiles;
using MelraLin.Video.FFmpeg.Interop;
using MelraLin.Video.FFmpeg.Utils;
using MotionCatalyst.Logging;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Utilities.Ref;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Globalization;
using System.Runtime.ExceptionServices;

namespace MelraLin.Video.Encoding;

public sealed partial class FFmpegEncoder : IVideoEncoder, IDisposable {

    /// <summary>
    /// One tick is 1/10,000,000 s, the same unit as TimeSpan.Ticks, so video pts can be taken from
    /// TimeSpan values unconverted.
    /// </summary>
    public static readonly AVRational FrameTimeBaseTicks = new() { num = 1, den = 10_000_000 };

    private readonly AudioMediaType _audioMediaType;
    private readonly CancellationToken _ct;
    private readonly FileInfo _dstFile;

    private readonly IFFStreamEncode _encodeAudioStream;
    private readonly FFEncoder _encoder;
    private readonly IFFStreamEncode _encoderVideoStream;
    private readonly IDisposable _encodingScope;
    private readonly IVideoFilterChain _videoFilterChain;

    private readonly Lock _syncRoot;

    private readonly ImageMediaType _imageMediaType;

    /// <summary>
    /// AVBufferRef to AVHWFramesContext, which describes the pool of hardware frames.
    /// AVFrames going into the encoder have their <see cref="AVFrame.hw_frames_ctx"/>
    /// set to full reference to this field. (It also contains format, width, height fields as well.)
    /// </summary>
    private unsafe AVBufferRef* _hwFrameCtxRef;
    /// <summary>
    /// AVBufferRef to AVHWDeviceContext, which describes the properties of the GPU
    /// device or hardware accelerator (e.g., shared Direct3D 11 device). It's
    /// used to initialize a <see cref="_hwFrameCtxRef"/>.
    /// </summary>
    private unsafe AVBufferRef* _hwDeviceCtxRef;
    /// <summary>
    /// The FFmpeg hardware device type of the <see cref="_hwDeviceCtxRef"/> device context.
    /// </summary>
    private readonly AVHWDeviceType _hwDeviceCtxType;
    /// <summary>
    /// Which GPU binding the encoder session uses, fixed once at construction.
    /// See <see cref="EncoderSessionKindMarker"/>.
    /// </summary>
    private readonly EncoderSessionKind _sessionKind;
    private readonly Ref<SharpDX.Direct3D11.Device>? _dxDevice;
    private readonly Ref<SharpDX.Direct3D11.DeviceContext>? _dxDeviceContext;
    /// <summary>
    /// A device created specifically for this encoder. Disposed with the encoder; null when
    /// the encoder created none.
    /// </summary>
    private readonly Ref<SharpDX.Direct3D11.Device>? _ownedDxDevice;

    public int NumEncodedAudioFrames { get; private set; }
    public int NumEncodedVideoFrames { get; private set; }

    /// <summary>
    /// Builds a pool description for D3D11 frames with BGRA contents at the image size, bound to
    /// the given device context.
    /// </summary>
    private static unsafe AVBufferRef* ConfigureHwFrameContext(
       ImageMediaType mediaType,
       AVBufferRef* deviceCtxRef) {


        AVBufferRef* hwFrameCtxRef = ffmpeg.av_hwframe_ctx_alloc(deviceCtxRef);
        // data points to the AVHWFramesContext that was just allocated; its fields must be set
        // before init.
        AVHWFramesContext* hwFrameCtx = (AVHWFramesContext*)hwFrameCtxRef->data;
        hwFrameCtx->format = AVPixelFormat.AV_PIX_FMT_D3D11;
        hwFrameCtx->sw_format = AVPixelFormat.AV_PIX_FMT_BGRA;
        hwFrameCtx->width = mediaType.Size.Width;
        hwFrameCtx->height = mediaType.Size.Height;
        // No frames are preallocated for the pool.
        hwFrameCtx->initial_pool_size = 0;

        int err = ffmpeg.av_hwframe_ctx_init(hwFrameCtxRef);
        if (err < 0) {
            // The allocated frame context is released before throwing, so a failed init leaks
            // nothing.
            ffmpeg.av_buffer_unref(ref hwFrameCtxRef);
            err.ThrowExceptionForErr("av_hwframe_ctx_init");
        }
        return hwFrameCtxRef;
    }

    /// <summary>
    /// Creates a Direct3D 11 device with BGRA support on the given adapter, for an encoder
    /// that has no filter-chain device to reuse.
    /// </summary>
    internal static Ref<SharpDX.Direct3D11.Device> CreateHardwareEncoderDevice(SharpDX.DXGI.Adapter adapter) {
        ArgumentNullException.ThrowIfNull(adapter);

        return DeviceFactory.CreateNativeD3D11(
            DeviceCreationFlags.BgraSupport,
            adapter);
    }

    /// <summary>
    /// Binds NVENC to the given adapter instead of letting it pick its own D3D11 device.
    /// <para>
    /// A CUDA device whose LUID matches the adapter is opened first with its primary context,
    /// then with a context of its own. When neither opens, its ordinal is handed back for the
    /// gpu option and no hardware device context is created.
    /// </para>
    /// <para>
    /// When no CUDA device matches the adapter, the session binds to it with a D3D11
    /// hardware device context instead.
    /// </para>
    /// </summary>
    private static unsafe EncoderSessionKind OpenNvencSession(
        SharpDX.DXGI.Adapter adapter,
        AVBufferRef** deviceCtxRef,
        out int? gpuOrdinal) {

        ArgumentNullException.ThrowIfNull(adapter);

        *deviceCtxRef = null;
        gpuOrdinal = null;

        // The trimmed description is used only in log messages.
        string adapterName = adapter.Description.Description.Trim();

        // A null result means no CUDA device has the adapter's LUID.
        int? ordinal = CudaAdapterLocator.FindOrdinalForAdapterLuid(adapter.Description.Luid);

        // Without a CUDA match, no device context is created here, and the session falls back to a
        // shared D3D11 device.
        if (ordinal is null) {
            Log.Video.Warn($"No CUDA device matches adapter '{adapterName}', binding nvenc to it with a D3D11 hw_device_ctx instead (DESKTOP-13090)");
            return EncoderSessionKind.Direct3D11NoCudaDevice;
        }

        // The primary context is tried first. The device's own context is the second choice, and
        // the gpu option is used only when both fail.
        AVBufferRef* cudaDeviceCtxRef = TryCreateCudaDeviceContext(ordinal.Value, usePrimaryContext: true, adapterName);
        if (cudaDeviceCtxRef is not null) {
            *deviceCtxRef = cudaDeviceCtxRef;
            Log.Video.Info($"Bound nvenc to adapter '{adapterName}' via hw_device_ctx on CUDA device {ordinal.Value}, primary context (CPU-input path)");

            return EncoderSessionKind.CudaPrimaryContext;
        }

        cudaDeviceCtxRef = TryCreateCudaDeviceContext(ordinal.Value, usePrimaryContext: false, adapterName);
        if (cudaDeviceCtxRef is not null) {
            *deviceCtxRef = cudaDeviceCtxRef;
            Log.Video.Info($"Bound nvenc to adapter '{adapterName}' via hw_device_ctx on CUDA device {ordinal.Value}, own context (CPU-input path)");

            return EncoderSessionKind.CudaOwnContext;
        }

        // Here deviceCtxRef stays null and only the ordinal selects the GPU.
        gpuOrdinal = ordinal.Value;
        Log.Video.Info($"Bound nvenc to adapter '{adapterName}' with the gpu option on CUDA device {ordinal.Value}, no hw_device_ctx (CPU-input path)");

        return EncoderSessionKind.NvencGpuOption;
    }

    /// <summary>
    /// Creates a CUDA hardware device context for the given CUDA device ordinal. Returns null
    /// when FFmpeg cannot open the device, so the caller can fall back to the next option
    /// rather than aborting the encode.
    /// </summary>
    private static unsafe AVBufferRef* TryCreateCudaDeviceContext(int ordinal, bool usePrimaryContext, string adapterName) {
        AVDictionary* options = null;
        if (usePrimaryContext) {
            // Retains the device's primary context instead of creating a second one.
            int optionError = ffmpeg.av_dict_set(&options, "primary_ctx", "1", 0);
            optionError.ThrowExceptionForErr("av_dict_set");
        }

        AVBufferRef* cudaDeviceCtxRef = null;
        int err;
        try {
            err = ffmpeg.av_hwdevice_ctx_create(
                &cudaDeviceCtxRef,
                AVHWDeviceType.AV_HWDEVICE_TYPE_CUDA,
                ordinal.ToString(CultureInfo.InvariantCulture),
                options,
                0);
        }
        finally {
            // The dictionary is freed even when av_hwdevice_ctx_create throws.
            ffmpeg.av_dict_free(&options);
        }

        if (err >= 0) {
            return cudaDeviceCtxRef;
        }

        string contextKind = usePrimaryContext ? "primary context" : "own context";
        Log.Video.Warn(
            $"Could not open CUDA device {ordinal} for adapter '{adapterName}' with a {contextKind}: " +
            $"av_hwdevice_ctx_create returned {err}");
        // Returning null lets the caller try the next binding instead of failing the encode.
        return null;
    }

    /// <summary>
    /// The device this encoder owns and is responsible for, or null when no device of its
    /// own was created.
    /// </summary>
    internal SharpDX.Direct3D11.Device? OwnedDevice => _ownedDxDevice?.Value;

    /// <summary>
    /// The FFmpeg hardware device type of the encoder's frame context.
    /// </summary>
    internal AVHWDeviceType HardwareDeviceContextType => _hwDeviceCtxType;

    /// <summary>
    /// Which GPU binding this encoder ended up with.
    /// </summary>
    internal EncoderSessionKind SessionKind => _sessionKind;

    internal enum HardwareContextKind {
        None,
        SharedFilterChainDevice,
        OwnedAdapterDevice,
    }

    /// <summary>
    /// Decides which GPU binding the encoder session is bound from.
    /// <para>
    /// The shared filter-chain device wins whenever the GPU filter chain outputs D3D11 frames
    /// and the encoder accepts them. Otherwise the encoder creates and owns a device only when
    /// an adapter is given and the codec needs an adapter-bound device; all other encoders
    /// stay on <see cref="HardwareContextKind.None"/>.
    /// </para>
    /// </summary>
    internal static HardwareContextKind SelectHardwareContext(
        IVideoFilterChain videoFilterChain,
        FFEncoderOptions encoderOptions,
        bool hasAdapter) {
        ArgumentNullException.ThrowIfNull(videoFilterChain);
        ArgumentNullException.ThrowIfNull(encoderOptions);

        // All three conditions must hold: a GPU chain, D3D11 output, and an encoder that accepts
        // D3D11 input. Otherwise frames would have to leave the GPU.
        if (videoFilterChain is VideoFilterChainGpu
            && videoFilterChain.OutputMediaType is { ImageFormat.PixelFormat: ImagePixelFormatEnum.D3D11 }
            && encoderOptions.AcceptedVideoFormats.Select(v => v.PixelFormat).Contains(ImagePixelFormatEnum.D3D11)) {
            return HardwareContextKind.SharedFilterChainDevice;
        }

        // Joins the caller's adapter only for the codecs whose FFmpeg backend needs a device
        // context to encode through.
        if (hasAdapter && HardwareEncoderCodecs.RequiresAdapterBoundDevice(encoderOptions.VideoAvCodecName)) {
            return HardwareContextKind.OwnedAdapterDevice;
        }

        return HardwareContextKind.None;
    }

    private static unsafe AVBufferRef* ConfigureHwDeviceContext(SharpDX.Direct3D11.Device? dxDevice, SharpDX.Direct3D11.DeviceContext? dxDeviceContext) {

        AVBufferRef* hwDeviceCtxRef = null;
        if (dxDevice is not null) {

            hwDeviceCtxRef = ffmpeg.av_hwdevice_ctx_alloc(AVHWDeviceType.AV_HWDEVICE_TYPE_D3D11VA);
            if (hwDeviceCtxRef is null)
                0.ThrowExceptionForErr("av_hwdevice_ctx_alloc");

            // hwctx is the D3D11VA-specific part, filled in before av_hwdevice_ctx_init.
            AVHWDeviceContext* hwDeviceContext = (AVHWDeviceContext*)hwDeviceCtxRef->data;

            AVD3D11VADeviceContext* d3D11DeviceContext = (AVD3D11VADeviceContext*)hwDeviceContext->hwctx;

            // The hardware device context releases this device when it is freed. The extra
            // reference keeps the caller's own reference balanced.
            System.Runtime.InteropServices.Marshal.AddRef(dxDevice.NativePointer);
            d3D11DeviceContext->device = (ID3D11Device*)dxDevice.NativePointer;

            if (dxDeviceContext is not null) {
                System.Runtime.InteropServices.Marshal.AddRef(dxDeviceContext.NativePointer);
                d3D11DeviceContext->device_context = (ID3D11DeviceContext*)dxDeviceContext.NativePointer;

                // The context's video interface is stored in a second field, and each field is
                // released separately; QueryInterface gives that one its own reference.
                Guid videoContextIid = typeof(SharpDX.Direct3D11.VideoContext).GUID;
                if (System.Runtime.InteropServices.Marshal.QueryInterface(dxDeviceContext.NativePointer, videoContextIid, out IntPtr videoContextPtr) >= 0)
                    d3D11DeviceContext->video_context = (ID3D11VideoContext*)videoContextPtr;
            }

            hwDeviceContext->type = AVHWDeviceType.AV_HWDEVICE_TYPE_D3D11VA;
            int err = ffmpeg.av_hwdevice_ctx_init(hwDeviceCtxRef);
            if (err < 0) {
                // The same applies here: the context is released before the error is raised.
                ffmpeg.av_buffer_unref(ref hwDeviceCtxRef);
                err.ThrowExceptionForErr("av_hwdevice_ctx_init");
            }

            return hwDeviceCtxRef;
        }
        else {
            // With no device given, FFmpeg creates its own D3D11 device.
            ffmpeg.av_hwdevice_ctx_create(&hwDeviceCtxRef, AVHWDeviceType.AV_HWDEVICE_TYPE_D3D11VA, null, null, 0)
                   .ThrowExceptionForErr("av_hwdevice_ctx_create");
        }

        return hwDeviceCtxRef;

    }

    public void Dispose() {
        try {
            DisposeCore();
        }
        catch (Exception ex) {
            // The encoder's GPU-binding kind is fixed, so any failure from shutting it
            // down belongs to that path.
            EncoderSessionKindMarker.MarkEncoderSessionKind(ex, this._sessionKind);
            // A bare rethrow keeps the original stack trace after the session kind is attached.
            throw;
        }
    }

    private unsafe void DisposeCore() {
        using (_syncRoot.EnterScope()) {
            try {
                // The device lock is always taken before the context lock, here and in the encode
                // path. Keeping that order the same in both places stops the two paths from each
                // holding one lock while waiting for the other.
                if (_dxDevice is not null) { Monitor.Enter(_dxDevice.Value.Value); }
                if (_dxDeviceContext is not null) { Monitor.Enter(_dxDeviceContext.Value.Value); }

                Exception? finishError = FinishThenDispose(_encodingScope, _encoder);

                // The frame context was built from the device context, so it is released first.
                ffmpeg.av_buffer_unref(ref this._hwFrameCtxRef);
                ffmpeg.av_buffer_unref(ref this._hwDeviceCtxRef);

                // Surfaced last, after the encoder and device contexts are released,
                // so a session that reports an error still cleans up underneath it.
                if (finishError is not null) { ExceptionDispatchInfo.Throw(finishError); }
            }
            finally {
                // Released in the reverse order of acquisition.
                if (_dxDeviceContext is not null) { Monitor.Exit(_dxDeviceContext.Value.Value); }
                if (_dxDevice is not null) { Monitor.Exit(_dxDevice.Value.Value); }

                // This runs even when finishing threw, so the devices are always released.
                _dxDeviceContext?.Dispose();
                _dxDevice?.Dispose();
                _ownedDxDevice?.Dispose();

                // The file is deleted only for a cancelled recording. A failed delete is logged
                // rather than thrown, so that dispose can still complete.
                if (_ct.IsCancellationRequested) {
                    try {
                        _dstFile.Delete();
                    }
                    catch (Exception ex) {
                        Log.Video.Warn(ex, $"Unable to delete file: {_dstFile}");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Finishes an encoding session by disposing its scope, then releases the encoder.
    /// <para>
    /// The encoder is disposed even when finishing fails. A failure finishing takes
    /// precedence and is returned to the caller; a failure closing the encoder afterwards
    /// is then only logged. When finishing succeeds, a failure closing the encoder is
    /// not swallowed.
    /// </para>
    /// </summary>
    internal static Exception? FinishThenDispose(IDisposable encodingScope, IDisposable encoder) {
        // The scope is disposed before the encoder because finishing the session still needs the
        // encoder open.
        Exception? finishError = null;
        try {
            encodingScope.Dispose();
        }
        catch (Exception ex) {
            finishError = ex;
        }

        try {
            encoder.Dispose();
        }
        catch (Exception ex) when (finishError is not null) {
            Log.Video.Warn(ex, "Finishing the encode failed, and closing the encoder afterwards failed too");
        }

        return finishError;
    }

    public unsafe void EncodeAudioSamples(IAudioFrame audioFrame, TimeSpan timeOffset, IProgress<int>? progress = null) {
        ArgumentNullException.ThrowIfNull(audioFrame);

        // A frame with no samples is rejected before any FFmpeg frame is built.
        if (audioFrame.FrameSize <= 0) {
            throw new ArgumentException("AudioFrame.FrameSize must be > 0").AddData(audioFrame);
        }

        using (this._syncRoot.EnterScope()) {
            using AVFrameWrapper avFrameWrap = new AVFrameWrapper(audioFrame);

            TimeSpan updatedPts = audioFrame.MediaTimeStart + timeOffset;
            // Audio is written in AV_TIME_BASE_Q, which is microseconds, so the pts must use the
            // same unit. For example, a start of 1.5 s plus an offset of 0.25 s gives a pts of
            // 1_750_000.
            avFrameWrap.AVFrame->pts = (long)(updatedPts.TotalSeconds * 1_000_000);

            _encodeAudioStream.EncodeAndWriteNewFrame(avFrameWrap.AVFrame, libavutil.AV_TIME_BASE_Q);

            progress?.Report(NumEncodedAudioFrames++);
        }
    }

    public void EncodeVideoFrame(Ref<IVideoFrame> videoFrame, TimeSpan timeOffset, IProgress<int>? progress = null) {
        using Ref<IVideoFrame> inputFrame = videoFrame; // ensures videoFrame is disposed at end

        try {
            // Only EncodeVideoFrame attaches the session kind, so errors from filtering and
            // encoding are tagged with the GPU binding.
            FilterAndEncodeFrameAsync(videoFrame.Share(), timeOffset, progress);
        }
        catch (Exception ex) {
            EncoderSessionKindMarker.MarkEncoderSessionKind(ex, this.SessionKind);
            throw;
        }
    }

    private unsafe void FilterAndEncodeFrameAsync(
        Ref<IVideoFrame> inputFrame,
        TimeSpan timeOffset,
        IProgress<int>? progress = null) {

        using Ref<IVideoFrame> inputFrameRef = inputFrame; // ensures inputFrame is disposed at end

        Ref<IVideoFrame>? filteredFrameRef = default;

        // These checks run before the lock is taken. If one throws, the using above still releases
        // the input frame.
        if (inputFrame.Value.MediaType.ImageFormat != _imageMediaType.ImageFormat) {
            throw new ArgumentException("All video frames must be the same VideoFormat", nameof(inputFrame))
                .AddData(inputFrame.Value.MediaType)
                .AddData(_imageMediaType);
        }

        if (inputFrame.Value.MediaType.Size != _imageMediaType.Size) {
            throw new ArgumentException("All video frames must be the same Size", nameof(inputFrame))
                .AddData(inputFrame.Value.MediaType)
                .AddData(_imageMediaType);
        }

        if (!inputFrame.Value.MediaType.PixelAR.Equals(_imageMediaType.PixelAR)) {
            throw new ArgumentException("All video frames must have same PixelAR", nameof(inputFrame))
                .AddData(inputFrame.Value.MediaType)
                .AddData(_imageMediaType);
        }

        using (this._syncRoot.EnterScope()) {
            // One pushed frame can yield zero or several filtered frames, so everything that is
            // available is drained.
            _videoFilterChain.Push(inputFrame.Share());

            while (_videoFilterChain.TryReceive(out filteredFrameRef)) // while there are available filtered video frames
            {
                Ref<IVideoFrame> filteredFrame = filteredFrameRef.Value;

                using AVFrameWrapper filtedAVFrame = new AVFrameWrapper(
                    filteredFrame);

                if (this._hwFrameCtxRef is not null) {
                    // Each frame takes its own reference to the pool context rather than borrowing
                    // the encoder's.
                    filtedAVFrame.AVFrame->hw_frames_ctx = ffmpeg.av_buffer_ref(this._hwFrameCtxRef);
                }

                TimeSpan updatedPts = filteredFrame.Value.MediaTimeStart + timeOffset;
                // TimeSpan ticks are 100 ns, which matches FrameTimeBaseTicks. For example, 1.5 s
                // gives a pts of 15_000_000. If either the unit or the time base changed on its
                // own, frames would be stamped at the wrong times.
                filtedAVFrame.AVFrame->pts = updatedPts.Ticks;


                try {
                    // The device locks are held only around the encoder call, which shares the
                    // D3D11 device with the filter chain.
                    if (_dxDevice is not null) { Monitor.Enter(_dxDevice.Value.Value); }
                    if (_dxDeviceContext is not null) { Monitor.Enter(_dxDeviceContext.Value.Value); }
                    _encoderVideoStream.EncodeAndWriteNewFrame(filtedAVFrame.AVFrame, FrameTimeBaseTicks);
                } finally {
                    if (_dxDeviceContext is not null) { Monitor.Exit(_dxDeviceContext.Value.Value); }
                    if (_dxDevice is not null) { Monitor.Exit(_dxDevice.Value.Value); }
                }

                NumEncodedVideoFrames++;

                progress?.Report(NumEncodedVideoFrames);
            }
        }
    }
}
