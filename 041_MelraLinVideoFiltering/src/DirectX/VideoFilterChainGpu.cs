/*
 * Runs decoded video frames through a GPU effect chain and exposes the last effect's texture as
 * the output. ProcessInput, Configure, Render, Clear and Dispose all serialize on one lock. When a
 * frame's media type or the transforms change, the chain is rebuilt. A CPU chain is put in front
 * only when deinterlacing is requested or the GPU converter cannot read the pixel format. The GPU
 * chain always starts with a format conversion effect. Optional crop, transform, denoise, remap,
 * lens-correct, gamma, unsharp and edge effects follow in a fixed order, rendering into three swap
 * chains sized for each stage.
 */
using System;
using System.Collections.Generic;
using MelraLin.Collect.Core.Video;
using MelraLin.Utils.Types;
using MelraLin.Utils.Utils;
using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg.Video;
using MelraLin.Video.Filtering.DirectX.Convert;
using MelraLin.Video.Filtering.DirectX.Effects;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.Filtering.DirectX.Extensions;
using MotionCatalyst.Logging;
using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;
using Device = SharpDX.Direct3D11.Device;
using Size2 = SharpDX.Size2;

namespace MelraLin.Video.Filtering.DirectX
{
    public sealed class VideoFilterChainGpu : IDisposable
    {
        /// <summary>
        /// Guards every piece of mutable state below. Pipeline rebuilds, uploads, renders, clears
        /// and disposal never overlap.
        /// </summary>
        private readonly object _syncRoot = new ();

        /// <summary>
        /// Verifies up front that the surface format can be a render target, a 2D texture and a
        /// shader-sampled resource. Every chain texture built by CreateChainTextureDescription uses
        /// this format in all three roles.
        /// </summary>
        public VideoFilterChainGpu(
            Ref<Device> device, 
            Ref<DeviceContext> deviceContext, 
            bool scaleToRemoveNonSquarePixels,
            Format surfaceFormat,
            ShaderCompilerCaching shaderCompiler)
        {
            _device = device;
            _deviceContext = deviceContext;
            _scaleToRemoveNonSquarePixels = scaleToRemoveNonSquarePixels;
            _surfaceFormat = surfaceFormat;
            _shaderCompiler = shaderCompiler ?? throw new ArgumentNullException(nameof(shaderCompiler));
            device.Value.AssertSupportsFormat(_surfaceFormat, FormatSupport.RenderTarget, FormatSupport.Texture2D,
                FormatSupport.ShaderSample);
        }

        /// <summary>
        /// Builds its own device context, deferred or immediate as chosen by CreateDeviceContext,
        /// and then delegates to the main constructor.
        /// </summary>
        public VideoFilterChainGpu(
            Ref<Device> device, 
            bool scaleToRemoveNonSquarePixels,
            Format surfaceFormat,
            ShaderCompilerCaching shaderCompiler,
            bool useDeferredContext = true)
            : this(device, 
                CreateDeviceContext(device.Value, useDeferredContext), 
                scaleToRemoveNonSquarePixels, 
                surfaceFormat,
                shaderCompiler)
        {
        }

        /// <summary>
        /// A deferred context records commands that Render and Clear later replay on the immediate
        /// context. Otherwise the device's existing immediate context is wrapped instead of a new
        /// one being created.
        /// </summary>
        public static Ref<DeviceContext> CreateDeviceContext(Device device, bool useDeferredContext)
        {
            if (useDeferredContext)
            {
                return new DeviceContext(device).Own();
            }
            else
            {
                return new Ref<DeviceContext>(device.ImmediateContext, new DummyRefObject());
            }
        }

        public VideoMediaType InputMediaType { get; private set; }

