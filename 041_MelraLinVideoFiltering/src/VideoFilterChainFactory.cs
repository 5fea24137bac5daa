/*
 * Builds video filter chains, choosing a DirectX GPU chain or a CPU chain from the configured
 * mode, a GPU blacklist check and a series of fallbacks. Create first demotes GPU to CPU for a
 * refused adapter unless the driver is WARP, then tries the GPU chain on the given adapter. A
 * failure on a chosen adapter is retried once on the default adapter when the encoder asks for no
 * vendor. A failure with no adapter falls back to the CPU chain if allowed. Packed Bayer input is
 * rejected with NotSupportedException instead of falling back.
 */
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Encoding;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.Core.Filtering;
using MelraLin.Video.Core.GPU;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.Utilities;
using SharpDX.Direct2D1;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Sentry;
using TelnoRen.Installation.Info;
using TelnoRen.Utilities.Ref;
using MotionCatalyst.Logging;

namespace MelraLin.Video.Filtering;

public sealed class VideoFilterChainFactory
{
    /// <summary>
    /// Processing mode; Windows and Wine are aliases with the same values as GPU and CPU, so a
    /// switch on GPU or CPU covers them.
    /// </summary>
    public enum HardwareImplementation
    {
        GPU,
        CPU,
        // Names the system configuration selects by: Windows runs the DirectX (GPU) chain, Wine the CPU one.
        Windows = GPU,
        Wine = CPU
    }

    /// <summary>
    /// Direct3D driver used when this factory creates devices itself; Warp also skips the GPU
    /// blacklist in Create.
    /// </summary>
    private readonly DriverType _driverType;

    private readonly HardwareImplementation _hardwareImplementation;
    private readonly IShaderCompiler _shaderCompiler;
    /// <summary>
    /// When true, Create asks GpuBlacklist about the adapter and drops to CPU if it is refused.
    /// </summary>
    private readonly bool _useGpuBlackList;
    /// <summary>
    /// When false, a GPU setup failure with no adapter is rethrown instead of building a CPU chain.
    /// </summary>
    private readonly bool _allowFallbackToCpu;

    /// <summary>
    /// Optional device hook; when set, CreateForGpu uses it instead of
    /// VideoFilterChainGpu.CreateDeviceWithPools, and the hook does not receive this factory's
    /// driver type.
    /// </summary>
    internal Func<FilteringDebugSettings, Adapter?, Ref<DeviceWithPools>>? CreateDevice { get; init; }

    /// <summary>
    /// Looks up the shader compiler from the application paths.
    /// </summary>
    public VideoFilterChainFactory(
        IApplicationPaths applicationPaths,
        HardwareImplementation hardwareImplementation = HardwareImplementation.GPU,
        DriverType driverType = DriverType.Hardware,
        bool useGpuBlackList = true,
        bool allowFallbackToCpu = true)
    {
        _hardwareImplementation = hardwareImplementation;
        _driverType = driverType;
        _useGpuBlackList = useGpuBlackList;
        _allowFallbackToCpu = allowFallbackToCpu;
        // Null paths throw here, before ShaderCompiler.Get is reached.
        ArgumentNullException.ThrowIfNull(applicationPaths);

        _shaderCompiler = ShaderCompiler.Get(applicationPaths);
    }

    public VideoFilterChainFactory(
        IShaderCompiler shaderCompiler,
        HardwareImplementation hardwareImplementation = HardwareImplementation.GPU,
        DriverType driverType = DriverType.Hardware,
        bool useGpuBlackList = true,
        bool allowFallbackToCpu = true)
    {
        ArgumentNullException.ThrowIfNull(shaderCompiler);
        _shaderCompiler = shaderCompiler;
        _hardwareImplementation = hardwareImplementation;
        _driverType = driverType;
        _useGpuBlackList = useGpuBlackList;
        _allowFallbackToCpu = allowFallbackToCpu;
    }

    /// <summary>
    /// Builds the CPU-only instance behind CPU; the shader compiler stays unset and the blacklist
    /// flag stays false, so Create takes the CPU case and never needs the compiler.
    /// </summary>
    private VideoFilterChainFactory(HardwareImplementation hardwareImplementation)
    {
        if (hardwareImplementation != HardwareImplementation.CPU)
            throw new ArgumentException("Only CPU mode supported by this ctor");
        _hardwareImplementation = hardwareImplementation;
    }

