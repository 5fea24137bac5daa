/*
 * Runs decoded video frames through an ordered chain of Direct3D 11 effects and returns the final
 * GPU texture. Configure, or the first render call, builds the chain: the effects container
 * supplies the effects, BuildChain turns them into entries with output texture descriptions, the
 * swap chain list attaches textures, and ChainEffect wires each effect's input to its
 * predecessor's output. Each render call uploads the image through the first effect, records every
 * pass on the recording context and, for a deferred context, replays the finished command list on
 * the device's immediate context. A frame multiplier in the chain can yield several outputs per
 * input, optionally fed with previous and next frames converted into private temporal textures.
 * _syncRoot guards the chain and configuration, and the recording context and the device are also
 * locked around recording and submission.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.Filtering.DirectX.Convert;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.Filtering.DirectX.Effects;
using MelraLin.Video.Filtering.DirectX.Extensions;

using MotionCatalyst.Logging;

using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

using TelnoRen.Utilities.Ref;

using Device = SharpDX.Direct3D11.Device;

using Rational = MelraLin.Utils.Types.Rational;
using Size = MelraLin.Utils.Types.Size;

namespace MelraLin.Video.Filtering.DirectX;

public sealed partial class VideoEffectsRendererGpu : IDisposable
{
    /// <summary>
    /// When true, the output is declared with a pixel aspect of one and the effects container is
    /// built to scale away non-square pixels.
    /// </summary>
    private readonly bool _scaleToRemoveNonSquarePixels;
    /// <summary>
    /// Checked at construction for render-target, 2D texture and sampling support; chain textures
    /// use it when their pixel format has no explicit mapping in CreateChainTextureDescription.
    /// </summary>
    private readonly Format _surfaceFormat;

    /// <summary>
    /// Synchronizes access to the effect chain, pipeline configuration, and chain rendering state.
    /// </summary>
    private readonly Lock _syncRoot = new();

    /// <summary>
    /// Set under _syncRoot by the first Dispose, so a second call returns without releasing
    /// anything again.
    /// </summary>
    private bool _isDisposed;
    /// <summary>
    /// Supplies the textures each chain entry renders into; Update pairs every effect entry with a
    /// swap chain, and the list is disposed with the renderer.
    /// </summary>
    private readonly SwapChainList _swapChainList;
    /// <summary>
    /// Media type the current pipeline was built for; UpdatePipeline compares against it to decide
    /// on a rebuild, and it is cleared when a rebuild fails.
    /// </summary>
    private ImageMediaType? _inputMediaType;
    /// <summary>
    /// Transforms the current pipeline was built for; render calls fall back to them when they are
    /// given null transforms.
    /// </summary>
    private ImageProcessingTransforms? _inputTransforms;
    /// <summary>
    /// State model from the last rebuild, kept so a change of the white balance auto-sampling mode
    /// forces a new pipeline.
    /// </summary>
    private IVideoFilterProcessingStateModel? _videoFilterProcessingStateModel;
    /// <summary>
    /// Shared device reference; Dispose releases it last, after everything created from it.
    /// </summary>
    private readonly Ref<Device> _device;
    /// <summary>
    /// Context on which every effect pass is recorded, either an owned deferred context or a
    /// wrapper around the immediate context; it is locked while commands are recorded.
    /// </summary>
    private readonly Ref<DeviceContext> _deviceContext;
    /// <summary>
    /// Executes finished command lists, flushes and runs white balance analysis, always under a
    /// lock on the device.
    /// </summary>
    private readonly DeviceContext _immediateContext;
    private readonly EffectsContainer _effects;
    private readonly IShaderCompiler _shaderCompiler;
    /// <summary>
    /// Ordered effects with their swap chains, the upload effect first; replaced as a whole on each
    /// rebuild and emptied when a rebuild fails.
    /// </summary>
    private List<EffectEntryWithSwapChain> _effectChain = new();

    /// <summary>
    /// Exposes the live chain so tests can inspect the entries built by the last rebuild.
    /// </summary>
    internal IReadOnlyList<EffectEntryWithSwapChain> EffectChainForTesting => _effectChain;

    /// <summary>
    /// Constructs renderer with deferred context (default behavior).
    /// </summary>
    public VideoEffectsRendererGpu(
        Ref<Device> device, bool scaleToRemoveNonSquarePixels, Format surfaceFormat, IShaderCompiler shaderCompiler,
        bool useDeferredContext = true
    )
        : this(device, CreateDeviceContext(device.Value, useDeferredContext), scaleToRemoveNonSquarePixels, surfaceFormat,
            shaderCompiler)
    {
    }

    /// <summary>
    /// Constructs the GPU effects renderer which is used to apply a chain of video effects to a video frame.
    /// </summary>
    /// <param name="device">
    /// The Direct3D 11 device that will be used to create all GPU resources (textures, shader resource views, render
    /// targets, and samplers) and to execute the effect chain.
    /// </param>
    /// <param name="deviceContext">
    /// The Direct3D 11 device context used to record GPU commands for effect passes. The renderer will hold this
    /// context for its lifetime and will call <see cref="DeviceContext.FinishCommandList(bool)"/> and then
    /// <see cref="DeviceContext.ExecuteCommandList(CommandList, bool)"/> on <paramref name="device"/>.<see cref="Device.ImmediateContext"/>
    /// to submit work. This can be either a deferred or an immediate context.
    /// </param>
    /// <param name="scaleToRemoveNonSquarePixels">
    /// If <c>true</c>, effect parameters are scaled to remove non-square pixels (useful when input/output pixel
    /// aspect ratios differ).
    /// </param>
    /// <param name="surfaceFormat">
    /// The <see cref="Format"/> used for intermediate and output render targets.
    /// </param>
    /// <param name="shaderCompiler">
    /// The <see cref="IShaderCompiler"/> implementation to use when compiling shaders at runtime.
    /// </param>
    public VideoEffectsRendererGpu(
        Ref<Device> device, Ref<DeviceContext> deviceContext,
        bool scaleToRemoveNonSquarePixels, Format surfaceFormat,
        IShaderCompiler shaderCompiler
    )
    {
        _device = device;
        _deviceContext = deviceContext;
        _immediateContext = device.Value.ImmediateContext;
        _scaleToRemoveNonSquarePixels = scaleToRemoveNonSquarePixels;
        _surfaceFormat = surfaceFormat;
        _shaderCompiler = shaderCompiler;
        // A null compiler stops construction before the swap chain list or the effects are
        // created.
        ArgumentNullException.ThrowIfNull(shaderCompiler);

        // Fails early when the device cannot render into, create 2D textures in, or sample the
        // surface format, since chain textures may need all three.
        device.Value.AssertSupportsFormat(_surfaceFormat, FormatSupport.RenderTarget, FormatSupport.Texture2D,
            FormatSupport.ShaderSample);

        // The swap chain list receives its own share of the device reference, so its lifetime is
        // counted apart from the renderer's.
        _swapChainList = new SwapChainList(device.Share());

        // A throwing constructor never gets Dispose called, so the swap chain list created above
        // is released here before the exception propagates.
        try
        {
            _effects = new EffectsContainer(device.Share(), shaderCompiler, _scaleToRemoveNonSquarePixels);
        }
        catch
        {
            _swapChainList.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Constructs the GPU effects renderer with DeviceWithPools and DeviceContext Ref tracking.
    /// </summary>
    public VideoEffectsRendererGpu(
        Ref<DeviceWithPools> deviceWithPools, Ref<DeviceContext> deviceContext,
        bool scaleToRemoveNonSquarePixels, Format surfaceFormat,
        IShaderCompiler shaderCompiler, bool useD3D12Textures = true
    )
    {
        // Takes a device reference from the pooled device; the pooled object itself goes to the
        // swap chain list so that list can draw on its pools.
        _device = deviceWithPools.ShareDevice();
        _deviceContext = deviceContext;
        _immediateContext = _device.Value.ImmediateContext;
        _scaleToRemoveNonSquarePixels = scaleToRemoveNonSquarePixels;
        _surfaceFormat = surfaceFormat;
        _shaderCompiler = shaderCompiler;

        _device.Value.AssertSupportsFormat(_surfaceFormat, FormatSupport.RenderTarget, FormatSupport.Texture2D,
            FormatSupport.ShaderSample);

        // The D3D12 texture flag reaches only the swap chain list; the effects container gets a
        // plain device share.
        _swapChainList = new SwapChainList(deviceWithPools.Share(), useD3D12Textures);
        _effects = new EffectsContainer(_device.Share(), shaderCompiler, _scaleToRemoveNonSquarePixels);
    }

    /// <summary>
    /// Creates either an owned deferred context or a non-owning reference to the device's immediate context.
    /// </summary>
    public static Ref<DeviceContext> CreateDeviceContext(Device device, bool useDeferredContext)
    {
        // A deferred context needs render calls to finish command lists and execute them on the
        // immediate context; the immediate-context branch lets those calls skip that step and only
        // flush.
        if (useDeferredContext)
        {
            return new DeviceContext(device).Own();
        }

        // The dummy counter keeps the wrapper from owning the device's immediate context.
        return new Ref<DeviceContext>(device.ImmediateContext, new DummyReferenceCounter(), true);
    }

    public void Dispose()
    {
        // Disposal takes the same lock as rendering and rebuilding, so it cannot run while either
        // holds it.
        using (_syncRoot.EnterScope())
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            // Objects built on the device go first, then the recording context, and the device
            // reference last.
            _temporalPrevConverter?.Dispose();
            _temporalNextConverter?.Dispose();
            _temporalContext?.Dispose();
            _effects.Dispose();
            _swapChainList.Dispose();
            _deviceContext.Dispose();
            _device.Dispose();
        }
    }

    /// <summary>
    /// Set by Configure; render calls compare each image's media type with it and reconfigure on
    /// any difference, and a failed rebuild resets it to null.
    /// </summary>
    public ImageMediaType? InputMediaType { get; private set; }

    private IEffectTexture? _output;
    /// <summary>
    /// Final texture of the chain. Assigning a new texture recomputes OutputMediaType when none is
    /// set or the texture description changed, assigning null clears it, and reassigning the same
    /// object does nothing.
    /// </summary>
    private IEffectTexture? Output
    {
        get => _output;
        set
        {
            if (ReferenceEquals(_output, value))
                return;

            // True when there was no previous texture or its description differs; a new texture
            // with an identical description keeps the existing OutputMediaType.
            var texturesDiffer =
                _output?.Texture?.Description.Equals(value?.Texture?.Description) is not true;


            _output = value;
            if (value?.Texture is not null && (OutputMediaType is null || texturesDiffer))
            {
                Rational outputPixelAR;

                // Without an input type the default Rational is used; with non-square pixels
                // scaled away the aspect is Rational.One whatever the input, and otherwise the
                // input's aspect is used, inverted for a 90 or 270 degree rotation.
                if (InputMediaType is null)
                {
                    outputPixelAR = new Rational();
                }
                else
                {
                    if (_scaleToRemoveNonSquarePixels)
                    {
                        outputPixelAR = Rational.One;
                    }
                    else
                    {
                        if (_inputTransforms?.RotateFilter?.Degrees is 90 or 270)
                        {
                            outputPixelAR = InputMediaType.PixelAR.Invert();
                        }
                        else
                        {
                            outputPixelAR = InputMediaType.PixelAR;
                        }
                    }
                }

                // The output is always described as premultiplied RGBA F16, full range, GBR, sized
                // by the texture's width and height, whichever DXGI format the texture actually
                // has.
                OutputMediaType = ImageMediaType.Cache.CreateCached(new ImageFormat(
                        ImagePixelFormatEnum.PREMUL_RGBA_F16, ColorRange.Full, ColorSpace.GBR
                    ),
                    new Size(_output.Texture.Description.Width, _output.Texture.Description.Height),
                    default, outputPixelAR
                );
            }
            else
            {
                OutputMediaType = null;
            }
        }
    }

    public ImageMediaType? OutputMediaType { get; private set; }

    /// <summary>
    /// Time base of the output timestamps, in <see cref="TimeSpan"/> ticks.
    /// </summary>
    public static Rational OutputTimeBase { get; } = new(1, TimeSpan.TicksPerSecond);

    /// <summary>
    /// Gets the Direct3D 11 device.
    /// </summary>
    public Device Device => _device.Value;

    /// <summary>
    /// Normalizes transforms for comparing the active GPU pipeline. Per-frame callback timing must not participate in
    /// this key or metadata-only changes would rebuild the effect chain and candidate textures; normal playback uses
    /// different Yadif target indices for the two calls that make up one video frame.
    /// </summary>
    private static ImageProcessingTransforms? NormalizeForPipelineKey(ImageProcessingTransforms? transforms)
    {
        // Returns the same instance when there is no index to strip; otherwise a record copy
        // clears only the index. Example: transforms differing only in TargetOutputIndex 0 and 1
        // normalize to equal keys, so the second call of one frame reuses the chain.
        if (transforms?.DeinterlaceFilter?.TargetOutputIndex is null)
            return transforms;

        return transforms with
        {
            DeinterlaceFilter = transforms.DeinterlaceFilter with { TargetOutputIndex = null }
        };
    }

    /// <summary>
    /// Updates the GPU effect pipeline for new transforms or media type.
    /// </summary>
    /// <remarks>
    /// This populates the effects list (_effects) and also builds/configures the _effectChain (GPU) and
    /// sets the Output texture.
    /// </remarks>
    private IUpload UpdatePipeline(ImageMediaType inputMediaType, ImageProcessingTransforms? inputTransforms,
        IVideoFilterProcessingStateModel? videoFilterProcessingStateModel)
    {
        // Returns the upload effect at the head of the chain, rebuilding the chain first when the
        // media type, the normalized transforms, the debug mode or the white balance sampling mode
        // changed.
        ArgumentNullException.ThrowIfNull(inputMediaType);

        // Both the new and the stored transforms are normalized, so the per-call deinterlace
        // output index never triggers a rebuild.
        var inputTransformsForComparison = NormalizeForPipelineKey(inputTransforms);
        var currentTransformsForComparison = NormalizeForPipelineKey(_inputTransforms);
        var transformsEqual = EqualityComparer<ImageProcessingTransforms?>.Default.Equals(
            currentTransformsForComparison, inputTransformsForComparison);

        // Debug modes change shader type, so the pipeline must be reconfigured to switch shaders.
        var debugModeChanged = _inputTransforms?.TemporalDenoiseFilter?.DebugMode != inputTransforms?.TemporalDenoiseFilter?.DebugMode;

        // Reconfigure when white balance auto-sampling mode changes (e.g., Disabled → FirstFrameOnly)
        var currentWbAutoSampleMode = _videoFilterProcessingStateModel?.RawWhiteBalanceSettings?.AutoSamplingMode;
        var newWbAutoSampleMode = videoFilterProcessingStateModel?.RawWhiteBalanceSettings?.AutoSamplingMode;
        var wbAutoSampleModeChanged = currentWbAutoSampleMode != newWbAutoSampleMode;

        // Reuse needs every key to match and a non-empty chain, so the entry at index zero read
        // below exists.
        if (inputMediaType.Equals(_inputMediaType) && transformsEqual && !debugModeChanged && !wbAutoSampleModeChanged && _effectChain.Count > 0)
        {
            // The first chain entry is expected to be the upload effect; the cast throws
            // InvalidCastException if a chain starts with anything else.
            return (IUpload)_effectChain[0].EffectEntry.Effect;
        }

        Log.Video.Trace(
            $"InputMediaType: {inputMediaType}, Transforms: {inputTransforms}");
        // Keys are stored before building; if the build throws, the catch clears the media-type
        // key so the next call retries.
        _inputMediaType = inputMediaType;
        _inputTransforms = inputTransforms;
        _videoFilterProcessingStateModel = videoFilterProcessingStateModel;

        try
        {
            var transforms = PrepareGpuTransforms(inputMediaType, inputTransforms);

            // Construct the GPU pipeline
            _effectChain = UpdatePipelineGpu(inputMediaType, transforms, videoFilterProcessingStateModel);
        }
        catch
        {
            // Leaves the renderer unconfigured: with an empty chain and null media types, the next
            // render call runs Configure and rebuilds from scratch; the original exception is then
            // rethrown.
            _effectChain = [];
            _inputMediaType = null;
            InputMediaType  = null;
            throw;
        }

        return (IUpload)_effectChain[0].EffectEntry.Effect;
    }


    private List<EffectEntryWithSwapChain> UpdatePipelineGpu(ImageMediaType inputMediaType,
        ImageProcessingTransforms transforms,
        IVideoFilterProcessingStateModel? videoFilterProcessingStateModel = null)
    {
        // Clearing Output first also clears OutputMediaType, so the assignment at the end always
        // recomputes it for the new chain.
        Output = null;

        // The container returns the ordered effects for this media type and these transforms; null
        // entries are dropped by BuildChain.
        IEffect[] effects = _effects.Update(inputMediaType, transforms, _surfaceFormat,
            videoFilterProcessingStateModel);

        // Sizes flow forward from the input size, and F16 selection is decided per effect.
        var chain = BuildChain(inputMediaType.Size, transforms.UseF16Processing, effects);

        // The list returned here, with a swap chain paired to every entry, becomes _effectChain.
        var updatedChain = _swapChainList.Update(chain);
        IEffect? prevEffect = null;
        IEffectTexture? prevEffectOutput = null;

        // Each pass of ChainEffect returns the effect and destination that the next iteration
        // treats as its predecessor, so the last destination becomes Output.
        foreach (var effectEntryWithSwapChain in updatedChain)
        {
            var (prevEffect2, prevEffectOutput2) =
                ChainEffect(prevEffect, prevEffectOutput, effectEntryWithSwapChain.EffectEntry.Effect,
                    effectEntryWithSwapChain.SwapChain);

            prevEffect = prevEffect2;
            prevEffectOutput = prevEffectOutput2;
        }

        Output = prevEffectOutput;

        return updatedChain;
    }

    private List<EffectEntry> BuildChain(Size inputSize, bool useF16, params IEffect?[] effects)
    {
        // Null effects are removed before indexing, so isLastEffect refers to the last real
        // effect.
        var validEffects = new List<IEffect>(effects.Length);
        foreach (var effect in effects)
        {
            if (effect is not null)
            {
                validEffects.Add(effect);
            }
        }

        var chain = new List<EffectEntry>(validEffects.Count);
        var inputSizeForEffect = inputSize;

        // Each effect's output size becomes the next effect's input size, so a resizing effect
        // resizes every texture after it.
        for (var index = 0; index < validEffects.Count; index++)
        {
            var effect = validEffects[index];
            var isLastEffect = index == validEffects.Count - 1;
            // Calculate output size for this effect
            var outputSize = effect.GetOutputSize(inputSizeForEffect);

            // An RGBA_F16 to premultiplied F16 conversion gets useF16 false, so
            // CreateChainTextureDescription gives it a B8G8R8A8_UNorm output even in F16 mode.
            var isF16ToOutputConversion = effect.InputFormat.PixelFormat == ImagePixelFormatEnum.RGBA_F16 &&
                                          effect.OutputFormat.PixelFormat == ImagePixelFormatEnum.PREMUL_RGBA_F16;
            var useF16ForEffect = useF16 && !isF16ToOutputConversion;
            // These effects write through unordered access views, so their textures need the
            // UnorderedAccess bind flag.
            var needsUnorderedAccess = effect is ConvertBayerUnpack or ConvertMonoUnpack or YadifGpuDeinterlaceEffect;
            // A texture with unordered access is never created as shared; when such an effect is
            // last, a copy pass into a separate shared texture is appended instead.
            var needsSharedOutputCopy = isLastEffect && needsUnorderedAccess;

            // Only the final texture is shared. Example: three effects ending in a Yadif
            // deinterlacer give two private entries, a third with unordered access and not shared,
            // and an added fourth copy entry that is shared.
            var outputTexDesc = CreateChainTextureDescription(outputSize, effect.OutputFormat, useF16ForEffect,
                needsUnorderedAccess,
                isLastEffect && !needsSharedOutputCopy);

            chain.Add(new EffectEntry(
                Effect: effect,
                OutputTexDesc: outputTexDesc
            ));

            if (needsSharedOutputCopy)
            {
                // Texture2DDescription is a struct, so removing UnorderedAccess and setting Shared
                // on this copy leaves the entry already added unchanged.
                var sharedOutputTexDesc = outputTexDesc;

                sharedOutputTexDesc.BindFlags &= ~BindFlags.UnorderedAccess;
                sharedOutputTexDesc.OptionFlags = ResourceOptionFlags.Shared;

                // Add final copy into explicit shared output texture for overlays.
                chain.Add(new EffectEntry(
                    Effect: new SharedOutputCopy(effect.OutputFormat),
                    OutputTexDesc: sharedOutputTexDesc
                ));
            }

            // Update input size for next effect
            inputSizeForEffect = outputSize;
        }

        return chain;
    }

    private Texture2DDescription CreateChainTextureDescription(Size size, ImageFormat imageFormat,
        bool useF16, bool needsUnorderedAccess = false, bool isShared = true)
    {
        // Gray and Bayer 8-bit map to R8, GRAY16LE to R16, RGBA_F16 always to float, premultiplied
        // output to float or BGRA8 by useF16; any other format uses R16 when it needs 16-bit
        // processing, else the surface format.
        var targetFormat = imageFormat.PixelFormat switch
        {
            ImagePixelFormatEnum.GRAY8 => Format.R8_UNorm,
            ImagePixelFormatEnum.GRAY16LE => Format.R16_UNorm,
            ImagePixelFormatEnum.PREMUL_RGBA_F16 => useF16 ? Format.R16G16B16A16_Float: Format.B8G8R8A8_UNorm,
            ImagePixelFormatEnum.RGBA_F16 => Format.R16G16B16A16_Float,
            ImagePixelFormatEnum.BAYER_BGGR8 => Format.R8_UNorm,
            ImagePixelFormatEnum.BAYER_RGGB8 => Format.R8_UNorm,
            ImagePixelFormatEnum.BAYER_GBRG8 => Format.R8_UNorm,
            ImagePixelFormatEnum.BAYER_GRBG8 => Format.R8_UNorm,
            _ => imageFormat.PixelFormat.Requires16BitProcessing() ? Format.R16_UNorm : _surfaceFormat
        };

        // A 16-bit single-channel texture with unordered access gets a typeless format so
        // differently typed views can be created on it. Example: a GRAY16LE output with
        // needsUnorderedAccess set becomes R16_Typeless.
        if (needsUnorderedAccess && targetFormat == Format.R16_UNorm)
        {
            targetFormat = Format.R16_Typeless;
        }


        // Every chain texture can be rendered into by its own pass and sampled by the next one.
        var bindFlags = BindFlags.ShaderResource | BindFlags.RenderTarget;

        if (needsUnorderedAccess)
        {
            bindFlags |= BindFlags.UnorderedAccess;
        }

        // One sample, one mip level, one array slice and default GPU usage with no CPU access; the
        // Shared option follows isShared.
        return new Texture2DDescription
        {
            BindFlags = bindFlags,
            Format = targetFormat,
            Width = size.Width,
            Height = size.Height,
            MipLevels = 1,
            SampleDescription = new SampleDescription(1, 0),
            Usage = ResourceUsage.Default,
            OptionFlags = isShared ? ResourceOptionFlags.Shared : ResourceOptionFlags.None,
            CpuAccessFlags = CpuAccessFlags.None,
            ArraySize = 1
        };
    }


    private (IEffect? prevFilter, IEffectTexture? prevFilterOutput) ChainEffect(IEffect? prevFilter,
        IEffectTexture? prevFilterOutput,
        IEffect? nextFilter, SwapChain swapChain)
    {
        // A null effect leaves the previous pair unchanged, so chaining continues past it.
        if (nextFilter is null) return (prevFilter, prevFilterOutput);

        // Takes the next texture of this entry's swap chain as the destination the effect writes.
        IEffectTexture destTexture = swapChain.Swap();

        // Cases are tried in order, so a type implementing several interfaces takes the first
        // match; IConvert is checked before the general input/output case.
        switch (nextFilter)
        {
            // The upload must open the chain because it has no input texture.
            case IUpload upload:
                if (prevFilter is not null)
                    throw new ArgumentException("Upload filter must be first in chain", nameof(prevFilter));
                upload.SetOutput(destTexture);
                break;

            case IEffectProcessor processor:
                if (prevFilterOutput is null)
                    throw new ArgumentException("Processor filter requires input texture", nameof(prevFilter));
                processor.SetInputOutput(prevFilterOutput, destTexture);
                break;

            case IFrameMultiplierEffect frameMultiplier:
                if (prevFilterOutput is null)
                    throw new ArgumentException("Frame-multiplier filter requires input texture", nameof(prevFilter));
                frameMultiplier.SetInputOutput(prevFilterOutput, destTexture);
                break;

            // A convert right after the upload is configured through the upload, which supplies
            // its source; after any other effect it reads the previous output directly.
            case IConvert convert:
                switch (prevFilter)
                {
                    case IUpload uploadEffect:
                        uploadEffect.ConfigureConvertEffect(convert, destTexture);
                        break;
                    case IEffectProcessor:
                        if (prevFilterOutput is null)
                            throw new ArgumentException("Convert filter requires input texture from processor",
                                nameof(prevFilter));
                        convert.SetInputOutput(prevFilterOutput, destTexture);
                        break;
                    default:
                        if (prevFilterOutput is null)
                            throw new ArgumentException("Input/output filter requires input texture", nameof(prevFilter));
                        convert.SetInputOutput(prevFilterOutput, destTexture);
                        break;
                }

                break;

            case IEffectInputOutput inputOutput:
                if (prevFilterOutput is null)
                    throw new ArgumentException("Input/output filter requires input texture", nameof(prevFilter));
                inputOutput.SetInputOutput(prevFilterOutput, destTexture);
                break;

            // Effects that take their input and convert it themselves may only stand first and
            // receive just an output texture.
            case IEffectInputAndConvert outputEffect:
                if (prevFilter is not null)
                    throw new ArgumentException("Output filter can not handle input", nameof(prevFilter));

                outputEffect.SetOutput(destTexture);
                break;

            // An effect matching no supported interface aborts the build, with the effect attached
            // to the exception data.
            default:
                throw new ArgumentOutOfRangeException(nameof(nextFilter), "Unknown filter type")
                    .AddData(nextFilter, nameof(nextFilter));
        }

        // The destination returned here is the input for the next effect.
        return (nextFilter, destTexture);
    }

    /// <summary>
    /// Prepares the transforms that will be sent to the GPU pipeline.
    /// </summary>
    private static ImageProcessingTransforms PrepareGpuTransforms(ImageMediaType inputMediaType,
        ImageProcessingTransforms? inputTransforms)
    {
        ArgumentNullException.ThrowIfNull(inputMediaType);

        // Null transforms fall back to the defaults. Example: a source needing 16-bit processing
        // with UseF16Processing false gets a copy with it set true, while an 8-bit source keeps
        // the instance unchanged.
        var transforms = inputTransforms ?? ImageProcessingTransforms.Default;

        if (!transforms.UseF16Processing)
        {
            var sourceFormat = inputMediaType.ImageFormat.PixelFormat;
            // Sources that require 16-bit processing are routed through the F16 pipeline.
            if (sourceFormat.Requires16BitProcessing())
            {
                transforms = transforms with
                {
                    UseF16Processing = true
                };
            }
        }

        return transforms;
    }

    /// <summary>
    /// Clears the output texture to a specified color.
    /// </summary>
    /// <param name="color">This color will be premultiplied by the alpha value.</param>
    public void Clear(Color4 color)
    {
        using var _ = _syncRoot.EnterScope();
        // Does nothing until a pipeline has produced an Output texture.
        if (Output is not null)
        {
            // The recording context is locked while the clear is recorded, then the device while
            // the immediate context executes or flushes, the same order the render methods use.
            lock (_deviceContext.Value)
            {
                _deviceContext.Value.ClearRenderTargetView(Output.RenderTarget, color);

                // This local holds the recording context; only when it is deferred are its
                // commands finished into a command list and executed on the device's immediate
                // context.
                var immediateContext = _deviceContext.Value;
                if (immediateContext.TypeInfo == DeviceContextType.Deferred)
                {
                    using var commandList = immediateContext.FinishCommandList(false);

                    lock (_device.Value)
                    {
                        _immediateContext.ExecuteCommandList(commandList, false);
                        _immediateContext.Flush();
                    }
                }
                else
                {
                    // An immediate recording context already issued the clear, so only a flush is
                    // needed, and unlike rendering it always flushes.
                    lock (_device.Value)
                    {
                        _immediateContext.Flush();
                    }
                }
            }
        }
    }

    private void ClearExternalTemporalContext()
    {
        using var _ = _syncRoot.EnterScope();

        // Unbinds the previous and next textures of the first frame multiplier found, so a later
        // render without context frames does not use ones from an earlier call.
        foreach (var chainEntry in _effectChain)
        {
            if (chainEntry.EffectEntry.Effect is IFrameMultiplierEffect fm)
            {
                fm.SetTemporalContext(null, null);
                break;
            }
        }
    }

    /// <summary>
    /// Uploads external temporal frames (prev/next from context manager) to the GPU
    /// and binds them to the frame multiplier effect's temporal context.
    /// Uses separate GPU textures for prev and next (each with its own SRV).
    /// </summary>
    private void UploadTemporalContext(
        IFrameMultiplierEffect frameMultiplier,
        Ref<NativeImage>? temporalPrevImage,
        Ref<NativeImage>? temporalNextImage,
        int fallbackWidth, int fallbackHeight,
        DeviceContext deviceContextValue,
        bool useF16
    )
    {
        IEffectTexture? prevTextureWrapper = null;
        IEffectTexture? nextTextureWrapper = null;

        // Process prev frame
        if (temporalPrevImage.HasValue)
        {
            // Converters are created on first use and kept, so later frames reuse their pipelines
            // and output textures.
            _temporalPrevConverter ??= new TemporalFrameConverter(_device.Value, _shaderCompiler);
            _temporalPrevConverter.Convert(temporalPrevImage.Value.Value, deviceContextValue, useF16);
            // Null when the converter could not build its pipeline, which leaves this side
            // unbound.
            prevTextureWrapper = _temporalPrevConverter.OutputTexture;
        }

        // Process next frame
        if (temporalNextImage.HasValue)
        {
            _temporalNextConverter ??= new TemporalFrameConverter(_device.Value, _shaderCompiler);
            _temporalNextConverter.Convert(temporalNextImage.Value.Value, deviceContextValue, useF16);
            nextTextureWrapper = _temporalNextConverter.OutputTexture;
        }

        // When neither frame could be converted nothing is rebound, and the multiplier keeps
        // whatever context it had.
        if (prevTextureWrapper != null || nextTextureWrapper != null)
        {
            _temporalContext ??= new TemporalContextTextures(_device.Value);

            // Size comes from the converted previous frame, else the next, else the current image.
            // Example: only a 1920x1080 next frame converted gives 1920x1080.
            var width = prevTextureWrapper?.Size.Width ?? nextTextureWrapper?.Size.Width ?? fallbackWidth;
            var height = prevTextureWrapper?.Size.Height ?? nextTextureWrapper?.Size.Height ?? fallbackHeight;

            _temporalContext.UpdateFromTextures(
                width, height,
                prevTextureWrapper, nextTextureWrapper,
                deviceContextValue
            );

            // Only supplied sides are bound; the other is passed as null even though its internal
            // texture still holds older data.
            var prevForEffect = temporalPrevImage.HasValue ? _temporalContext.PrevTexture : null;
            var nextForEffect = temporalNextImage.HasValue ? _temporalContext.NextTexture : null;

            frameMultiplier.SetTemporalContext(prevForEffect, nextForEffect);
        }
    }

    /// <summary>
    /// Renders one image through the effect chain and returns the output texture.
    /// </summary>
    public IEffectTexture? Render(Ref<NativeImage> image, ImageProcessingTransforms? imageFilterTransforms = null,
        IVideoFilterProcessingStateModel? videoFilterProcessingStateModel = null, bool flush = false)
    {
        // The image reference is consumed: it is disposed on every return path, including the
        // early ones.
        using (image)
        {
            // Null transforms reuse those of the last rebuild, so callers need to pass them only
            // when they change.
            imageFilterTransforms ??= _inputTransforms;

            using (_syncRoot.EnterScope())
            {
                var deviceContextValue = _deviceContext.Value;
                // The recording context stays locked for the whole upload, render and submit
                // sequence so no other user of it interleaves commands.
                lock (deviceContextValue)
                {
                    var mediaType = image.Value.MediaType;
                    // First use or a media type change runs Configure, which sets InputMediaType
                    // and rebuilds; after the first branch runs, the types match and the second is
                    // skipped.
                    if (InputMediaType is null)
                    {
                        Configure(imageFilterTransforms, mediaType, videoFilterProcessingStateModel);
                    }

                    if (!mediaType.Equals(InputMediaType))
                    {
                        Configure(imageFilterTransforms, mediaType, videoFilterProcessingStateModel);
                    }

                    if (InputMediaType is null)
                        return null;

                    // Usually returns the cached upload effect; it rebuilds here only when
                    // transforms, debug mode or white balance sampling mode changed since the last
                    // build.
                    var upload = UpdatePipeline(mediaType, imageFilterTransforms, videoFilterProcessingStateModel);
                    upload.UploadImage(image.Value, _deviceContext.Value);

                    // Without a requested index the frame multiplier renders output zero; every
                    // other effect renders its single pass in chain order.
                    var targetOutputIndex = imageFilterTransforms?.DeinterlaceFilter?.TargetOutputIndex ?? 0;
                    foreach (var chainEntry in _effectChain)
                    {
                        if (chainEntry.EffectEntry.Effect is IFrameMultiplierEffect frameMultiplier)
                        {
                            frameMultiplier.RenderOutputFrame(targetOutputIndex, deviceContextValue);
                        }
                        else
                        {
                            chainEntry.EffectEntry.Effect.Render(deviceContextValue);
                        }
                    }

                    // Deferred recording becomes a command list replayed on the immediate context
                    // under the device lock; an immediate context already executed the passes and
                    // flushes only when asked.
                    if (deviceContextValue.TypeInfo == DeviceContextType.Deferred)
                    {
                        using var commandList = deviceContextValue.FinishCommandList(false);

                        lock (_device.Value)
                        {
                            _immediateContext.ExecuteCommandList(commandList, false);
                            if (flush)
                                _immediateContext.Flush();
                        }
                    }
                    else if (flush)
                    {
                        lock (_device.Value)
                        {
                            _immediateContext.Flush();
                        }
                    }

                    // White balance analysis runs on the immediate context after this frame's
                    // commands were submitted there, so it is ordered after this frame's passes.
                    foreach (var chainEntry in _effectChain)
                    {
                        if (chainEntry.EffectEntry.Effect is AnalyzeRawWhiteBalance analyzeRawWhiteBalance)
                        {
                            Log.Video.Trace(
                                "VideoEffectsRendererGpu: Calling PerformAnalysisOnImmediateContext for AnalyzeRawWhiteBalance effect");
                            analyzeRawWhiteBalance.PerformAnalysisOnImmediateContext(_immediateContext);
                        }
                    }
                }

                // Returns the chain's final texture, the same object on every call until the
                // pipeline is rebuilt.
                return Output;
            }
        }
    }

    /// <summary>
    /// Renders one image with optional previous/next frames bound as temporal context of the frame multiplier.
    /// Without temporal frames this falls back to <see cref="Render"/>.
    /// </summary>
    public IEffectTexture? RenderWithTemporalContext(
        Ref<NativeImage> image,
        Ref<NativeImage>? temporalPrevImage,
        Ref<NativeImage>? temporalNextImage,
        InterlaceOptions interlaceOptions = default,
        ImageProcessingTransforms? imageFilterTransforms = null,
        IVideoFilterProcessingStateModel? videoFilterProcessingStateModel = null,
        bool flush = false
    )
    {
        // All three references are disposed on exit; the optional ones only when present.
        using (image)
        using (temporalPrevImage)
        using (temporalNextImage)
        {
            // Without context frames the multiplier's old temporal textures are unbound and plain
            // Render does the work; Share gives Render its own reference because the using above
            // disposes this one.
            if (!temporalPrevImage.HasValue && !temporalNextImage.HasValue)
            {
                ClearExternalTemporalContext();
                return Render(image.Share(), imageFilterTransforms, videoFilterProcessingStateModel, flush);
            }

            imageFilterTransforms ??= _inputTransforms;

            using (_syncRoot.EnterScope())
            {
                var deviceContextValue = _deviceContext.Value;
                lock (deviceContextValue)
                {
                    var mediaType = image.Value.MediaType;
                    if (InputMediaType is null)
                    {
                        Configure(imageFilterTransforms, mediaType, videoFilterProcessingStateModel);
                    }

                    if (!mediaType.Equals(InputMediaType))
                    {
                        Configure(imageFilterTransforms, mediaType, videoFilterProcessingStateModel);
                    }

                    if (InputMediaType is null)
                        return null;

                    UpdatePipeline(mediaType, imageFilterTransforms, videoFilterProcessingStateModel)
                        .UploadImage(image.Value, _deviceContext.Value);

                    // Metadata and temporal textures are bound before the passes render, so the
                    // multiplier uses this frame's neighbours.
                    var frameMultiplier = FindFrameMultiplierEffect();
                    if (frameMultiplier is not null)
                    {
                        frameMultiplier.SetFrameMetadata(interlaceOptions);

                        // Missing transforms mean 8-bit context frames, unless the source format
                        // makes the converter switch to F16.
                        var useF16 = imageFilterTransforms?.UseF16Processing ?? false;
                        UploadTemporalContext(frameMultiplier, temporalPrevImage, temporalNextImage,
                            image.Value.Size.Size.Width, image.Value.Size.Size.Height, deviceContextValue, useF16);
                    }

                    // From here the sequence matches Render: passes in chain order with the
                    // requested output index, submission, then white balance analysis.
                    var targetOutputIndex = imageFilterTransforms?.DeinterlaceFilter?.TargetOutputIndex ?? 0;
                    foreach (var chainEntry in _effectChain)
                    {
                        if (chainEntry.EffectEntry.Effect is IFrameMultiplierEffect multiplier)
                        {
                            multiplier.RenderOutputFrame(targetOutputIndex, deviceContextValue);
                        }
                        else
                        {
                            chainEntry.EffectEntry.Effect.Render(deviceContextValue);
                        }
                    }

                    if (deviceContextValue.TypeInfo == DeviceContextType.Deferred)
                    {
                        using var commandList = deviceContextValue.FinishCommandList(false);

                        lock (_device.Value)
                        {
                            _immediateContext.ExecuteCommandList(commandList, false);
                            if (flush)
                                _immediateContext.Flush();
                        }
                    }
                    else if (flush)
                    {
                        lock (_device.Value)
                        {
                            _immediateContext.Flush();
                        }
                    }

                    foreach (var chainEntry in _effectChain)
                    {
                        if (chainEntry.EffectEntry.Effect is AnalyzeRawWhiteBalance analyzeRawWhiteBalance)
                        {
                            analyzeRawWhiteBalance.PerformAnalysisOnImmediateContext(_immediateContext);
                        }
                    }
                }

                return Output;
            }
        }
    }

    /// <summary>
    /// Renders one image and reports every output frame through <paramref name="outputCallback"/>.
    /// </summary>
    /// <returns>The number of output frames produced.</returns>
    public int RenderMultiple(Ref<NativeImage> image, TimeSpan inputTimeStart, TimeSpan inputTimeEnd,
        ImageProcessingTransforms? imageFilterTransforms = null,
        IVideoFilterProcessingStateModel? videoFilterProcessingStateModel = null,
        Action<IEffectTexture?, TimeSpan, TimeSpan>? outputCallback = null, bool flush = false)
    {
        // Delegates with no context frames and default interlace options, which leaves the
        // multiplier's temporal context unbound.
        return RenderMultipleWithTemporalContext(image, inputTimeStart, inputTimeEnd, null, null, default,
            imageFilterTransforms, videoFilterProcessingStateModel, outputCallback, flush);
    }

    /// <summary>
    /// Renders one image with optional temporal context frames and reports every output frame through
    /// <paramref name="outputCallback"/>.
    /// </summary>
    /// <returns>The number of output frames produced.</returns>
    public int RenderMultipleWithTemporalContext(
        Ref<NativeImage> image, TimeSpan inputTimeStart, TimeSpan inputTimeEnd,
        Ref<NativeImage>? temporalPrevImage,
        Ref<NativeImage>? temporalNextImage,
        InterlaceOptions interlaceOptions = default,
        ImageProcessingTransforms? imageFilterTransforms = null,
        IVideoFilterProcessingStateModel? videoFilterProcessingStateModel = null,
        Action<IEffectTexture?, TimeSpan, TimeSpan>? outputCallback = null,
        bool flush = false
    )
    {
        using (image)
        using (temporalPrevImage)
        using (temporalNextImage)
        {
            // Null transforms reuse those of the last rebuild.
            imageFilterTransforms ??= _inputTransforms;

            using (_syncRoot.EnterScope())
            {
                var deviceContextValue = _deviceContext.Value;
                lock (deviceContextValue)
                {
                    var mediaType = image.Value.MediaType;
                    if (InputMediaType is null)
                    {
                        Configure(imageFilterTransforms, mediaType, videoFilterProcessingStateModel);
                    }

                    if (!mediaType.Equals(InputMediaType))
                    {
                        Configure(imageFilterTransforms, mediaType, videoFilterProcessingStateModel);
                    }

                    // Returns zero frames, without invoking the callback, when the renderer is
                    // left unconfigured.
                    if (InputMediaType is null)
                        return 0;

                    // The upload effect is kept rather than used at once, because the frame
                    // multiplier path uploads the image itself.
                    var upload = UpdatePipeline(mediaType, imageFilterTransforms, videoFilterProcessingStateModel);

                    var frameMultiplier = FindFrameMultiplierEffect();
                    if (frameMultiplier is not null)
                    {
                        // Interlace metadata is set before any temporal context is bound and
                        // before rendering.
                        frameMultiplier.SetFrameMetadata(interlaceOptions);

                        if (temporalPrevImage.HasValue || temporalNextImage.HasValue)
                        {
                            var useF16 = imageFilterTransforms?.UseF16Processing ?? false;
                            UploadTemporalContext(frameMultiplier, temporalPrevImage, temporalNextImage,
                                image.Value.Size.Size.Width, image.Value.Size.Size.Height, deviceContextValue, useF16);
                        }
                        else
                        {
                            // Absent context frames unbind any previous ones, so the multiplier
                            // does not use textures from an earlier call.
                            frameMultiplier.SetTemporalContext(null, null);
                        }

                        // The multiplier path decides how many outputs are produced and may return
                        // zero while its buffer fills.
                        return RenderMultipleWithGpuFrameMultiplier(image.Value, inputTimeStart, inputTimeEnd, upload,
                            frameMultiplier, deviceContextValue, imageFilterTransforms, outputCallback, flush);
                    }

                    // Without a multiplier the chain runs once and yields one output spanning the
                    // whole input interval.
                    upload.UploadImage(image.Value, deviceContextValue);
                    RenderEffectChain(deviceContextValue, flush);

                    outputCallback?.Invoke(Output, inputTimeStart, inputTimeEnd);

                    return 1;
                }
            }
        }
    }

    /// <summary>
    /// Renders every entry with Render only, so it fits chains without a frame multiplier; then
    /// submits and runs white balance analysis like the other render paths.
    /// </summary>
    private void RenderEffectChain(DeviceContext deviceContextValue, bool flush)
    {
        foreach (var chainEntry in _effectChain)
        {
            chainEntry.EffectEntry.Effect.Render(deviceContextValue);
        }

        if (deviceContextValue.TypeInfo == DeviceContextType.Deferred)
        {
            using var commandList = deviceContextValue.FinishCommandList(false);

            lock (_device.Value)
            {
                _immediateContext.ExecuteCommandList(commandList, false);
                if (flush)
                    _immediateContext.Flush();
            }
        }
        else if (flush)
        {
            lock (_device.Value)
            {
                _immediateContext.Flush();
            }
        }

        foreach (var chainEntry in _effectChain)
        {
            if (chainEntry.EffectEntry.Effect is AnalyzeRawWhiteBalance analyzeRawWhiteBalance)
            {
                Log.Video.Trace(
                    "VideoEffectsRendererGpu: Calling PerformAnalysisOnImmediateContext for AnalyzeRawWhiteBalance effect");
                analyzeRawWhiteBalance.PerformAnalysisOnImmediateContext(_immediateContext);
            }
        }
    }

    /// <summary>
    /// Returns the first multiplier in chain order; any later one is ignored.
    /// </summary>
    private IFrameMultiplierEffect? FindFrameMultiplierEffect()
    {
        for (var index = 0; index < _effectChain.Count; index++)
        {
            if (_effectChain[index].EffectEntry.Effect is IFrameMultiplierEffect frameMultiplier)
                return frameMultiplier;
        }

        return null;
    }

    /// <summary>
    /// Index counterpart used to split the chain into passes before and after the multiplier; -1
    /// when absent.
    /// </summary>
    private int FindFrameMultiplierEffectIndex()
    {
        for (var index = 0; index < _effectChain.Count; index++)
        {
            if (_effectChain[index].EffectEntry.Effect is IFrameMultiplierEffect)
                return index;
        }

        return -1;
    }

    /// <summary>
    /// Renders the chain up to the frame multiplier once, then renders the effects after it for every output frame
    /// (or only the requested one) and reports each output with its share of the input time span.
    /// </summary>
    private int RenderMultipleWithGpuFrameMultiplier(NativeImage image, TimeSpan inputTimeStart, TimeSpan inputTimeEnd,
        IUpload uploadEffect, IFrameMultiplierEffect frameMultiplier, DeviceContext deviceContextValue,
        ImageProcessingTransforms? imageFilterTransforms,
        Action<IEffectTexture?, TimeSpan, TimeSpan>? outputCallback, bool flush)
    {
        var outputFrameCount = frameMultiplier.OutputFrameCount;
        var frameMultiplierIndex = FindFrameMultiplierEffectIndex();
        if (frameMultiplierIndex < 0)
            throw new InvalidOperationException("Frame multiplier not found in effect chain");

        var targetOutputIndex = imageFilterTransforms?.DeinterlaceFilter?.TargetOutputIndex;
        // A target index counts only inside the multiplier's output range. Example: with two
        // outputs, index 1 renders only output 1 and returns 1, while index 5 falls back to
        // rendering both and returns 2.
        var renderSingleOutput = targetOutputIndex.HasValue && targetOutputIndex.Value < outputFrameCount;

        // Each output gets an equal share of the input span in whole ticks. Example: 400000 ticks
        // over two outputs gives 200000 each, so output 1 covers start plus 200000 to start plus
        // 400000; integer division drops any remainder.
        var inputDuration = inputTimeEnd - inputTimeStart;
        var outputDuration = outputFrameCount > 1
            ? TimeSpan.FromTicks(inputDuration.Ticks / outputFrameCount)
            : inputDuration;

        // The upload and every pass before the multiplier run once per input image.
        uploadEffect.UploadImage(image, deviceContextValue);

        for (var index = 0; index < frameMultiplierIndex; index++)
        {
            _effectChain[index].EffectEntry.Effect.Render(deviceContextValue);
        }

        var frameMultiplierEntry = _effectChain[frameMultiplierIndex];
        // The multiplier needs a predecessor to read from, so it cannot be the first entry.
        if (frameMultiplierIndex <= 0)
            throw new InvalidOperationException("Frame multiplier requires previous effect output");

        // Input is the current texture of the preceding entry's swap chain and output the
        // multiplier's own; both are rebound on every call.
        var inputTexture = _effectChain[frameMultiplierIndex - 1].SwapChain.CurrentTexture;
        var outputTexture = frameMultiplierEntry.SwapChain.CurrentTexture;
        frameMultiplier.SetInputOutput(inputTexture, outputTexture);
        // Output zero is rendered first even when a different single index is requested.
        frameMultiplier.RenderOutputFrame(0, deviceContextValue);

        // While the multiplier still reports it cannot output, zero frames are returned and the
        // callback is not invoked.
        if (!frameMultiplier.CanOutput)
        {
            Log.Video.Trace("RenderMultipleWithGpuFrameMultiplier: Frame multiplier primed buffer, no output yet");
            return 0;
        }

        // Single-output mode renders only the requested index; otherwise every index from zero to
        // the output count.
        var firstOutputIndex = renderSingleOutput ? targetOutputIndex!.Value : 0;
        var endOutputIndex = renderSingleOutput ? targetOutputIndex!.Value + 1 : outputFrameCount;

        for (var outputIndex = firstOutputIndex; outputIndex < endOutputIndex; outputIndex++)
        {
            // Output zero was already rendered above, so only later indices render the multiplier
            // again before the downstream passes.
            if (outputIndex != 0)
            {
                frameMultiplier.RenderOutputFrame(outputIndex, deviceContextValue);
            }

            // Passes after the multiplier run once per output, turning each multiplier output into
            // the final texture.
            for (var index = frameMultiplierIndex + 1; index < _effectChain.Count; index++)
            {
                _effectChain[index].EffectEntry.Effect.Render(deviceContextValue);
            }

            // Only the last output index flushes when a flush was requested; earlier outputs are
            // submitted without one.
            var flushThisOutput = flush && outputIndex == outputFrameCount - 1;

            // Each output is submitted on its own, so its commands reach the immediate context
            // before the callback runs.
            if (deviceContextValue.TypeInfo == DeviceContextType.Deferred)
            {
                using var commandList = deviceContextValue.FinishCommandList(false);

                lock (_device.Value)
                {
                    _immediateContext.ExecuteCommandList(commandList, false);
                    if (flushThisOutput)
                        _immediateContext.Flush();
                }
            }
            else if (flushThisOutput)
            {
                lock (_device.Value)
                {
                    _immediateContext.Flush();
                }
            }

            foreach (var chainEntry in _effectChain)
            {
                if (chainEntry.EffectEntry.Effect is AnalyzeRawWhiteBalance analyzeRawWhiteBalance)
                {
                    analyzeRawWhiteBalance.PerformAnalysisOnImmediateContext(_immediateContext);
                }
            }

            // The callback receives the same Output texture for every index; the next iteration's
            // passes overwrite its contents.
            var outputStart = inputTimeStart + TimeSpan.FromTicks(outputDuration.Ticks * outputIndex);
            var outputEnd = outputStart + outputDuration;
            outputCallback?.Invoke(Output, outputStart, outputEnd);
        }

        // Counts outputs after the multiplier reported it can output, matching the loop range
        // above.
        return renderSingleOutput ? 1 : outputFrameCount;
    }

    /// <summary>
    /// Sets the input media type and rebuilds the effect pipeline for the given transforms.
    /// </summary>
    public void Configure(ImageProcessingTransforms? transforms, ImageMediaType inputMediaType,
        IVideoFilterProcessingStateModel? videoFilterProcessingStateModel)
    {
        // Takes the same lock as rendering; render methods call this while already holding it,
        // which System.Threading.Lock allows for the thread that owns it.
        using var _ = _syncRoot.EnterScope();

        // Set before the rebuild so the output pixel aspect derived during it can read the input's
        // aspect; a failed rebuild resets it to null.
        InputMediaType = inputMediaType;
        UpdatePipeline(inputMediaType, transforms, videoFilterProcessingStateModel);
    }

    /// <summary>
    /// Pairs an effect with the description of the texture it renders into.
    /// </summary>
    public record struct EffectEntry(IEffect Effect, Texture2DDescription OutputTexDesc);

    /// <summary>
    /// Chain entry after the swap chain list attached the textures for that description.
    /// </summary>
    public record struct EffectEntryWithSwapChain(EffectEntry EffectEntry, SwapChain SwapChain);

    /// <summary>
    /// Created on the first call that binds context frames and kept until Dispose.
    /// </summary>
    private TemporalContextTextures? _temporalContext;
    /// <summary>
    /// Temporal frame converters for the previous and next context frames.
    /// </summary>
    private TemporalFrameConverter? _temporalPrevConverter;
    private TemporalFrameConverter? _temporalNextConverter;

    /// <summary>
    /// Manages GPU textures for temporal context frames.
    /// Has separate textures for prev and next with SRVs (used by the GPU effect system).
    /// Reuses textures when dimensions and format match; recreates only on shape change.
    /// On every call the frame data is copied into these textures.
    /// </summary>
    private sealed class TemporalContextTextures : IDisposable
    {
        private readonly SharpDX.Direct3D11.Device _device;
        private SharpDX.Direct3D11.Texture2D? _prevTexture;
        private SharpDX.Direct3D11.Texture2D? _nextTexture;
        private SharpDX.Direct3D11.ShaderResourceView? _prevSrv;
        private SharpDX.Direct3D11.ShaderResourceView? _nextSrv;
        private MelraLin.Video.Filtering.DirectX.EffectSystem.EffectTextureWrapper? _prevWrapper;
        private MelraLin.Video.Filtering.DirectX.EffectSystem.EffectTextureWrapper? _nextWrapper;
        /// <summary>
        /// Shape of the current textures; any mismatch with the next request triggers recreation.
        /// </summary>
        private int _width;
        private int _height;
        private SharpDX.DXGI.Format _format;

        public TemporalContextTextures(SharpDX.Direct3D11.Device device)
        {
            _device = device;
        }

        /// <summary>
        /// Wrappers handed to the frame multiplier; recreation replaces them, and
        /// UploadTemporalContext rebinds the current ones on each call.
        /// </summary>
        public MelraLin.Video.Filtering.DirectX.EffectSystem.IEffectTexture? PrevTexture => _prevWrapper;
        public MelraLin.Video.Filtering.DirectX.EffectSystem.IEffectTexture? NextTexture => _nextWrapper;

        /// <summary>
        /// Copies upstream frame textures into internal temporal context textures.
        /// The internal textures are recreated when size or format changes.
        /// </summary>
        public void UpdateFromTextures(
            int width, int height,
            MelraLin.Video.Filtering.DirectX.EffectSystem.IEffectTexture? prevTexture,
            MelraLin.Video.Filtering.DirectX.EffectSystem.IEffectTexture? nextTexture,
            SharpDX.Direct3D11.DeviceContext ctx
        )
        {
            // Format follows the previous texture, else the next, else BGRA8; from the converters
            // it is float in F16 mode and BGRA8 otherwise.
            var format = prevTexture?.Texture.Description.Format
                ?? (nextTexture?.Texture.Description.Format ?? SharpDX.DXGI.Format.B8G8R8A8_UNorm);

            // Recreated when no textures exist yet or the requested width, height or format
            // changed.
            if (_prevTexture == null || _width != width || _height != height || _format != format)
            {
                RecreateTextures(width, height, format);
            }

            // Each side is copied with CopyResource, which needs matching size and format; a side
            // without a source keeps its earlier contents.
            if (prevTexture != null && _prevTexture != null)
            {
                ctx.CopyResource(prevTexture.Texture, _prevTexture);
            }

            if (nextTexture != null && _nextTexture != null)
            {
                ctx.CopyResource(nextTexture.Texture, _nextTexture);
            }
        }

        private void RecreateTextures(int width, int height, SharpDX.DXGI.Format format)
        {
            // Old views, textures and wrappers are released before the new set is built; both
            // sides always share one description.
            _prevSrv?.Dispose();
            _nextSrv?.Dispose();
            _prevTexture?.Dispose();
            _nextTexture?.Dispose();
            _prevWrapper?.Dispose();
            _nextWrapper?.Dispose();

            _width = width;
            _height = height;
            _format = format;

            // Only sampled by effects and filled by copies, so shader-resource binding alone is
            // enough.
            var desc = new SharpDX.Direct3D11.Texture2DDescription
            {
                Width = width,
                Height = height,
                ArraySize = 1,
                MipLevels = 1,
                Format = format,
                BindFlags = SharpDX.Direct3D11.BindFlags.ShaderResource,
                CpuAccessFlags = SharpDX.Direct3D11.CpuAccessFlags.None,
                SampleDescription = new SharpDX.DXGI.SampleDescription(1, 0),
                Usage = SharpDX.Direct3D11.ResourceUsage.Default,
                OptionFlags = SharpDX.Direct3D11.ResourceOptionFlags.None
            };

            _prevTexture = new SharpDX.Direct3D11.Texture2D(_device, desc);
            _nextTexture = new SharpDX.Direct3D11.Texture2D(_device, desc);

            _prevSrv = new SharpDX.Direct3D11.ShaderResourceView(_device, _prevTexture);
            _nextSrv = new SharpDX.Direct3D11.ShaderResourceView(_device, _nextTexture);

            _prevWrapper = new MelraLin.Video.Filtering.DirectX.EffectSystem.EffectTextureWrapper(_prevTexture, _prevSrv);
            _nextWrapper = new MelraLin.Video.Filtering.DirectX.EffectSystem.EffectTextureWrapper(_nextTexture, _nextSrv);

            Log.Video.Debug(
                $"TemporalContextTextures: Created textures {width}x{height} {format}");
        }

        /// <summary>
        /// Null-conditional calls let this run even when no textures were ever created.
        /// </summary>
        public void Dispose()
        {
            _prevSrv?.Dispose();
            _nextSrv?.Dispose();
            _prevTexture?.Dispose();
            _nextTexture?.Dispose();
            _prevWrapper?.Dispose();
            _nextWrapper?.Dispose();
        }
    }

    /// <summary>
    /// Temporal frame converter: uploads a frame and converts it into an RGBA texture
    /// that can be used as temporal context.
    /// <para/>
    /// Not thread-safe - caller must ensure exclusive access (protected by syncRoot lock in RenderWithTemporalContext).
    /// </summary>
    private sealed class TemporalFrameConverter : IDisposable
    {
        private readonly SharpDX.Direct3D11.Device _device;
        private readonly IShaderCompiler _shaderCompiler;

        /// <summary>
        /// Upload effect, convert effect and output texture form one pipeline, rebuilt together.
        /// </summary>
        private MelraLin.Video.Filtering.DirectX.EffectSystem.IUpload? _uploadEffect;
        private MelraLin.Video.Filtering.DirectX.EffectSystem.IConvert? _convertEffect;
        /// <summary>
        /// Key of the current pipeline; null after a failed rebuild, so the next Convert retries.
        /// </summary>
        private MelraLin.Video.Core.ImageMediaType? _currentMediaType;
        private bool _currentUseF16;
        private EffectTexture? _outputTexture;

        public TemporalFrameConverter(SharpDX.Direct3D11.Device device, IShaderCompiler shaderCompiler)
        {
            _device = device;
            _shaderCompiler = shaderCompiler;
        }

        /// <summary>
        /// The output texture containing the converted frame data (F16 or BGRA8 depending on format).
        /// </summary>
        public IEffectTexture? OutputTexture => _outputTexture;

        /// <summary>
        /// Uploads the frame and converts it into the output texture.
        /// The converter pipeline is recreated when the media type or precision changes.
        /// </summary>
        public void Convert(MelraLin.Video.Core.NativeImage image, SharpDX.Direct3D11.DeviceContext ctx, bool useF16 = false)
        {
            var mediaType = image.MediaType;

            // Sources that need 16-bit processing always convert to float, overriding the caller's
            // flag.
            if (mediaType.ImageFormat.PixelFormat.Requires16BitProcessing())
            {
                useF16 = true;
            }

            // Rebuilds only on a media type or precision change. Example: repeated 8-bit frames of
            // one type reuse a single pipeline, while switching to F16 rebuilds it.
            if (_currentMediaType == null ||
                !_currentMediaType.Equals(mediaType) ||
                _currentUseF16 != useF16)
            {
                RecreateConverterPipeline(mediaType, useF16);
            }

            // A failed rebuild leaves OutputTexture null, so the caller binds nothing for this
            // side.
            if (_uploadEffect == null || _convertEffect == null || _outputTexture == null)
            {
                Log.Video.Warn("TemporalFrameConverter: Failed to create converter pipeline");
                return;
            }

            // The upload writes the image and the convert pass then fills the output texture, both
            // on the given context.
            _uploadEffect.UploadImage(image, ctx);
            _convertEffect.Render(ctx);
        }

        /// <summary>
        /// Recreates the upload + convert pipeline for the given media type.
        /// Uses a persistent output texture (SRV+RTV) via EffectTexture.
        /// </summary>
        private void RecreateConverterPipeline(MelraLin.Video.Core.ImageMediaType mediaType, bool useF16)
        {
            // State is reset before building, so an exception leaves the converter empty and
            // marked for a retry.
            _uploadEffect?.Dispose();
            _convertEffect?.Dispose();
            _outputTexture?.Dispose();

            _uploadEffect = null;
            _convertEffect = null;
            _outputTexture = null;
            _currentMediaType = null;
            _currentUseF16 = false;

            try
            {
                // Wraps the renderer's device in a Ref with a dummy counter for the factory and
                // the output texture.
                var wrappedDeviceRef = new Ref<SharpDX.Direct3D11.Device>(
                    _device, new DummyReferenceCounter(), true
                );

                var (upload, convert) = EffectFactory.CreateUploadConvertPair(
                    wrappedDeviceRef, mediaType, _shaderCompiler, DemosaicAlgorithmDefaults.Default
                );

                // Output is sized by the convert effect and may differ from the source size.
                var outputSize = convert.GetOutputSize(mediaType.Size);

                // Float output in F16 mode, otherwise BGRA8; this becomes the format of the
                // temporal textures that copy it.
                var outputFormat = useF16 ? SharpDX.DXGI.Format.R16G16B16A16_Float : SharpDX.DXGI.Format.B8G8R8A8_UNorm;

                var outputTexDesc = new SharpDX.Direct3D11.Texture2DDescription
                {
                    Width = outputSize.Width,
                    Height = outputSize.Height,
                    ArraySize = 1,
                    MipLevels = 1,
                    Format = outputFormat,
                    BindFlags = SharpDX.Direct3D11.BindFlags.ShaderResource | SharpDX.Direct3D11.BindFlags.RenderTarget,
                    CpuAccessFlags = SharpDX.Direct3D11.CpuAccessFlags.None,
                    SampleDescription = new SharpDX.DXGI.SampleDescription(1, 0),
                    Usage = SharpDX.Direct3D11.ResourceUsage.Default,
                    OptionFlags = SharpDX.Direct3D11.ResourceOptionFlags.None
                };

                _outputTexture = new EffectTexture(
                    wrappedDeviceRef, outputTexDesc, true, null, default, true
                );
                // The upload configures the convert to read the uploaded data and write into the
                // output texture.
                upload.ConfigureConvertEffect(convert, _outputTexture);

                _uploadEffect = upload;
                _convertEffect = convert;
                _currentMediaType = mediaType;
                _currentUseF16 = useF16;

                Log.Video.Debug(
                    $"TemporalFrameConverter: Created pipeline for {mediaType.ImageFormat.PixelFormat} {mediaType.Size} (F16={useF16})"
                );
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown; Convert then warns and skips this frame
                // instead of failing the render.
                Log.Video.Error(ex, "TemporalFrameConverter: Failed to create converter pipeline");

                _uploadEffect?.Dispose();
                _convertEffect?.Dispose();
                _outputTexture?.Dispose();

                _uploadEffect = null;
                _convertEffect = null;
                _outputTexture = null;
            }
        }

        /// <summary>
        /// Releases the pipeline objects; the device belongs to the renderer and is not disposed
        /// here.
        /// </summary>
        public void Dispose()
        {
            _uploadEffect?.Dispose();
            _convertEffect?.Dispose();
            _outputTexture?.Dispose();
        }
    }
}