        /// <summary>
        /// Setting this property also recomputes OutputMediaType from the new texture's size.
        /// UpdatePipelineGpu first assigns null, which clears OutputMediaType, so the next non-null
        /// assignment always rebuilds it.
        /// </summary>
        private IEffectTexture? Output
        {
            get => _output;
            set
            {
                if (_output == value)
                {
                    return;
                }

                // Texture descriptions are compared by value, so a new texture with the same size
                // and format counts as unchanged.
                var changed = _output?.Texture?.Description != value?.Texture?.Description;
                _output = value;
                if (value?.Texture != null && (OutputMediaType == null || changed))
                {
                    var pixelAr = default(Rational);
                    if (InputMediaType != null)
                    {
                        // When non-square pixels are scaled away by the transform effect, the
                        // output pixels are square (ratio 1). Otherwise the input pixel aspect
                        // ratio carries through unchanged. It stays at the default value if no
                        // input type has been configured yet.
                        pixelAr = _scaleToRemoveNonSquarePixels ? Rational.One : InputMediaType.PixelAR;
                    }

                    OutputMediaType = VideoMediaType.Cache.CreateCached(
                        new VideoFormat(VideoPixelFormatEnum.Bgra, MelraLin.MotionCatalyst.DomainModel.Video.ColorRange.Full, MelraLin.MotionCatalyst.DomainModel.Video.ColorSpace.Unknown), 
                        false, 
                        new Size(_output.Texture.Description.Width, _output.Texture.Description.Height), 
                        pixelAr);
                }
                else
                {
                    OutputMediaType = null;
                }
            }
        }

        public VideoMediaType? OutputMediaType { 
            get;
            private set;
        }

        /// <summary>
        /// Falls back to 1 when no CPU chain is active.
        /// </summary>
        public Rational OutputTimeBase => _videoFilterChainCpu?.OutputTimeBase ?? Rational.One;

        public Device Device => _device.Value;

        readonly List<IEffect> _effectChain = new();
        private readonly bool _scaleToRemoveNonSquarePixels;
        private readonly Format _surfaceFormat;
        private Crop? _crop;
        private EffectConvert? _formatConversion;
        private Gamma? _gamma;
        private bool _isDisposed;
        private TransformEffect? _matrixTransformEffect;
        private IEffectTexture? _output;
        private SwapChain? _swapChainA;
        private SwapChain? _swapChainB;
        private SwapChain? _swapChainC;
        private Unsharp? _unsharp;
        private VideoFilterChainCpu? _videoFilterChainCpu;
        private LensCorrect? _lensCorrect;
        private Effects.Denoise? _denoise;
        private VideoMediaType? _inputMediaType;
        private ImageProcessingTransforms? _inputTransforms;
        private ShowEdges? _showEdges;
        private readonly ShaderCompilerCaching _shaderCompiler;
        private readonly Ref<Device> _device;
        private readonly Ref<DeviceContext> _deviceContext;
        private Effects.Remap? _remap;

        /// <summary>
        /// Rebuilds only when the media type or the transforms differ from the last call, so
        /// ProcessInput can call this on every frame cheaply. The CPU stage is decided first
        /// because its output type becomes the GPU chain's input.
        /// </summary>
        private void UpdatePipeline(VideoMediaType inputMediaType, ImageProcessingTransforms inputTransforms)
        {
            if (inputMediaType == null) throw new ArgumentNullException(nameof(inputMediaType));
            if (inputMediaType.Equals(_inputMediaType) && Equals(_inputTransforms, inputTransforms))
            {
                return;
            }

            Log.Video.Debug($"InputMediaType: {inputMediaType}, Transforms: {inputTransforms}");
            _inputMediaType = inputMediaType;
            _inputTransforms = inputTransforms;

            var transformsGpu = UpdatePipelineCpu(inputMediaType, inputTransforms);

            if (_videoFilterChainCpu != null)
            {
                UpdatePipelineGpu(_videoFilterChainCpu.OutputMediaType, transformsGpu);
            }
            else
            {
                UpdatePipelineGpu(inputMediaType, transformsGpu);
            }
        }

