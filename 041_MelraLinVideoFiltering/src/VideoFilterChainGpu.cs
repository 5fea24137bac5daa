/*
 * Runs video frames through a Direct3D 11 effects renderer and copies each rendered texture back
 * out as a new frame. Configure must run before Push: it may install a decoder for compressed
 * input, configures the renderer and builds or reuses the copy-back stage for the requested output
 * formats. Push decodes when needed, renders each frame with the configured transforms and queues
 * the copied frames, which TryReceive hands out one at a time in order. The chain owns its device,
 * pools and contexts and releases them in dependency order on Dispose.
 */
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Utils.Types;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.Core.Filtering;
using MelraLin.Video.FFmpeg.Encoder;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using TelnoRen.Utilities.Ref;
using MotionCatalyst.Logging;
using Device = SharpDX.Direct3D11.Device;
using Rational = MelraLin.Utils.Types.Rational;

namespace MelraLin.Video.Filtering;

/// <summary>
/// NOTE: This class it not supporting multithreading
/// </summary>
public sealed partial class VideoFilterChainGpu : IVideoFilterChain
{
    /// <summary>
    /// Set by Configure through VideoFilterChain.CheckAndCreateDecoderIfNeeded; while set, Push
    /// decodes input before rendering.
    /// </summary>
    private IVideoStreamDecoder? _decoder;
    /// <summary>
    /// Owned by the chain and disposed last, after every object that depends on it.
    /// </summary>
    private readonly Ref<DeviceWithPools> _deviceWithPools;
    /// <summary>
    /// Its reference counter holds a share of _deviceWithPools, so the pools stay referenced until
    /// this ref is disposed.
    /// </summary>
    private readonly Ref<Device> _device;
    /// <summary>
    /// Deferred context created from the device and owned here; the renderer gets a share of it.
    /// </summary>
    private readonly Ref<DeviceContext> _deviceContext;
    /// <summary>
    /// Context the copy-back stage copies rendered textures on.
    /// </summary>
    private readonly DeviceContext _immediateContext;
    private readonly DeviceDebug? _deviceDebug;

    private readonly VideoEffectsRendererGpu _effectsRendererGpu;

    private readonly FilteringDebugSettings _filteringDebugSettings;

    /// <summary>
    /// Created in Configure and replaced when the output formats or the renderer output change; the
    /// render callback in PushInternal needs it set.
    /// </summary>
    private IGpuCopyBack? _gpuCopyBack;
    /// <summary>
    /// Configured transforms; they supply the geometry filters that per-frame transforms cannot
    /// change.
    /// </summary>
    private ImageProcessingTransforms? _transforms;

    /// <summary>
    /// Whether the processing chain applies a color correction matrix.
    /// Used by callers to determine whether colors are display-ready
    /// (no ICC profile application needed).
    /// </summary>
    public bool AppliesColorCorrectionMatrix =>
        _transforms?.ColorCorrectionMatrixFilter is not null;
    private readonly IShaderCompiler _shaderCompiler;
    private readonly IVideoFilterProcessingStateModel? _videoFilterProcessingStateModel;
    private bool _isDisposed;

    /// <summary>
    /// Releases in dependency order: queued frames, decoder, copy-back and renderer first, then the
    /// context and debug object, then the device, and the pools last because the device ref holds a
    /// share of them.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // Set before releasing, so a second call returns at once.
        _isDisposed = true;
        // Frames rendered but never received are owned by the chain.
        while (_outFrames.Count > 0)
        {
            _outFrames.RemoveFromFront().Dispose();
        }

