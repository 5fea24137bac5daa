/*
 * Passes the input frame through unchanged while also sampling white balance from it. The source
 * texture is copied straight to the destination, stretched to 128x128 into a GPU texture, and then
 * copied into a CPU-readable staging texture. Later, PerformAnalysisOnImmediateContext maps that
 * staging texture, wraps it as a video frame and hands it to the analyzer, which reports gains
 * through the callback. SetInputOutput must be called before any pass renders or analysis runs,
 * and each call rebuilds the GPU resources and passes. The analyzer instance persists across those
 * rebuilds.
 */
using System.Diagnostics;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.FFmpeg;
using MotionCatalyst.Logging;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;
using TelnoRen.Utilities.Ref;
using IVideoFrame = MelraLin.Video.Core.IVideoFrame;

namespace MelraLin.Video.Filtering.DirectX.Effects;

/// <summary>
/// Passthrough effect that analyzes RAW input BEFORE color conversion/grading.
/// Downscales to 128x128 on GPU and reads back via staging texture for CPU analysis.
/// </summary>
internal sealed class AnalyzeRawWhiteBalance(
    Ref<Device> device,
    IShaderCompiler shaderCompiler,
    VideoWhiteBalanceFilterSettings settings,
    Action<float, int, float, AdaptationSpeed> onGainsUpdated
)
    : IEffectSimple
{
    /// <summary>
    /// Both sides are fixed and KeepAspect is false, so any input, such as 1920x1080, is stretched
    /// to the same 16,384 samples for analysis.
    /// </summary>
    private const int DownscaleWidth = 128;
    private const int DownscaleHeight = 128;

    private readonly Ref<Device> _device = device;
    private readonly IShaderCompiler _shaderCompiler = shaderCompiler ?? throw new ArgumentNullException(nameof(shaderCompiler));
    private readonly VideoWhiteBalanceFilterSettings _settings = settings ?? throw new ArgumentNullException(nameof(settings));
    private readonly Action<float, int, float, AdaptationSpeed> _onGainsUpdated = onGainsUpdated ?? throw new ArgumentNullException(nameof(onGainsUpdated));
    /// <summary>
    /// Created once and never rebuilt by SetInputOutput, so settings stored on it, such as
    /// AppliedGains, survive new inputs. It is told that its input is linear.
    /// </summary>
    private readonly VideoWhiteBalanceAnalyzer _analyzer = new() { InputIsLinear = true };
    private TransformEffect? _downscaleEffect;
    private EffectTexture? _downscaledTexture;
    private Ref<Texture2D>? _stagingTexture;
    private bool _isDisposed;
    private AnalysisPass? _analysisPass;

    /// <summary>
    /// The _isDisposed flag makes a second call a no-op. The pass goes first because it holds its
    /// own shared reference to the staging texture.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        _isDisposed = true;
        _analysisPass?.Dispose();
        _downscaleEffect?.Dispose();
        _downscaledTexture?.Dispose();
        _stagingTexture?.Dispose();
        _analyzer.Dispose();
        _device.Dispose();
    }
    /// <summary>
    /// Placeholder until SetInputOutput inspects the real source texture; input and output always
    /// match because frames pass through.
    /// </summary>
    private ImageFormat _inputFormat = new(ImagePixelFormatEnum.P010LE, ColorRange.Limited, ColorSpace.RGB);
    private ImageFormat _outputFormat = new(ImagePixelFormatEnum.P010LE, ColorRange.Limited, ColorSpace.RGB);

    public RawColor4? RenderBackground { get; }
    public IEffectTexture? Output { get; private set; }
    public IEffectPass[] Passes { get; private set; } = [];
    public VideoWhiteBalanceAnalyzer Analyzer => _analyzer;

    /// <summary>
    /// Updates the applied gains that will be used to unapply gains before analysis.
    /// </summary>
    public void SetAppliedGains(AppliedWhiteBalanceGains appliedGains)
    {
        // Stored on the shared analyzer, so the next PerformAnalysis uses it without rebuilding
        // any pass.
        _analyzer.AppliedGains = appliedGains;
    }

    public Size GetOutputSize(Size inputSize)
    {
        return inputSize;
    }

    public ImageFormat InputFormat => _inputFormat;
    public ImageFormat OutputFormat => _outputFormat;

    /// <summary>
    /// Meant to run after the pass list has rendered, so the staging texture holds this frame's
    /// downscale. Before the first SetInputOutput, it only logs a warning.
    /// </summary>
    public void PerformAnalysisOnImmediateContext(DeviceContext immediateContext)
    {
        if (_analysisPass == null)
        {
            Log.Video.Warn("PerformAnalysisOnImmediateContext called but _analysisPass is null");
            return;
        }
        _analysisPass.PerformAnalysis(immediateContext);
    }

    public void SetInputOutput(IEffectTexture srcTexture, IEffectTexture dstTexture)
    {
        ArgumentNullException.ThrowIfNull(srcTexture);
        ArgumentNullException.ThrowIfNull(dstTexture);
        
        Output = dstTexture;
        
        // An RGBA half-float source is reported as Gray16LE, and every other DXGI format as
        // P010LE.
        var pixelFormat = srcTexture.Texture.Description.Format == SharpDX.DXGI.Format.R16G16B16A16_Float
            ? ImagePixelFormatEnum.Gray16LE
            : ImagePixelFormatEnum.P010LE;
        _inputFormat = new ImageFormat(pixelFormat, ColorRange.Limited, ColorSpace.RGB);
        _outputFormat = _inputFormat;
        
        // Any previous effect, textures and pass are disposed before replacement, so calling this
        // again with new textures leaves no stale resources behind.
        _downscaleEffect?.Dispose();
        _downscaleEffect = new TransformEffect(_device.Share(), _shaderCompiler, TransformEffect.ResizeAlgorithmEnum.LinearPS)
        {
            Params = new TransformParameters
            {
                Size = new Size(DownscaleWidth, DownscaleHeight),
                KeepAspect = false,
                Center = false
            }
        };
        
        // Default-usage texture bound as both render target and shader resource: the downscale
        // draws into it, and the GPU can then copy from it.
        var downscaleTextureDescription = new Texture2DDescription
        {
            Width = DownscaleWidth,
            Height = DownscaleHeight,
            MipLevels = 1,
            ArraySize = 1,
            Format = SharpDX.DXGI.Format.B8G8R8A8_UNorm,
            SampleDescription = new SharpDX.DXGI.SampleDescription(1, 0),
            Usage = ResourceUsage.Default,
            BindFlags = BindFlags.RenderTarget | BindFlags.ShaderResource,
            CpuAccessFlags = CpuAccessFlags.None,
            OptionFlags = ResourceOptionFlags.None
        };
        
        _downscaledTexture?.Dispose();
        _downscaledTexture = new EffectTexture(_device.Share(), downscaleTextureDescription, true, null, default, true);
        
        _downscaleEffect.SetInputOutput(srcTexture, _downscaledTexture);

        // Staging usage with CPU read and no bind flags can only receive copies, not be rendered
        // to. Size and format match the downscaled texture, as CopyResource requires.
        var stagingTextureDescription = new Texture2DDescription
        {
            Width = DownscaleWidth,
            Height = DownscaleHeight,
            MipLevels = 1,
            ArraySize = 1,
            Format = SharpDX.DXGI.Format.B8G8R8A8_UNorm,
            SampleDescription = new SharpDX.DXGI.SampleDescription(1, 0),
            Usage = ResourceUsage.Staging,
            BindFlags = BindFlags.None,
            CpuAccessFlags = CpuAccessFlags.Read,
            OptionFlags = ResourceOptionFlags.None
        };
        
        _stagingTexture?.Dispose();
        // Wrapped in a Ref so the analysis pass can take its own reference with Share.
        _stagingTexture = new Texture2D(_device.Value, stagingTextureDescription).Own();

        _analysisPass?.Dispose();
        _analysisPass = new AnalysisPass(_downscaledTexture, _stagingTexture, _analyzer, _settings, _onGainsUpdated);
        var passthroughPass = new CopyPass(srcTexture, dstTexture);
        var downscalePass = new DownscalePass(_downscaleEffect);
        
        // Order matters. The copy, then the downscale into _downscaledTexture, then the copy to
        // staging. Swapping the last two would read back the previous frame's downscale.
        Passes = [passthroughPass, downscalePass, _analysisPass];
    }

    /// <summary>
    /// Copies the whole source resource into the destination, so both must have matching dimensions
    /// and compatible formats. Locking the context serializes this with other code that locks the
    /// same context.
    /// </summary>
    private sealed class CopyPass : IEffectPassCustom
    {
        private readonly IEffectTexture _srcTexture;
        private readonly IEffectTexture _dstTexture;

        public CopyPass(IEffectTexture srcTexture, IEffectTexture dstTexture)
        {
            _srcTexture = srcTexture;
            _dstTexture = dstTexture;
            Output = dstTexture;
        }

        public RawColor4? RenderBackground { get; }
        public IEffectTexture Output { get; }

        public void Render(DeviceContext deviceContext)
        {
            lock (deviceContext)
            {
                deviceContext.CopyResource(_srcTexture.Texture, _dstTexture.Texture);
            }
        }

        /// <summary>
        /// Owns nothing; both textures belong to the caller.
        /// </summary>
        public void Dispose()
        {
        }
    }

    private sealed class DownscalePass : IEffectPassCustom
    {
        private readonly TransformEffect _transformEffect;

        public DownscalePass(TransformEffect transformEffect)
        {
            _transformEffect = transformEffect;
            Output = transformEffect.Output!;
        }

        public RawColor4? RenderBackground { get; }
        public IEffectTexture Output { get; }

        public void Render(DeviceContext deviceContext)
        {
            _transformEffect.Render(deviceContext);
            // Unbinds the render targets so the downscaled texture is no longer bound as an output
            // when the next pass copies from it.
            deviceContext.OutputMerger.ResetTargets();
        }

        public void Dispose()
        {
        }
    }


    /// <summary>
    /// Splits readback into two steps. Render only queues the GPU copy into staging, while
    /// PerformAnalysis later maps that texture on the immediate context and runs the CPU analysis.
    /// </summary>
    internal sealed class AnalysisPass(
        IEffectTexture downscaledTexture,
        Ref<Texture2D>? stagingTexture,
        VideoWhiteBalanceAnalyzer analyzer,
        VideoWhiteBalanceFilterSettings settings,
        Action<float, int, float, AdaptationSpeed> onGainsUpdated
    ) : IEffectPassCustom
    {
        private readonly IEffectTexture _downscaledTexture = downscaledTexture;
        /// <summary>
        /// A null staging texture fails here at construction rather than at the first render.
        /// </summary>
        private Ref<Texture2D> _stagingTexture = stagingTexture?.Share() ??
                                                      throw new ArgumentNullException(nameof(stagingTexture));
        private bool _isDisposed;

        public RawColor4? RenderBackground { get; }
        public IEffectTexture Output { get; } = downscaledTexture;

        public void Render(DeviceContext deviceContext)
        {
            lock (deviceContext)
            {
                deviceContext.CopyResource(_downscaledTexture.Texture, _stagingTexture.Value);
            }
        }

        public void Dispose()
        {
            if (_isDisposed) return;
            _isDisposed = true;
            _stagingTexture.Dispose();
        }

        /// <summary>
        /// Exceptions from mapping or analysis are logged and not rethrown, so a failed readback
        /// never reaches the caller.
        /// </summary>
        public void PerformAnalysis(DeviceContext immediateContext)
        {
            try
            {
                Log.Video.Trace($"AnalysisPass.PerformAnalysis: Starting CPU readback and analysis");

                var downscaledFormat = new ImageFormat(
                    ImagePixelFormatEnum.P010LE,
                    ColorRange.Limited,
                    ColorSpace.RGB
                );

                var downscaledSize = new Size(DownscaleWidth, DownscaleHeight);
                // Describes the 128x128 staging image; instances are cached by format and size.
                var downscaledMediaType = ImageMediaType.Cache.CreateCached(downscaledFormat, downscaledSize);

                // The using declaration keeps the mapped image alive until analysis has finished
                // and the method returns.
                using var immediateMapped = new DxTextureNativeImageRGBA(immediateContext, downscaledMediaType, _stagingTexture.Share(), SharpDX.Direct3D11.MapMode.Read);

                Log.Video.Trace($"AnalysisPass.PerformAnalysis: MapSubresource succeeded, calling analyzer");

                using var immediateVideoFrame = WrapInVideoFrame(immediateMapped.Own<NativeImage>());
                // The analyzer decides itself whether this frame is analyzed; any new gains go out
                // through onGainsUpdated.
                analyzer.AnalyzeFrameIfNeeded(immediateVideoFrame, settings, onGainsUpdated);

                Log.Video.Trace($"AnalysisPass.PerformAnalysis: Analysis completed");
            }
            catch (Exception ex)
            {
                Log.Video.Error(ex, $"AnalysisPass.PerformAnalysis failed");
            }
        }

        /// <summary>
        /// The frame is given a zero timestamp and is used only as analyzer input.
        /// </summary>
        private static Ref<IVideoFrame> WrapInVideoFrame(Ref<NativeImage> nativeImage)
        {
            return new VideoFrame(nativeImage, TimeSpan.Zero).Own<IVideoFrame>();
        }
    }
}