        /// <summary>
        /// Clears the effect list and re-adds effects in a fixed order: conversion, crop,
        /// transform, denoise, remap, lens correct, gamma, unsharp, show edges. An effect whose
        /// transform is absent is disposed and nulled. An existing effect is kept and only has its
        /// parameters updated, unless a structural setting differs, such as the denoise window
        /// radius.
        /// </summary>
        private void UpdatePipelineGpu(VideoMediaType inputMediaType, ImageProcessingTransforms transforms)
        {
            Output = null;

            _effectChain.Clear();
            // The converter is recreated only when its input media type changes. If the format is
            // not directly convertible, the converter reads the CPU chain's output type instead.
            if (_formatConversion == null || !_formatConversion.InputMediaType.Equals(inputMediaType))
            {
                if(!EffectConvertFactory.CanConvert(inputMediaType.VideoFormat))
                {
                    _formatConversion?.Dispose();
                    _formatConversion = EffectConvertFactory.Create(_device.Share(), _videoFilterChainCpu!.OutputMediaType, _shaderCompiler);
                }
                else
                {
                    _formatConversion?.Dispose();
                    _formatConversion = EffectConvertFactory.Create(_device.Share(), inputMediaType, _shaderCompiler);
                }
            }

            _effectChain.Add(_formatConversion);

            // The conversion output size defines swap chain A. Chain A holds a single slot because
            // only the converter renders into it.
            var chainSize = new Size2(
                _formatConversion.OutputMediaType.Size.Width, 
                _formatConversion.OutputMediaType.Size.Height);
            var chainTextureDescription = CreateChainTextureDescription(chainSize);
            if (_swapChainA == null || _swapChainA.Description != chainTextureDescription)
            {
                _swapChainA?.Dispose();
                _swapChainA = new SwapChain(
                    _device.Share(), 
                    chainTextureDescription,
                    1);
            }

            var destSize1 = new Size2(_swapChainA.Description.Width, _swapChainA.Description.Height);
            // An empty crop is treated like no crop, so the crop stage and its texture size change
            // are skipped.
            if (transforms.CropFilter != null && !transforms.CropFilter.IsEmpty)
            {
                _crop ??= new Crop(_device.Share(), _shaderCompiler);
                _crop.Cropping = new CropParameters
                {
                    CropLeft = transforms.CropFilter.CropLeft,
                    CropRight = transforms.CropFilter.CropRight,
                    CropTop = transforms.CropFilter.CropTop,
                    CropBottom = transforms.CropFilter.CropBottom
                };

                destSize1 = _crop.CalculateOutputSize(chainSize);
                _effectChain.Add(_crop);
            }
            else
            {
                _crop?.Dispose();
                _crop = null;
            }

            var cropTextureDescription = CreateChainTextureDescription(destSize1);

            // Non-square pixel removal is folded into the transform effect as a scale by the input
            // pixel aspect ratio. A clip with square pixels, no rotation, no flip and no mirror
            // therefore leaves the transform stage out.
            var useBigPixelConversion = _scaleToRemoveNonSquarePixels && !inputMediaType.PixelAR.IsOne;
            var destSize2 = new Size2(destSize1.Width, destSize1.Height);
            // A rotation of exactly 0 degrees does not enable the transform; any non-zero angle,
            // positive or negative, does.
            if ((transforms.RotateFilter?.Degrees is > 0 or < 0 || transforms.Flip || transforms.Mirror) || useBigPixelConversion)
            {
                _matrixTransformEffect ??= new TransformEffect(_device.Share(), _shaderCompiler);
                _matrixTransformEffect.Params = new TransformParameters
                {
                    Flip = transforms.Flip,
                    Mirror = transforms.Mirror,
                    Degrees = transforms.RotateFilter?.Degrees ?? 0,
                    Scale = useBigPixelConversion ? inputMediaType.PixelAR : Rational.One
                };
                destSize2 = _matrixTransformEffect.CalculateOutputSize(destSize1);
                _effectChain.Add(_matrixTransformEffect);
            }
            else
            {
                _matrixTransformEffect?.Dispose();
                _matrixTransformEffect = null;
            }

            // Every effect after the transform keeps its size, so they all share this one
            // description, which swap chain C uses.
            var intermediateTextureDescription = CreateChainTextureDescription(destSize2);

            if (transforms.DenoiseFilter != null)
            {
                if (_denoise == null || transforms.DenoiseFilter.WindowRadius != _denoise.WindowRadius)
                {
                    _denoise?.Dispose();
                    _denoise = new Effects.Denoise(_device.Share(), transforms.DenoiseFilter.WindowRadius, _shaderCompiler);
                }
                _denoise.Parameters.Value = new Effects.Denoise.Params(transforms.DenoiseFilter);
                _effectChain.Add(_denoise);
            }
            else
            {
                _denoise?.Dispose();
                _denoise = null;
            }

            if (transforms.LensIntrinsicsCorrectFilter != null)
            {
                if (_remap == null)
                {
                    _remap = new Remap(_device.Share(), _shaderCompiler);
                }

                // The remap parameters are pushed only when the filter values differ, which avoids
                // redoing that update on every rebuild.
                if (_remap.FilterValues?.Equals(transforms.LensIntrinsicsCorrectFilter) != true )
                {
                    _remap.UpdateParameters(transforms.LensIntrinsicsCorrectFilter);
                }
                _effectChain.Add(_remap);
            }
            else
            {
                _remap?.Dispose();
                _remap = null;
            }

            if (transforms.LensCorrectFilter != null)
            {
                if (_lensCorrect == null)
                {
                    _lensCorrect = new LensCorrect(_device.Share(), _shaderCompiler);
                }
                _lensCorrect.Parameters.Value = new LensCorrect.Params(transforms.LensCorrectFilter);
                _effectChain.Add(_lensCorrect);
            }
            else
            {
                _lensCorrect?.Dispose();
                _lensCorrect = null;
            }

            if (transforms.GammaFilter != null)
            {
                if (_gamma == null)
                {
                    _gamma = new Gamma(_device.Share(), _shaderCompiler);
                }
                _gamma.Parameters.Value = new Gamma.GammaParameters
                {
                    Gamma = (float)transforms.GammaFilter.Gamma
                };
                _effectChain.Add(_gamma);
            }
            else
            {
                _gamma?.Dispose();
                _gamma = null;
            }

            if (transforms.UnsharpFilter != null)
            {
                if (_unsharp == null)
                {
                    _unsharp = new Unsharp(_device.Share(), _shaderCompiler);
                }
                _unsharp.Sharpness = transforms.UnsharpFilter.LumaAmount;
                _unsharp.Taps = (transforms.UnsharpFilter.ChromaSizeX, transforms.UnsharpFilter.ChromaSizeY);
                _effectChain.Add(_unsharp);
            }
            else
            {
                _unsharp?.Dispose();
                _unsharp = null;
            }

            if (transforms.ShowEdges != null)
            {
                if (_showEdges == null)
                {
                    _showEdges = new ShowEdges(_device.Share(), _shaderCompiler);
                }
                _showEdges.Parameters.Value = new ShowEdges.Params(transforms.ShowEdges);
                _effectChain.Add(_showEdges);
            }
            else
            {
                _showEdges?.Dispose();
                _showEdges = null;
            }

            // Each swap chain gets one slot for every effect that will call Swap on it. For
            // example, crop plus gamma plus unsharp gives B a count of 1 and C a count of 2.
            var swapChainBCapacity = 0;
            swapChainBCapacity += _crop != null ? 1 : 0;

            var swapChainCCapacity = 0;
            swapChainCCapacity += _matrixTransformEffect != null ? 1 : 0;
            swapChainCCapacity += _denoise != null ? 1 : 0;
            swapChainCCapacity += _remap != null ? 1 : 0;
            swapChainCCapacity += _lensCorrect != null ? 1 : 0;
            swapChainCCapacity += _gamma != null ? 1 : 0;
            swapChainCCapacity += _unsharp != null ? 1 : 0;
            swapChainCCapacity += _showEdges != null ? 1 : 0;

            // A swap chain is rebuilt if its size, format or slot count no longer matches. It is
            // left null when no effect uses it, which is why later calls pass B and C only inside
            // their null checks.
            if (_swapChainB == null || _swapChainB.Description != cropTextureDescription || _swapChainB.Count != swapChainBCapacity)
            {
                _swapChainB?.Dispose();
                _swapChainB = null;
                if (swapChainBCapacity > 0)
                {
                    _swapChainB = new SwapChain(
                        _device.Share(), 
                        cropTextureDescription, 
                        swapChainBCapacity);
                }
            }

            if (_swapChainC == null || _swapChainC.Description != intermediateTextureDescription || _swapChainC.Count != swapChainCCapacity)
            {
                _swapChainC?.Dispose();
                _swapChainC = null;
                if (swapChainCCapacity > 0)
                {
                    _swapChainC = new SwapChain(
                        _device.Share(), 
                        intermediateTextureDescription, 
                        swapChainCCapacity);
                }
            }

            // The converter is passed no previous effect because it takes its input from uploaded
            // frames rather than from another texture.
            IEffect? current = ChainFilter(null, _formatConversion, _swapChainA);

            if (_crop != null)
            {
                current = ChainFilter(current, _crop, _swapChainB!);
            }

            if (_matrixTransformEffect != null)
            {
                current = ChainFilter(current, _matrixTransformEffect, _swapChainC);
            }

            if (_denoise != null)
            {
                current = ChainFilter(current, _denoise, _swapChainC);
            }

            if (_remap != null)
            {
                current = ChainFilter(current, _remap, _swapChainC);
            }

            if (_lensCorrect != null)
            {
                current = ChainFilter(current, _lensCorrect, _swapChainC);
            }

            if (_gamma != null)
            {
                current = ChainFilter(current, _gamma, _swapChainC);
            }

            if (_unsharp != null)
            {
                current = ChainFilter(current, _unsharp, _swapChainC);
            }

            if (_showEdges != null)
            {
                current = ChainFilter(current, _showEdges, _swapChainC);
            }

            // The last chained effect's texture becomes the public output and triggers the
            // OutputMediaType update.
            Output = current.Output;
        }