        _decoder?.Dispose();
        _gpuCopyBack?.Dispose();
        _effectsRendererGpu.Dispose();
        _deviceContext.Dispose();
        _deviceDebug?.Dispose();
        _device.Dispose();
        _deviceWithPools.Dispose();
    }

    /// <summary>
    /// Creates its own device with pools and passes it to the main constructor, which takes
    /// ownership.
    /// </summary>
    internal VideoFilterChainGpu(bool scaleToRemoveNonSquarePixels,
        IShaderCompiler shaderCompiler,
        IVideoFilterProcessingStateModel? videoFilterProcessingStateModel,
        DriverType driverType = DriverType.Hardware,
        FilteringDebugSettings filteringDebugSettings = default,
        Adapter? adapter = null)
        : this(CreateDeviceWithPools(driverType, filteringDebugSettings, adapter), scaleToRemoveNonSquarePixels, shaderCompiler, videoFilterProcessingStateModel, filteringDebugSettings) { }

    /// <summary>
    /// Filled by the render callback in PushInternal and drained front first by TryReceive.
    /// </summary>
    private readonly Nito.Collections.Deque<Ref<IVideoFrame>> _outFrames = [];

    /// <summary>
    /// Takes ownership of deviceWithPools: if construction fails it is disposed here along with
    /// everything built so far, so the caller must not dispose it after a throw.
    /// </summary>
    public VideoFilterChainGpu(Ref<DeviceWithPools> deviceWithPools,
        bool scaleToRemoveNonSquarePixels,
        IShaderCompiler shaderCompiler,
        IVideoFilterProcessingStateModel? videoFilterProcessingStateModel,
        FilteringDebugSettings filteringDebugSettings = default)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(shaderCompiler);
            _shaderCompiler = shaderCompiler;
            _videoFilterProcessingStateModel = videoFilterProcessingStateModel;
            _filteringDebugSettings = filteringDebugSettings;

            _deviceWithPools = deviceWithPools;
            // Wraps the existing device from the pools rather than creating one; the counter keeps
            // a share of the pools while this ref lives.
            _device = new Ref<Device>(_deviceWithPools.Value.Device, new DependencyOnlyReferenceCounter<DeviceWithPools>(_deviceWithPools.Share()), false);
            _immediateContext = _device.Value.ImmediateContext;

            // The live-object report runs once, at construction.
            if (filteringDebugSettings.EnableDxDebug)
            {
                _deviceDebug = new DeviceDebug(_device.Value);
                if (filteringDebugSettings.EnableDxReportLiveObjects)
                {
                    _deviceDebug.ReportLiveDeviceObjects(ReportingLevel.Detail);
                }
            }

            // These are process-wide SharpDX settings; turning off thread-static tracking puts
            // objects from all threads in one tracker.
            if (filteringDebugSettings.EnableSharpDxLeakDetection)
            {
                SharpDX.Configuration.EnableObjectTracking = true;
                SharpDX.Configuration.UseThreadStaticObjectTracking = false;
                // SharpDX 4.0.1 has no leak-warning callback (ComObject.LogMemoryLeakWarning came with 4.2);
                // the tracked objects are listed by SharpDX.Diagnostics.ObjectTracker.
            }

            // Deferred context, separate from the immediate one used for copy-back.
            _deviceContext = new DeviceContext(_device.Value).Own();

            // Share before constructing the renderer; if its ctor throws,
            // the shares are disposed here.
            var deviceShareForRenderer = _device.Share();
            var contextShareForRenderer = _deviceContext.Share();
            try
            {
                _effectsRendererGpu = new VideoEffectsRendererGpu(
                    deviceShareForRenderer,
                    contextShareForRenderer,
                    scaleToRemoveNonSquarePixels,
                    Format.B8G8R8A8_UNorm,
                    shaderCompiler);
            }
            catch
            {
                contextShareForRenderer.Dispose();
                deviceShareForRenderer.Dispose();
                throw;
            }
        }
        catch
        {
            // Undoes everything built so far, including the caller's pools, before rethrowing.
            _deviceContext.Dispose();
            _deviceDebug?.Dispose();
            _device.Dispose();
            deviceWithPools.Dispose();
            throw;
        }
    }
    
    /// <summary>
    /// Creates a device with BGRA support, plus the debug layer when DX debugging is on, together
    /// with its pools.
    /// </summary>
    public static Ref<DeviceWithPools> CreateDeviceWithPools(
            DriverType driverType = DriverType.Hardware,
            FilteringDebugSettings filteringDebugSettings = default,
            
            Adapter? adapter = null)
    {
        // BgraSupport lets the device back B8G8R8A8 surfaces, the format the renderer outputs.
        var creationFlags =
            DeviceCreationFlags
                .BgraSupport;
        
        if (filteringDebugSettings.EnableDxDebug)
            creationFlags |= DeviceCreationFlags.Debug;

        return DeviceFactory.CreateWithPools(driverType, creationFlags, adapter: adapter);
    }

    /// <summary>
    /// Null until Configure has built the copy-back stage.
    /// </summary>
    public ImageMediaType? OutputMediaType => _gpuCopyBack?.OutputMediaType;

    public Device InputDevice => _device.Value;


    /// <summary>
    /// Output time stamps follow the renderer's time base, not the input's.
    /// </summary>
    public Rational OutputTimeBase => VideoEffectsRendererGpu.OutputTimeBase;

    /// <summary>
    /// Both counters read zero before Configure.
    /// </summary>
    public int CopyBackPoolInFlight => _gpuCopyBack?.PoolInFlight ?? 0;
    public int CopyBackPoolTotalCreated => _gpuCopyBack?.PoolTotalCreated ?? 0;

    /// <summary>Packet-specific reject reasons from the nested decoder; null when there is no such decoder.</summary>
    public string? DescribeDecoderRejects() => (_decoder as VideoStreamDecoder)?.DescribeRejectedMjpegInput();

    /// <summary>
    /// Takes ownership of inputFrame and disposes it on return. With a decoder, the frame is sent
    /// as a share and every decoded frame is rendered stamped with the input's start time;
    /// otherwise the frame is rendered directly. Rendered frames wait in the queue for TryReceive.
    /// </summary>
    public void Push(Ref<IVideoFrame> inputFrame)
    {
        using var _ = inputFrame;
        if (_decoder is not null)
        {
            var timeStamp = inputFrame.Value.MediaTimeStart;
            _decoder.SendFrame(inputFrame.Share());

            // Stops at the first result other than Success, so all frames the decoder has ready
            // for this input are rendered now.
            while (_decoder.ReceiveVideoFrame(out var outFrameRef, timeOverride: timeStamp) ==
                   FFEncoderCodecContext.ReceivePacketResultEnum.Success)
            {
                using var __ = outFrameRef;
                PushInternal(outFrameRef.Value.Value);
            }
        }
        else
        {
            PushInternal(inputFrame.Value);
        }
    }

    /// <summary>
    /// Returns a share the caller must dispose, or null when TryShare fails.
    /// </summary>
    public Ref<Device>? TryGetDevice() =>
        _device.TryShare(out var deviceRef)
            ? deviceRef
            : null;

    public Ref<DeviceContext>? TryGetDeviceContext() =>
        _deviceContext.TryShare(out var deviceContextRef)
            ? deviceContextRef
            : null;

    /// <summary>
    /// Pops at most one frame, oldest first, since the loop body returns on its first pass; the
    /// caller owns the returned ref.
    /// </summary>
    public bool TryReceive([System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out Ref<IVideoFrame>? outFrameRef)
    {
        while (_outFrames.Count > 0)
        {
            var videoFrame = _outFrames.RemoveFromFront();
            outFrameRef = videoFrame;
            return true;
        }

        outFrameRef = default;
        return false;
    }

    /// <summary>
    /// May be called again to reconfigure, and always returns true; the decoder step can replace
    /// inputMediaType with the decoded format, which is what the renderer then receives.
    /// </summary>
    public bool Configure(ImageMediaType inputMediaType, ImageProcessingTransforms inputTransforms, params ImageFormat[] outputFormats)
    {
        VideoFilterChain.CheckAndCreateDecoderIfNeeded(ref _decoder, inputMediaType, out inputMediaType);
        _transforms = inputTransforms;
        _effectsRendererGpu.Configure(inputTransforms, inputMediaType, _videoFilterProcessingStateModel);

        // Reuses the copy-back stage only when its output format is one of outputFormats and its
        // input equals the renderer's new output; a first call, with no stage yet, always builds
        // one.
        if (_gpuCopyBack is null ||
            !outputFormats.Any(f => f.Equals(_gpuCopyBack.OutputMediaType.ImageFormat)) ||
            !_gpuCopyBack.InputMediaType.Equals(_effectsRendererGpu!.OutputMediaType)
           )
        {
            Log.Video.Info($"Old {_gpuCopyBack?.InputMediaType} , New {_effectsRendererGpu.OutputMediaType}");
            _gpuCopyBack?.Dispose();
            // The new stage gets its own share of the pools, and color differences are ignored
            // when matching formats.
            _gpuCopyBack = GpuCopyBackFactory.Create(_deviceWithPools.Share(), _effectsRendererGpu.OutputMediaType, outputFormats,
                inputTransforms, VideoFormatComparer.IgnoreColorComparer, _shaderCompiler);
        }
        return true;
    }

    /// <summary>
    /// Does nothing before Configure.
    /// </summary>
    public void ConfigureTexturePoolCapacity(int capacity)
    {
        _gpuCopyBack?.ConfigurePoolCapacity(capacity);
    }

    /// <summary>
    /// Renders one frame and queues a copied frame for each texture the renderer hands back.
    /// </summary>
    private void PushInternal(IVideoFrame inputFrame)
    {
        TimeSpan timeStampStart = inputFrame.MediaTimeStart;
        TimeSpan timeStampEnd = inputFrame.MediaTimeEnd;

        var inputFrameImageProcessingTransforms = inputFrame.ProcessingTransforms;
        // A frame with its own transforms keeps them except crop, resize, rotate and warp, which
        // come from Configure; a frame without transforms uses the configured ones whole.
        var imageProcessingTransforms = inputFrameImageProcessingTransforms is not null
            ? inputFrameImageProcessingTransforms with
            {
                //Many encoding settings are determined at start and can't be changed during runtime
                CropFilter = _transforms?.CropFilter,
                ResizeFilter = _transforms?.ResizeFilter,
                RotateFilter = _transforms?.RotateFilter,
                WarpAffineTransformFilter = _transforms?.WarpAffineTransformFilter
            }
            : _transforms;
        // The renderer gets its own share of the image, so the caller's frame can be released
        // independently.
        _effectsRendererGpu!.RenderMultipleWithTemporalContext(
            inputFrame.ShareImage(), timeStampStart, timeStampEnd, null, null, inputFrame.Interlaced, imageFilterTransforms: imageProcessingTransforms, null,
            (outTex, outTimeStart, outTimeEnd) =>
            {
                // Copies on the immediate context; each output keeps the renderer's time stamps
                // and is owned by the queue until received.
                var copiedRef = _gpuCopyBack!.Copy(_immediateContext, outTex);
                var outputRef = new VideoFrame(copiedRef, outTimeStart, outTimeEnd);
                var outputFrameRef = outputRef.Own<IVideoFrame>();
                _outFrames.AddToBack(outputFrameRef);
            }, flush: false);
    }
}