    /// <summary>
    /// Returns a configured chain that the caller owns; null transforms mean
    /// ImageProcessingTransforms.Default on every path, and encoderOptions only decides whether a
    /// failure on a chosen adapter may retry on the default one.
    /// </summary>
    public IVideoFilterChain Create(
        ImageMediaType inputFormat,
        ImageProcessingTransforms? transforms,
        bool scaleToRemoveNonSquarePixels,
        ImageFormat[] outputFormats,
        IVideoFilterProcessingStateModel? videoFilterProcessingStateModel = null,
        FilteringDebugSettings filteringDebugSettings = default,
        Adapter? adapter = null,
        IVideoEncoderOptions? encoderOptions = null)
    {
        // Local copy so a blacklist demotion affects this call only, not the factory.
        var hardwareImplementation = _hardwareImplementation;

        // WARP is Direct3D's software rasterizer, so no hardware blacklist applies to it.
        if (_driverType != DriverType.Warp && _useGpuBlackList && !GpuBlacklist.CanUseAdapter(adapter))
        {
            Log.Video.Warn("DX filtering was requested, but disabled due to blacklisted GPU");
            hardwareImplementation = HardwareImplementation.CPU;
        }

        switch (hardwareImplementation)
        {
            case HardwareImplementation.GPU:
                try
                {
                    return CreateForGpu(inputFormat, transforms ?? ImageProcessingTransforms.Default, scaleToRemoveNonSquarePixels, videoFilterProcessingStateModel, filteringDebugSettings, outputFormats, adapter);
                }
                catch (Exception ex) when (adapter is not null)
                {
                    // Checked before any retry, so packed Bayer input fails at once with the
                    // original exception as inner.
                    if (inputFormat.ImageFormat.PixelFormat.IsBayerPackedFormat())
                    {
                        throw new NotSupportedException(
                            $"GPU processing failed for packed Bayer format {inputFormat.ImageFormat.PixelFormat} " +
                            "and CPU fallback is not available for this format.",
                            ex);
                    }

                    // Fall back only for setup failures when the caller didn't
                    // explicitly request a specific vendor (Default preference).
                    if (RecordingAdapterSelector.GetVendorForEncoder(encoderOptions) != AdapterVendorPreference.Default)
                        throw;
                    Log.Video.Warn(ex, "Filter chain creation failed on selected adapter — retrying with default");
                    // Retry with the default adapter.
                    return CreateForGpu(inputFormat, transforms ?? ImageProcessingTransforms.Default, scaleToRemoveNonSquarePixels, videoFilterProcessingStateModel, filteringDebugSettings, outputFormats, adapter: null);
                }
                catch (Exception ex)
                {
                    // Same Bayer rule, here for failures without a chosen adapter.
                    if (inputFormat.ImageFormat.PixelFormat.IsBayerPackedFormat())
                    {
                        throw new NotSupportedException(
                            $"GPU processing failed for packed Bayer format {inputFormat.ImageFormat.PixelFormat} " +
                            "and CPU fallback is not available for this format.",
                            ex);
                    }

                    // A bare throw keeps the original stack trace.
                    if (!_allowFallbackToCpu)
                        throw;

                    Log.Video.Warn(ex, "Failed to initialize GPU filter chain, falling back to CPU");
                    // The fallback is reported as a warning-level event, so GPU failures are
                    // recorded even though the call succeeds.
                    SentrySdk.CaptureException(ex, scope => scope.Level = SentryLevel.Warning);
                    return CreateForCpu(inputFormat, transforms ?? ImageProcessingTransforms.Default, scaleToRemoveNonSquarePixels, outputFormats);
                }

            case HardwareImplementation.CPU:
                return CreateForCpu(inputFormat, transforms ?? ImageProcessingTransforms.Default, scaleToRemoveNonSquarePixels, outputFormats);

            // Reached only for a value cast from outside the enum; AddData attaches that value to
            // the exception.
            default:
                throw new ArgumentOutOfRangeException(nameof(hardwareImplementation)).AddData(hardwareImplementation);
        }
    }

    /// <summary>
    /// Shared factory from the private CPU constructor, which is why it never takes the GPU path.
    /// </summary>
    public static VideoFilterChainFactory CPU = new(HardwareImplementation.CPU);

    /// <summary>
    /// Static because the CPU chain needs no device or shader compiler from the factory.
    /// </summary>
    private static VideoFilterChainCpu CreateForCpu(ImageMediaType inputFormat, ImageProcessingTransforms transforms, bool scaleToRemoveNonSquarePixels, params ImageFormat[] outputFormats)
    {
        var videoFilterChainCpu = new VideoFilterChainCpu(scaleToRemoveNonSquarePixels);
        videoFilterChainCpu.Configure(inputFormat, transforms, outputFormats);
        Log.Video.Debug($"CPU mode, {nameof(videoFilterChainCpu.OutputMediaType)}: {videoFilterChainCpu.OutputMediaType}");
        return videoFilterChainCpu;
    }

    /// <summary>
    /// Creates the device, builds the chain on it and configures it; the chain owns the device refs
    /// from its constructor onward.
    /// </summary>
    private VideoFilterChainGpu CreateForGpu(ImageMediaType inputFormat, ImageProcessingTransforms transforms,
        bool scaleToRemoveNonSquarePixels,
        IVideoFilterProcessingStateModel? videoFilterProcessingStateModel, FilteringDebugSettings filteringDebugSettings, ImageFormat[] outputFormats, Adapter? adapter = null)
    {
        // When CreateDevice is unset, the device comes from CreateDeviceWithPools with this
        // factory's driver type.
        var deviceWithPools = CreateDevice?.Invoke(filteringDebugSettings, adapter)
                              ?? VideoFilterChainGpu.CreateDeviceWithPools(_driverType, filteringDebugSettings, adapter);
        var videoFilterChainGpu = new VideoFilterChainGpu(deviceWithPools, scaleToRemoveNonSquarePixels, _shaderCompiler, videoFilterProcessingStateModel, filteringDebugSettings);
        // If Configure throws, disposing the chain also releases the device and pools it owns
        // before the exception propagates.
        try
        {
            videoFilterChainGpu.Configure(inputFormat, transforms, outputFormats);
        }
        catch
        {
            videoFilterChainGpu.Dispose();
            throw;
        }
        Log.Video.Debug($"GPU mode, {nameof(videoFilterChainGpu.OutputMediaType)}: {videoFilterChainGpu.OutputMediaType}");
        return videoFilterChainGpu;
    }
}