        /// <summary>
        /// Textures are both render targets and shader resources, so one effect can draw into a
        /// texture that the next effect then samples. Each has a single mip level, no
        /// multisampling, no CPU access, and carries the shared resource flag.
        /// </summary>
        private Texture2DDescription CreateChainTextureDescription(Size2 sizeA)
        {
            var chainTextureDescription = new Texture2DDescription
            {
                BindFlags = BindFlags.RenderTarget | BindFlags.ShaderResource,
                Format = _surfaceFormat,
                Width = sizeA.Width,
                Height = sizeA.Height,
                MipLevels = 1,
                SampleDescription = new SampleDescription(1, 0),
                Usage = ResourceUsage.Default,
                OptionFlags = ResourceOptionFlags.Shared,
                CpuAccessFlags = CpuAccessFlags.None, 
                ArraySize = 1
            };
            return chainTextureDescription;
        }

        /// <summary>
        /// An input/output effect reads the previous effect's output and writes into a slot taken
        /// from the given swap chain. An output-only effect must come first in the chain and
        /// otherwise throws. An effect implementing neither interface is returned without being
        /// wired.
        /// </summary>
        private IEffect ChainFilter(IEffect? prevFilter, IEffect nextFilter, SwapChain swapChain)
        {
            if (nextFilter is IEffectInputOutput inputOutput)
            {
                inputOutput.SetInputOutput(prevFilter!.Output, swapChain.Swap());
            }

            if (nextFilter is IEffectOutput output)
            {
                if (prevFilter != null)
                {
                    throw new ArgumentException("Output filter can not handle input", nameof(prevFilter));
                }
                output.SetOutput(swapChain.Swap());
            }
            return nextFilter;
        }

