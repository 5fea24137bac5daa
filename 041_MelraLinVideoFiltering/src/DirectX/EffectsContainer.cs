/*
 * Keeps one Direct3D 11 effect instance per image-processing step and brings them in line with the
 * requested transforms on each Update call. Update walks the transform settings in a fixed
 * sequence. It rebuilds the upload/unpack/convert chain when the input format, size, packing or
 * demosaic algorithm changes. It creates each optional effect lazily when its filter is present,
 * disposes and nulls it when the filter is absent, and pushes the current parameters into the live
 * instances. The result is an array of effects with a null slot for every step that is off, and
 * Dispose releases all effects before the pool wrapper and the device reference.
 */
using System;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.Filtering.DirectX.Effects;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Video.FFmpeg.Extensions;
using MotionCatalyst.Logging;
using SharpDX;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;
using Color = System.Drawing.Color;

namespace MelraLin.Video.Filtering.DirectX
{
    internal sealed partial class EffectsContainer : IDisposable
    {
        /// <summary>
        /// Device reference held for the container's lifetime; every effect except the ArUco
        /// detector is constructed with _device.Share() of it, and Dispose releases it last.
        /// </summary>
        private readonly Ref<Device> _device;
        private readonly DeviceContext _immediateContext;
        /// <summary>
        /// Pooled wrapper created in the constructor from the same device; only the ArUco detector
        /// is given a share of it.
        /// </summary>
        private readonly Ref<DeviceWithPools> _deviceWithPools;
        /// <summary>
        /// Set at construction; when true and the input's pixel aspect ratio is not 1, Update adds
        /// aspect-ratio scaling to the transform effect.
        /// </summary>
        private readonly bool _scaleToRemoveNonSquarePixels;
        /// <summary>
        /// Passed to every effect constructor so each effect can compile its shaders.
        /// </summary>
        private readonly IShaderCompiler _shaderCompiler;

        // Filters
        private Effects.WarpAffineTransform _warpAffineTransform;
        private Effects.Crop _crop;
        private Effects.Denoise _denoise;
        private EffectSystem.IEffectInputAndConvert _rawConvert;
        private Effects.ProcessRawWhiteBalance _processRawWhiteBalance;
        /// <summary>
        /// Head of the chain: the upload, optional unpack and convert effects are always disposed
        /// and recreated together, so all three match the same input media type.
        /// </summary>
        private EffectSystem.IUpload _uploadEffect;
        /// <summary>
        /// Non-null only while the chain was built for a packed Bayer or packed gray format; Update
        /// compares its presence against the new input's packing to decide on a rebuild.
        /// </summary>
        private EffectSystem.IConvert _unpackEffect;
        /// <summary>
        /// Last (input size, requested crop) pair for which a clamping warning was logged, so the
        /// same out-of-frame crop is reported once instead of on every Update.
        /// </summary>
        private (Size InputSize, VideoCropFilter Crop)? _warnedCropClamp;
        private EffectSystem.IConvert _convertEffect;
        private Effects.ColorGradeEffect _colorGradeEffect;
        private Effects.LocalToneMap _localToneMap;

        /// <summary>
        /// Guards Dispose so a repeated call returns without disposing anything twice.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// Releases every effect first and only then the pool wrapper and the device reference,
        /// since the effects were created from shares of them. The null-conditional calls skip
        /// steps that were never enabled, and Update nulls any effect it has already disposed.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            _uploadEffect?.Dispose();
            _unpackEffect?.Dispose();
            _rawDenoiseGreenGuided?.Dispose();
            _processRawWhiteBalance?.Dispose();
            _rawConvert?.Dispose();
            _convertEffect?.Dispose();
            _yadifDeinterlace?.Dispose();
            _analyzeRawWhiteBalance?.Dispose();
            _analyzeWhiteBalance?.Dispose();
            _colorGradeEffect?.Dispose();
            _localToneMap?.Dispose();
            _crop?.Dispose();
            _matrixTransformEffect?.Dispose();
            _denoiseChromaGuided?.Dispose();
            _denoise?.Dispose();
            _temporalDenoiseTdn1?.Dispose();
            _sharpenUnsharp?.Dispose();
            _sharpenUnsharpV2?.Dispose();
            _sharpenGuidedDetailEnhance?.Dispose();
            _sharpenAdaptiveEdgeAware?.Dispose();
            _detectAruco?.Dispose();
            _showGridFilter?.Dispose();
            _remap?.Dispose();
            _warpAffineTransform?.Dispose();
            _showEdges?.Dispose();
            _ditherF16ToU8?.Dispose();
            _deviceWithPools.Dispose();
            _device.Dispose();
        }
        private Effects.TransformEffect _matrixTransformEffect;
        private Effects.Remap _remap;
        private Effects.ShowEdges _showEdges;
        private Effects.SharpenUnsharp _sharpenUnsharp;
        private Effects.SharpenUnsharpV2 _sharpenUnsharpV2;
        private Effects.SharpenGuidedDetailEnhance _sharpenGuidedDetailEnhance;
        private Effects.SharpenAdaptiveEdgeAware _sharpenAdaptiveEdgeAware;
        private Effects.DenoiseChromaGuided _denoiseChromaGuided;
        private Effects.TemporalDenoiseTdn1 _temporalDenoiseTdn1;
        private Effects.DetectAruco _detectAruco;
        private Effects.RawDenoiseGreenGuided _rawDenoiseGreenGuided;
        private Effects.ShowGrid _showGridFilter;
        private Effects.DitherF16ToU8 _ditherF16ToU8;
        private Effects.AnalyzeRawWhiteBalance _analyzeRawWhiteBalance;
        /// <summary>
        /// Same analyzer type as _analyzeRawWhiteBalance, but used on the post-convert white
        /// balance path and given no applied gains.
        /// </summary>
        private Effects.AnalyzeRawWhiteBalance _analyzeWhiteBalance;
        private Effects.YadifGpuDeinterlaceEffect _yadifDeinterlace;
        /// <summary>
        /// Demosaic algorithm the current convert effect was built with; null before the first
        /// build.
        /// </summary>
        private DemosaicAlgorithmEnum? _currentDemosaicAlgorithm;