        /// <summary>
        /// Takes ownership of the frame reference and disposes it when the lock is released. A
        /// shared reference is passed on for upload. Omitted transforms fall back to the last ones
        /// applied.
        /// </summary>
        public void ProcessInput(IRef<IVideoFrame> videoFrame, ImageProcessingTransforms imageFilterTransforms = null)
        {
            if (videoFrame == null) throw new ArgumentNullException(nameof(videoFrame));
            imageFilterTransforms ??= _inputTransforms;

            lock (_syncRoot)
            {
                using var _ = videoFrame;
                var mediaType = videoFrame.Value.MediaType;
                if (InputMediaType == null)
                {
                    Configure(imageFilterTransforms, mediaType);
                }

                // A change in media type, such as a new resolution or pixel format mid-stream,
                // reconfigures the chain before the frame is uploaded.
                if (!mediaType.Equals(InputMediaType))
                {
                    Configure(imageFilterTransforms, mediaType);
                }

                UpdatePipeline(mediaType, imageFilterTransforms);

                // With a CPU stage, the frame is uploaded from the CPU chain's callback rather
                // than directly.
                if (_videoFilterChainCpu != null)
                {
                    _videoFilterChainCpu.FilterCallback(videoFrame.Share(),
                        f => 
                        { 
                            _formatConversion?.UploadVideoFrame(f, _deviceContext.Value); 
                        });
                }
                else
                {
                    _formatConversion?.UploadVideoFrame(videoFrame.Share(), _deviceContext.Value);
                }
            }
        }