        /// <summary>
        /// Throws ArgumentNullException when shaderCompiler is null. device.Value is read at once
        /// for the immediate context and the pooled wrapper, so the reference must already point at
        /// a device.
        /// </summary>
        public EffectsContainer(Ref<Device> device, IShaderCompiler shaderCompiler, bool scaleToRemoveNonSquarePixels)
        {
            ArgumentNullException.ThrowIfNull(shaderCompiler);
            _device = device;
            _immediateContext = device.Value.ImmediateContext;

            // The pool wrapper is released in Dispose just before the device reference.
            _deviceWithPools = new DeviceWithPools(_device.Value).Own();
            _shaderCompiler = shaderCompiler;
            _scaleToRemoveNonSquarePixels = scaleToRemoveNonSquarePixels;
        }

        /// <summary>
        /// Prefers the raw-domain analyzer when raw auto white balance is active and falls back to
        /// the post-convert analyzer; null when neither is running.
        /// </summary>
        public VideoWhiteBalanceAnalyzer WhiteBalanceAnalyzer => _analyzeRawWhiteBalance?.Analyzer ?? _analyzeWhiteBalance?.Analyzer;

        /// <summary>
        /// Each call reuses effects whose construction-time options still match and rebuilds those
        /// whose fixed options changed: format, size, demosaic algorithm, luma gating, resize
        /// algorithm or denoise radius. It disposes effects whose filter is gone. The returned
        /// array has a fixed order and holds a null wherever a step is inactive.
        /// </summary>
        public EffectSystem.IEffect[] Update(ImageMediaType inputMediaType, ImageProcessingTransforms transforms, SharpDX.DXGI.Format outputFormat, IVideoFilterProcessingStateModel videoFilterProcessingStateModel)
        {
            // The raw path is taken only when a raw-domain filter is requested and the input is a
            // Bayer format. A Bayer input without raw filters is still demosaiced by the else
            // branch, and a raw filter on non-Bayer input has no effect there.
            var rawMosaicInput = (transforms.RawWhiteBalanceFilter != null || transforms.RawDenoiseGreenGuidedFilter != null)
                && inputMediaType.ImageFormat.PixelFormat.IsBayerFormat();

            if (rawMosaicInput)
            {
                // Mosaic base path: upload -> unpack (if needed) -> optional raw WB -> demosaic
                var demosaicAlgorithm = transforms.DemosaicFilter?.Algorithm ?? DemosaicAlgorithmEnum.DirectionalGreenGuidedLMMSE;
                // Rebuild when the chain does not exist yet, when the convert effect was built for
                // another image format, or when the upload was built for another frame size. A
                // changed demosaic algorithm also forces a rebuild, and a null DemosaicFilter
                // counts as DirectionalGreenGuidedLMMSE. Example: moving from 1920x1080 to
                // 1280x720 in the same format rebuilds through the size check.
                var rebuildDemosaicPipeline =
                    _uploadEffect == null ||
                    _convertEffect == null ||
                    !_convertEffect.InputFormat.Equals(inputMediaType.ImageFormat) ||
                    _uploadEffect.InputMediaType.Size != inputMediaType.Size ||
                    _currentDemosaicAlgorithm != demosaicAlgorithm;

                var isPackedMosaicInput = inputMediaType.ImageFormat.PixelFormat.IsBayerPackedFormat();
                // An existing unpack effect means the current chain was built for packed input.
                // Example: packed Bayer after unpacked Bayer compares true with false and forces a
                // rebuild even if the other checks pass.
                var previousInputWasPacked = _unpackEffect != null;
                if (isPackedMosaicInput != previousInputWasPacked)
                {
                    rebuildDemosaicPipeline = true;
                }

                if (rebuildDemosaicPipeline)
                {
                    // All three are disposed and nulled before recreation, so none of the old
                    // chain survives if a factory call throws.
                    _uploadEffect?.Dispose();
                    _unpackEffect?.Dispose();
                    _convertEffect?.Dispose();

                    _uploadEffect = null;
                    _unpackEffect = null;
                    _convertEffect = null;

                    // Packed Bayer needs an extra unpack stage between upload and demosaic;
                    // unpacked Bayer goes straight from upload to demosaic.
                    if (isPackedMosaicInput)
                    {
                        var (upload, unpack, convert) = EffectFactory.CreateUploadUnpackDemosaicTriple(
                            _device.Share(),
                            inputMediaType,
                            _shaderCompiler,
                            demosaicAlgorithm);
                        _uploadEffect = upload;
                        _unpackEffect = unpack;
                        _convertEffect = convert;
                    }
                    else
                    {
                        var (upload, demosaic) = EffectFactory.CreateUploadConvertPair(
                            _device.Share(),
                            inputMediaType,
                            _shaderCompiler,
                            demosaicAlgorithm);
                        _uploadEffect = upload;
                        _unpackEffect = null;
                        _convertEffect = demosaic;
                    }
                    // Recorded only after a successful build, for the next call's comparison.
                    _currentDemosaicAlgorithm = demosaicAlgorithm;
                }

                // Parameters that don't require a pipeline rebuild
                var firstRed = BayerPatternHelper.CalculateFirstRed(inputMediaType.ImageFormat.PixelFormat);
                var firstRedC2 = new SharpDX.Vector2(firstRed.X, firstRed.Y);

                if (transforms.RawWhiteBalanceFilter != null)
                {
                    // Created once, then reconfigured on every call for the current pixel format,
                    // gains, shoulder, strength and frame size; removing the filter disposes it in
                    // the else branch.
                    _processRawWhiteBalance ??= new Effects.ProcessRawWhiteBalance(_device.Share(), _shaderCompiler);
                    _processRawWhiteBalance.ConfigureFormat(inputMediaType.ImageFormat.PixelFormat);
                    var f = transforms.RawWhiteBalanceFilter;
                    _processRawWhiteBalance.SetParameters(
                        firstRedC2,
                        f.GainR,
                        f.GainG,
                        f.GainB,
                        f.Shoulder,
                        f.Strength,
                        inputMediaType.Size);
                }
                else
                {
                    _processRawWhiteBalance?.Dispose();
                    _processRawWhiteBalance = null;
                }

                if (transforms.RawDenoiseGreenGuidedFilter != null)
                {
                    var f = transforms.RawDenoiseGreenGuidedFilter;
                    if (_rawDenoiseGreenGuided != null && _rawDenoiseGreenGuided.UseLumaGating != f.UseLumaGating)
                    {
                        // Toggling luma gating requires a rebuild.
                        _rawDenoiseGreenGuided.Dispose();
                        _rawDenoiseGreenGuided = null;
                    }
                    // Luma gating is a constructor argument, which is why a mismatch above
                    // disposes the instance and this line builds a new one; all other denoise
                    // settings go through SetParameters on each call.
                    _rawDenoiseGreenGuided ??= new Effects.RawDenoiseGreenGuided(_device.Share(), _shaderCompiler, f.UseLumaGating);
                    _rawDenoiseGreenGuided.ConfigureFormat(inputMediaType.ImageFormat.PixelFormat);
                    var p = new Effects.RawDenoiseGreenGuided.DenoiseParams
                    {
                        Radius = f.Radius,
                        UseSigmaMap = f.UseSigmaMap,
                        NoiseSigma = f.NoiseSigma,
                        EpsK = f.EpsK,
                        EdgeThreshold = f.EdgeThreshold,
                        GreenWeight = f.GreenWeight,
                        GreenDenoise = f.GreenDenoise,
                        StrengthRB = f.StrengthRB,
                        StrengthG = f.StrengthG,
                        SaturationGuard = f.SaturationGuard,
                    };
                    _rawDenoiseGreenGuided.SetParameters(firstRedC2, p);
                }
                else
                {
                    _rawDenoiseGreenGuided?.Dispose();
                    _rawDenoiseGreenGuided = null;
                }

                _rawConvert?.Dispose();
                _rawConvert = null;

                // The raw analyzer runs only in an auto mode and only when the state model
                // supplies both the white balance settings and the callback for published gains;
                // otherwise any existing analyzer is disposed.
                if (transforms.RawWhiteBalanceFilter != null && IsAutoMode(transforms.RawWhiteBalanceFilter.Mode) &&
                    videoFilterProcessingStateModel?.RawWhiteBalanceSettings is { } rawWbSettings &&
                    videoFilterProcessingStateModel.OnRawWhiteBalanceGainsUpdated is { } rawWbGainsPublished)
                {
                    // Settings and callback are captured only when the analyzer is first created;
                    // later calls reuse the instance and refresh only the applied gains.
                    _analyzeRawWhiteBalance ??= new Effects.AnalyzeRawWhiteBalance(_device.Share(), _shaderCompiler, rawWbSettings, rawWbGainsPublished);
                    var f = transforms.RawWhiteBalanceFilter;
                    // The analyzer receives the gains in effect after the strength blend, e.g.
                    // GainR 2.0 at Strength 0.5 is reported as 1.5.
                    _analyzeRawWhiteBalance.SetAppliedGains(new AppliedWhiteBalanceGains(
                        EffectiveRawGain(f.GainR, f.Strength),
                        EffectiveRawGain(f.GainG, f.Strength),
                        EffectiveRawGain(f.GainB, f.Strength)));
                }
                else
                {
                    _analyzeRawWhiteBalance?.Dispose();
                    _analyzeRawWhiteBalance = null;
                }
            }
            else
            {
                // Outside the raw path every raw-domain effect is released, so returning to raw
                // input later creates them afresh.
                _processRawWhiteBalance?.Dispose();
                _processRawWhiteBalance = null;
                _rawDenoiseGreenGuided?.Dispose();
                _rawDenoiseGreenGuided = null;
                _analyzeRawWhiteBalance?.Dispose();
                _analyzeRawWhiteBalance = null;
                _rawConvert?.Dispose();
                _rawConvert = null;

                var demosaicAlgorithm = transforms.DemosaicFilter?.Algorithm ?? DemosaicAlgorithmEnum.DirectionalGreenGuidedLMMSE;
                var rebuildDemosaicPipeline =
                    _uploadEffect == null ||
                    _convertEffect == null ||
                    !_convertEffect.InputFormat.Equals(inputMediaType.ImageFormat) ||
                    _uploadEffect.InputMediaType.Size != inputMediaType.Size ||
                    _currentDemosaicAlgorithm != demosaicAlgorithm;

                var isPackedMosaicInput = inputMediaType.ImageFormat.PixelFormat.IsBayerPackedFormat();
                // Packed gray formats also need an unpack stage, so they count as packed both for
                // the rebuild check and against the presence of an unpack effect.
                var isPackedGrayInput = inputMediaType.ImageFormat.PixelFormat.IsGrayPackedFormat();
                var previousInputWasPacked = _unpackEffect != null;
                if ((isPackedMosaicInput || isPackedGrayInput) != previousInputWasPacked)
                {
                    rebuildDemosaicPipeline = true;
                }

                if (rebuildDemosaicPipeline)
                {
                    _uploadEffect?.Dispose();
                    _unpackEffect?.Dispose();
                    _convertEffect?.Dispose();

                    _uploadEffect = null;
                    _unpackEffect = null;
                    _convertEffect = null;

                    if (isPackedMosaicInput)
                    {
                        var (upload, unpack, convert) = EffectFactory.CreateUploadUnpackDemosaicTriple(
                            _device.Share(),
                            inputMediaType,
                            _shaderCompiler,
                            demosaicAlgorithm);
                        _uploadEffect = upload;
                        _unpackEffect = unpack;
                        _convertEffect = convert;
                    }
                    else if (isPackedGrayInput)
                    {
                        // Packed gray gets its own upload/unpack/convert chain, which takes no
                        // demosaic algorithm.
                        var (upload, unpack, convert) = EffectFactory.CreateUploadUnpackConvertGrayTriple(
                            _device.Share(),
                            inputMediaType,
                            _shaderCompiler);
                        _uploadEffect = upload;
                        _unpackEffect = unpack;
                        _convertEffect = convert;
                    }
                    else
                    {
                        // Every remaining format uses the upload/convert pair. The demosaic
                        // algorithm is passed even for non-Bayer input, and a change to it still
                        // triggers a rebuild.
                        var (upload, convert) = EffectFactory.CreateUploadConvertPair(
                            _device.Share(),
                            inputMediaType,
                            _shaderCompiler,
                            demosaicAlgorithm);
                        _uploadEffect = upload;
                        _unpackEffect = null;
                        _convertEffect = convert;
                    }
                    _currentDemosaicAlgorithm = demosaicAlgorithm;
                }
            }

            var deinterlaceFilter = transforms.DeinterlaceFilter;
            // Deinterlacing runs only for a non-null filter that is not in its default state; any
            // field order other than top-first or bottom-first maps to Auto.
            if (deinterlaceFilter is { IsDefault: false })
            {
                var yadifFieldOrder = deinterlaceFilter.FieldOrder switch
                {
                    VideoDeinterlaceFieldOrderEnum.TopFieldFirst => Effects.YadifFieldOrder.TopFieldFirst,
                    VideoDeinterlaceFieldOrderEnum.BottomFieldFirst => Effects.YadifFieldOrder.BottomFieldFirst,
                    _ => Effects.YadifFieldOrder.Auto,
                };

                // The instance is kept across calls; output mode, quality mode and field order are
                // plain settings reassigned each time.
                _yadifDeinterlace ??= new Effects.YadifGpuDeinterlaceEffect(_device.Share(), _shaderCompiler);
                _yadifDeinterlace.OutputMode = deinterlaceFilter.OutputMode;
                _yadifDeinterlace.QualityMode = deinterlaceFilter.QualityMode;
                _yadifDeinterlace.FieldOrder = yadifFieldOrder;
            }
            else
            {
                _yadifDeinterlace?.Dispose();
                _yadifDeinterlace = null;
            }

            // ClampToFrame fits the requested crop to the current input size. A result that is a
            // different object from the request is treated as a sign that the crop had to change.
            var clampedCrop = transforms.CropFilter?.ClampToFrame(inputMediaType.Size);
            if (clampedCrop is { } && !ReferenceEquals(clampedCrop, transforms.CropFilter))
            {
                // Warns only when this (size, crop) pair differs from the last one warned about. A
                // steady misfit therefore logs once, while a new frame size or new crop values log
                // again.
                if (_warnedCropClamp is not (var warnedSize, var warnedCrop)
                    || warnedSize != inputMediaType.Size
                    || !Equals(warnedCrop, transforms.CropFilter))
                {
                    _warnedCropClamp = (inputMediaType.Size, transforms.CropFilter);
                    Log.Video.Warn($"Crop (left {transforms.CropFilter.CropLeft}, right {transforms.CropFilter.CropRight}, top {transforms.CropFilter.CropTop}, bottom {transforms.CropFilter.CropBottom}) " +
                        $"does not fit the {inputMediaType.Size.Width}x{inputMediaType.Size.Height} frame; using left {clampedCrop.CropLeft}, right {clampedCrop.CropRight}, top {clampedCrop.CropTop}, bottom {clampedCrop.CropBottom}.");
                }
            }

            // The crop effect exists only for a clamped crop whose IsEmpty is false; a null filter
            // or an empty result removes it.
            if (clampedCrop is { IsEmpty: false })
            {
                _crop ??= new Effects.Crop(_device.Share(), _shaderCompiler);
                _crop.Cropping = new Effects.CropParameters
                {
                    CropLeft = clampedCrop.CropLeft,
                    CropTop = clampedCrop.CropTop,
                    CropRight = clampedCrop.CropRight,
                    CropBottom = clampedCrop.CropBottom,
                    PadColor = clampedCrop.PaddingColor,
                };
            }
            else
            {
                _crop?.Dispose();
                _crop = null;
            }

            // Example: PixelAR 4:3 with the constructor flag set enables correction; with PixelAR
            // 1:1 or the flag off, ScaleAR below stays Rational.One.
            var shouldApplyNonSquarePixelCorrection = _scaleToRemoveNonSquarePixels && !inputMediaType.PixelAR.IsOne;

            // One transform effect handles rotation, flip, mirror, aspect correction and resize.
            // The Degrees pattern matches any non-zero value, so 0 or a null rotate filter alone
            // does not enable it.
            if (transforms.RotateFilter?.Degrees is > 0 or < 0 || transforms.Flip || transforms.Mirror || shouldApplyNonSquarePixelCorrection || transforms.ResizeFilter != null)
            {
                // Without a resize filter, LinearPS applies only to a newly created effect; an
                // existing effect keeps the algorithm it was built with until a resize filter asks
                // for a different one.
                var transformResizeAlgorithm = Effects.TransformEffect.ResizeAlgorithmEnum.LinearPS;
                if (transforms.ResizeFilter != null)
                {
                    transformResizeAlgorithm = transforms.ResizeFilter.ResizeAlgorithm.ToTransformResizeAlgorithm();
                    if (_matrixTransformEffect != null && _matrixTransformEffect.ResizeAlgorithm != transformResizeAlgorithm)
                    {
                        // Resize algorithm requires a rebuild
                        _matrixTransformEffect.Dispose();
                        _matrixTransformEffect = null;
                    }
                }
                _matrixTransformEffect ??= new Effects.TransformEffect(_device.Share(), _shaderCompiler, transformResizeAlgorithm);

                // Without a resize filter the background is black and Center and KeepAspect
                // default to true; the System.Drawing color is copied channel by channel into the
                // SharpDX color.
                var backgroundColor = transforms.ResizeFilter?.BackgroundColor ?? Color.Black;
                _matrixTransformEffect.Params = new Effects.TransformParameters
                {
                    Flip = transforms.Flip,
                    Mirror = transforms.Mirror,
                    Degrees = transforms.RotateFilter?.Degrees ?? 0,
                    ScaleAR = shouldApplyNonSquarePixelCorrection ? inputMediaType.PixelAR : Rational.One,
                    Size = transforms.ResizeFilter?.Size,
                    Center = transforms.ResizeFilter?.Center ?? true,
                    KeepAspect = transforms.ResizeFilter?.KeepAspect ?? true,
                    BackgroundColor = new SharpDX.Color(backgroundColor.R, backgroundColor.G, backgroundColor.B, backgroundColor.A),
                };
            }
            else
            {
                _matrixTransformEffect?.Dispose();
                _matrixTransformEffect = null;
            }

            // Created on first use; the warp effect then receives the whole filter object on each
            // call.
            if (transforms.WarpAffineTransformFilter != null)
            {
                if (_warpAffineTransform == null)
                {
                    _warpAffineTransform?.Dispose();
                    _warpAffineTransform = new Effects.WarpAffineTransform(_device.Share(), _shaderCompiler);
                }

                _warpAffineTransform.Filter = transforms.WarpAffineTransformFilter;
            }
            else
            {
                _warpAffineTransform?.Dispose();
                _warpAffineTransform = null;
            }

            if (transforms.DenoiseFilter != null)
            {
                // If resizing is necessary - remove existing
                if (_denoise == null || transforms.DenoiseFilter.WindowRadius != _denoise.WindowRadius)
                {
                    _denoise?.Dispose();
                    _denoise = null;
                    // The window radius is a constructor argument, so a change such as 3 to 5
                    // disposes the instance and builds a new one; other settings are replaced
                    // through Parameters.Value.
                    _denoise = new Effects.Denoise(_device.Share(), transforms.DenoiseFilter.WindowRadius, _shaderCompiler);
                }

                _denoise.Parameters.Value = new Effects.Denoise.Params(transforms.DenoiseFilter);
            }
            else
            {
                _denoise?.Dispose();
                _denoise = null;
            }

            if (transforms.DenoiseChromaGuidedFilter != null)
            {
                // Created once; all chroma-guided settings are replaced together as one Params
                // value on each call.
                _denoiseChromaGuided ??= new Effects.DenoiseChromaGuided(_device.Share(), _shaderCompiler);
                var f = transforms.DenoiseChromaGuidedFilter;
                _denoiseChromaGuided.Parameters.Value = new Effects.DenoiseChromaGuided.Params
                {
                    Radius = f.Radius,
                    SigmaSpatial = f.SigmaSpatial,
                    SigmaRange = f.SigmaRange,
                    LumaAlpha = f.LumaAlpha,
                    ChromaAlpha = f.ChromaAlpha,
                    EdgeStop = f.EdgeStop,
                };
            }
            else
            {
                _denoiseChromaGuided?.Dispose();
                _denoiseChromaGuided = null;
            }

            if (transforms.TemporalDenoiseFilter != null)
            {
                var f = transforms.TemporalDenoiseFilter;
                // DebugMode reaches the constructor only for a new instance; when an instance is
                // reused, the property assignment that follows carries the change.
                _temporalDenoiseTdn1 ??= new Effects.TemporalDenoiseTdn1(_device.Share(), _shaderCompiler, f.DebugMode);
                _temporalDenoiseTdn1.DebugMode = f.DebugMode;
                // The preset is applied before the individual values, so any of these properties
                // that the preset also sets end up with the filter's own values.
                _temporalDenoiseTdn1.ApplyPreset(f.Profile);
                _temporalDenoiseTdn1.Strength = f.Strength;
                _temporalDenoiseTdn1.SigmaMotion = f.SigmaMotion;
                _temporalDenoiseTdn1.MinBlend = f.MinBlend;
                _temporalDenoiseTdn1.MaxBlend = f.MaxBlend;
                _temporalDenoiseTdn1.ClampK = f.ClampK;
                _temporalDenoiseTdn1.EdgeStop = f.EdgeStop;
                // Filtered history is used only when debug mode is Off and the filter requests it;
                // any debug mode forces it off.
                _temporalDenoiseTdn1.UseFilteredHistory = f.DebugMode == VideoTemporalDenoiseDebugModeEnum.Off && f.UseFilteredHistory;
            }
            else
            {
                _temporalDenoiseTdn1?.Dispose();
                _temporalDenoiseTdn1 = null;
            }

            if (transforms.DetectAruco != null)
            {
                if (_detectAruco == null)
                {
                    // Unlike the other effects, the ArUco detector takes the pooled device wrapper
                    // and the state model, which may be null here.
                    _detectAruco = new Effects.DetectAruco(_deviceWithPools.Share(), _shaderCompiler, videoFilterProcessingStateModel);
                }
                _detectAruco.Parameters = transforms.DetectAruco;
            }
            else
            {
                _detectAruco?.Dispose();
                _detectAruco = null;
            }

            if (transforms.ShowGridFilter != null)
            {
                _showGridFilter ??= new Effects.ShowGrid(_device.Share(), _shaderCompiler);
                _showGridFilter.UpdateParameters(transforms.ShowGridFilter);
            }
            else
            {
                _showGridFilter?.Dispose();
                _showGridFilter = null;
            }

            // Lens correction runs only for intrinsics that pass the IsInvalid check; an invalid
            // set removes the remap effect just like a missing one.
            if (transforms.LensIntrinsicsCorrectFilter != null && !transforms.LensIntrinsicsCorrectFilter.IsInvalid())
            {
                _remap ??= new Effects.Remap(_device.Share(), _shaderCompiler);
                _remap.UpdateParameters(transforms.LensIntrinsicsCorrectFilter);
            }
            else
            {
                _remap?.Dispose();
                _remap = null;
            }

            // Post-convert white balance is dropped when the raw path already applies raw gains,
            // so the color grade effect receives no white balance filter for that input.
            var runWhiteBalance = transforms.WhiteBalanceFilter != null;
            if (runWhiteBalance && rawMosaicInput && transforms.RawWhiteBalanceFilter != null)
            {
                runWhiteBalance = false;
            }

            if (runWhiteBalance)
            {
                // The post-convert analyzer needs the same settings and callback from the state
                // model plus an AutoSamplingMode other than Off; unlike the raw analyzer, it gets
                // null applied gains.
                if (videoFilterProcessingStateModel?.RawWhiteBalanceSettings is { } rawWbSettingsForPostGrade
                    && videoFilterProcessingStateModel.OnRawWhiteBalanceGainsUpdated is { } rawWbGainsPublishedPostGrade
                    && videoFilterProcessingStateModel.RawWhiteBalanceSettings.AutoSamplingMode != WhiteBalanceAutoSamplingMode.Off)
                {
                    _analyzeWhiteBalance ??= new Effects.AnalyzeRawWhiteBalance(_device.Share(), _shaderCompiler, rawWbSettingsForPostGrade, rawWbGainsPublishedPostGrade);
                    _analyzeWhiteBalance.SetAppliedGains(null);
                }
                else
                {
                    _analyzeWhiteBalance?.Dispose();
                    _analyzeWhiteBalance = null;
                }
            }
            else
            {
                _analyzeWhiteBalance?.Dispose();
                _analyzeWhiteBalance = null;
            }

            // One color grade effect covers white balance, color matrix, gamma, saturation and
            // tone map. It exists when any of them is requested, and white balance is passed as
            // null when runWhiteBalance was cleared above.
            if (runWhiteBalance || transforms.ColorCorrectionMatrixFilter != null || transforms.GammaFilter != null || transforms.ColorSaturationFilter != null || transforms.ToneMapFilter != null)
            {
                _colorGradeEffect ??= new Effects.ColorGradeEffect(_device.Share(), _shaderCompiler);
                _colorGradeEffect.SetParameters(
                    true,
                    runWhiteBalance ? transforms.WhiteBalanceFilter : null,
                    transforms.ColorCorrectionMatrixFilter,
                    transforms.GammaFilter,
                    transforms.ColorSaturationFilter,
                    transforms.ToneMapFilter);
            }
            else
            {
                _colorGradeEffect?.Dispose();
                _colorGradeEffect = null;
            }

            if (transforms.LocalToneMapFilter != null)
            {
                _localToneMap ??= new Effects.LocalToneMap(_device.Share(), _shaderCompiler, transforms.LocalToneMapFilter.DebugMode);
                _localToneMap.DebugMode = transforms.LocalToneMapFilter.DebugMode;
                // Local tone mapping receives the input frame size, not the size after crop or
                // resize.
                _localToneMap.ApplyConfig(transforms.LocalToneMapFilter, inputMediaType.Size.Width, inputMediaType.Size.Height);
            }
            else
            {
                _localToneMap?.Dispose();
                _localToneMap = null;
            }

            if (transforms.UnsharpFilter != null)
            {
                _sharpenUnsharp ??= new Effects.SharpenUnsharp(_device.Share(), _shaderCompiler);
                _sharpenUnsharp.Sharpness = transforms.UnsharpFilter.LumaAmount;
                // Sharpness comes from the filter's luma amount and the tap counts from its chroma
                // sizes.
                _sharpenUnsharp.Taps = (transforms.UnsharpFilter.ChromaSizeX, transforms.UnsharpFilter.ChromaSizeY);
            }
            else
            {
                _sharpenUnsharp?.Dispose();
                _sharpenUnsharp = null;
            }

            if (transforms.SharpenUnsharpV2Filter != null)
            {
                _sharpenUnsharpV2 ??= new Effects.SharpenUnsharpV2(_device.Share(), _shaderCompiler);
                var f = transforms.SharpenUnsharpV2Filter;
                // These sharpeners scale their strength with the input width and height through
                // SetNormalizedStrength.
                _sharpenUnsharpV2.SetNormalizedStrength(f.Sharpness, inputMediaType.Size.Width, inputMediaType.Size.Height);
                _sharpenUnsharpV2.EdgeStop = f.EdgeStop;
                _sharpenUnsharpV2.HaloClamp = f.HaloClamp;
                _sharpenUnsharpV2.NoiseSigma = f.NoiseSigma;
                _sharpenUnsharpV2.SaturationGuard = f.SaturationGuard;
                _sharpenUnsharpV2.Taps = (f.TapsX, f.TapsY);
            }
            else
            {
                _sharpenUnsharpV2?.Dispose();
                _sharpenUnsharpV2 = null;
            }

            if (transforms.GuidedDetailEnhanceFilter != null)
            {
                _sharpenGuidedDetailEnhance ??= new Effects.SharpenGuidedDetailEnhance(_device.Share(), _shaderCompiler);
                var f = transforms.GuidedDetailEnhanceFilter;
                _sharpenGuidedDetailEnhance.SetNormalizedStrength(f.Strength, inputMediaType.Size.Width, inputMediaType.Size.Height);
                _sharpenGuidedDetailEnhance.Radius = f.Radius;
                _sharpenGuidedDetailEnhance.Epsilon = f.Epsilon;
                _sharpenGuidedDetailEnhance.SaturationGuard = f.SaturationGuard;
                _sharpenGuidedDetailEnhance.NoiseSigma = f.NoiseSigma;
            }
            else
            {
                _sharpenGuidedDetailEnhance?.Dispose();
                _sharpenGuidedDetailEnhance = null;
            }

            if (transforms.AdaptiveEdgeAwareSharpenFilter != null)
            {
                _sharpenAdaptiveEdgeAware ??= new Effects.SharpenAdaptiveEdgeAware(_device.Share(), _shaderCompiler);
                var f = transforms.AdaptiveEdgeAwareSharpenFilter;
                // The filter's mode is cast by underlying value, so the two enums must keep
                // matching numeric values.
                _sharpenAdaptiveEdgeAware.FilterMode = (Effects.SharpenAdaptiveEdgeAware.ModeEnum)f.FilterMode;
                _sharpenAdaptiveEdgeAware.Radius = f.Radius;
                _sharpenAdaptiveEdgeAware.SigmaSpatial = f.SigmaSpatial;
                _sharpenAdaptiveEdgeAware.SigmaRange = f.SigmaRange;
                _sharpenAdaptiveEdgeAware.Epsilon = f.Epsilon;
                _sharpenAdaptiveEdgeAware.EdgeAdapt = f.EdgeAdapt;
                _sharpenAdaptiveEdgeAware.SlopeBoost = f.SlopeBoost;
                _sharpenAdaptiveEdgeAware.SetNormalizedStrength(f.Strength, inputMediaType.Size.Width, inputMediaType.Size.Height);
                _sharpenAdaptiveEdgeAware.SaturationGuard = f.SaturationGuard;
                _sharpenAdaptiveEdgeAware.NoiseSigma = f.NoiseSigma;
            }
            else
            {
                _sharpenAdaptiveEdgeAware?.Dispose();
                _sharpenAdaptiveEdgeAware = null;
            }

            if (transforms.ShowEdges != null)
            {
                _showEdges ??= new Effects.ShowEdges(_device.Share(), _shaderCompiler);
                _showEdges.Parameters.Value = new Effects.ShowEdges.Params(transforms.ShowEdges);
            }
            else
            {
                _showEdges?.Dispose();
                _showEdges = null;
            }

            // Dithering from 16-bit float to 8-bit is added only when float processing is on and
            // the output is B8G8R8A8_UNorm; no parameters are set on it here.
            if (transforms.UseF16Processing && outputFormat == SharpDX.DXGI.Format.B8G8R8A8_UNorm)
            {
                // Create a new effect of the selected type
                _ditherF16ToU8 ??= new Effects.DitherF16ToU8(_device.Share(), _shaderCompiler);
            }
            else
            {
                _ditherF16ToU8?.Dispose();
                _ditherF16ToU8 = null;
            }


            // The longer list applies when the raw path built a raw effect. In it raw denoise
            // comes before raw white balance, both come before demosaic, and the raw analyzer
            // follows deinterlacing.
            if (_uploadEffect != null && (_processRawWhiteBalance != null || _rawDenoiseGreenGuided != null) && _convertEffect != null)
            {
                return [_uploadEffect, _unpackEffect, _rawDenoiseGreenGuided, _processRawWhiteBalance, _convertEffect, _yadifDeinterlace, _analyzeRawWhiteBalance, _analyzeWhiteBalance, _colorGradeEffect, _localToneMap, _crop, _matrixTransformEffect, _denoiseChromaGuided, _denoise, _temporalDenoiseTdn1, _sharpenUnsharp, _sharpenUnsharpV2, _sharpenGuidedDetailEnhance, _sharpenAdaptiveEdgeAware, _detectAruco, _showGridFilter, _remap, _warpAffineTransform, _showEdges, _ditherF16ToU8];
            }
            // Array order differs from the order Update configures the effects in. Color grade and
            // local tone map precede crop and transform, spatial and temporal denoise follow the
            // transform, and lens remap and warp sit near the end.
            return [_uploadEffect, _unpackEffect, _convertEffect, _yadifDeinterlace, _analyzeWhiteBalance, _colorGradeEffect, _localToneMap, _crop, _matrixTransformEffect, _denoiseChromaGuided, _denoise, _temporalDenoiseTdn1, _sharpenUnsharp, _sharpenUnsharpV2, _sharpenGuidedDetailEnhance, _sharpenAdaptiveEdgeAware, _detectAruco, _showGridFilter, _remap, _warpAffineTransform, _showEdges, _ditherF16ToU8];
        }

        /// <summary>
        /// Blends a gain toward 1 by a strength clamped to [0, 1]. Example: gain 2.0 with strength
        /// 0.5 gives 1 + 1.0 * 0.5 = 1.5; strength 1.5 is clamped to 1 and gives 2.0; strength -1
        /// gives 1.0.
        /// </summary>
        private static float EffectiveRawGain(float gain, float strength)
        {
            return 1f + (gain - 1f) * Math.Clamp(strength, 0f, 1f);
        }

        /// <summary>
        /// True for Auto, AutoOnce and AutoContinuous; any other mode counts as manual and keeps
        /// the raw analyzer off.
        /// </summary>
        private static bool IsAutoMode(WhiteBalanceMode mode)
        {
            return mode == WhiteBalanceMode.Auto || mode == WhiteBalanceMode.AutoOnce || mode == WhiteBalanceMode.AutoContinuous;
        }
    }
}