        /// <summary>
        /// Returns the transforms left for the GPU. A null transforms argument is treated as the
        /// defaults.
        /// </summary>
        private ImageProcessingTransforms? UpdatePipelineCpu(VideoMediaType inputMedia, ImageProcessingTransforms? transforms)
        {
            if (inputMedia == null) throw new ArgumentNullException("inputMediaType");
            transforms ??= ImageProcessingTransforms.Default;

            ImageProcessingTransforms? transformsGPU;
            // The CPU chain is skipped only when deinterlacing is absent or at its default and the
            // GPU converter accepts the input format. In that case every transform goes to the
            // GPU.
            if((transforms.DeinterlaceFilter?.IsDefault ?? true) && EffectConvertFactory.CanConvert(inputMedia.VideoFormat))
            {
                _videoFilterChainCpu?.Dispose();
                _videoFilterChainCpu = null;
                transformsGPU = transforms;
            }
            else
            {

                // The CPU chain gets only the deinterlace filter and may convert into one of the
                // converter's supported formats. The GPU copy has deinterlacing removed so it is
                // not applied twice.
                _videoFilterChainCpu ??= new VideoFilterChainCpu(false);

                var cpuTransforms = new ImageProcessingTransforms
                {
                    DeinterlaceFilter = transforms.DeinterlaceFilter
                };
                transformsGPU = transforms with
                {
                    DeinterlaceFilter = null
                };

                var changed = _videoFilterChainCpu.UpdatePipeline(inputMedia, cpuTransforms, EffectConvertFactory.SupportedFormats);
                // After a pipeline change the GPU converter needs the CPU chain's output type, so
                // a missing one stops the rebuild here.
                if (changed && _videoFilterChainCpu.OutputMediaType == null)
                {
                    throw new InvalidOperationException("VideoFilterChainCpu OutputMediaType is null");
                }
            }
            return transformsGPU;
        }

        /// <summary>
        /// Fills the current output texture with one color. Nothing happens before a pipeline
        /// exists.
        /// </summary>
        public void Clear(Color4 color)
        {
            lock (_syncRoot)
            {
                if (Output != null)
                {
                    // Locks are always taken in the same order, sync root, then context, then
                    // device, matching Render.
                    lock (_deviceContext.Value)
                    {
                        _deviceContext.Value
                            .ClearRenderTargetView(Output.RenderTarget, color);
                        _deviceContext.Value.Flush();

                        // Commands recorded on a deferred context do nothing until the command
                        // list is executed on the immediate context. The device lock keeps that
                        // immediate context single-threaded.
                        if (_deviceContext.Value.TypeInfo == DeviceContextType.Deferred)
                        {
                            using var commandList = _deviceContext.Value.FinishCommandList(false);
                            lock (_device.Value)
                            {
                                _device.Value.ImmediateContext.ExecuteCommandList(commandList, false);
                                _device.Value.ImmediateContext.Flush();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null until an input media type is configured. Otherwise it renders every effect
        /// in chain order, so each effect reads textures the earlier ones have already written, and
        /// then returns the output texture.
        /// </summary>
        public IEffectTexture? Render()
        {
            lock (_syncRoot)
            {
                if (InputMediaType == null)
                {
                    return null;
                }

                lock (_deviceContext.Value)
                {
                    foreach (var effect in _effectChain)
                    {
                        if (effect is ISinglePassEffect singlePassEffect)
                        {
                            singlePassEffect.Render(_deviceContext.Value);
                        }
                        else if (effect is IEffectCombined combinedEffect)
                        {
                            combinedEffect.Render(_deviceContext.Value);
                        }
                        else
                        {
                            // Each effect must be single-pass or combined, or rendering stops with
                            // an exception.
                            throw new ArgumentOutOfRangeException(nameof(effect), "Can not render unknow effect type");
                        }
                    }
                    _deviceContext.Value.Flush();

                    if (_deviceContext.Value.TypeInfo == DeviceContextType.Deferred)
                    {
                        using var commandList = _deviceContext.Value.FinishCommandList(false);
                        lock (_device.Value)
                        {
                            _device.Value.ImmediateContext.ExecuteCommandList(commandList, false);
                            _device.Value.ImmediateContext.Flush();
                        }
                    }
                    else
                    {
                        lock (_device.Value)
                        {
                            _device.Value.ImmediateContext.Flush();
                        }
                    }
                }
                return Output;
            }
        }

        /// <summary>
        /// Sets the input type and rebuilds the pipeline if anything changed. ProcessInput calls
        /// this when the frame's media type differs from the configured one.
        /// </summary>
        public void Configure(ImageProcessingTransforms transforms, VideoMediaType? inputMediaType)
        {
            lock (_syncRoot)
            {
                InputMediaType = inputMediaType;
                UpdatePipeline(inputMediaType, transforms);
            }
        }

        /// <summary>
        /// Runs only once. The flag is set in finally, so an exception partway through still marks
        /// the object disposed. Effects and swap chains are released before the context and device
        /// references they were created from.
        /// </summary>
        public void Dispose()
        {
            lock (_syncRoot)
            {
                if (_isDisposed)
                {
                    return;
                }

                try
                {
                    _effectChain.Clear();
                    _videoFilterChainCpu?.Dispose();
                    _formatConversion?.Dispose();
                    _matrixTransformEffect?.Dispose();
                    _crop?.Dispose();
                    _remap?.Dispose();
                    _lensCorrect?.Dispose();
                    _gamma?.Dispose();
                    _denoise?.Dispose();
                    _unsharp?.Dispose();
                    _showEdges?.Dispose();
                    _swapChainA?.Dispose();
                    _swapChainB?.Dispose();
                    _swapChainC?.Dispose();

                    _deviceContext.Dispose();
                    _device.Dispose();
                }
                finally
                {
                    _isDisposed = true;
                }
            }
        }
    }
}
