/*
 * Holds the identity, settings and observable UI state of one video input, and turns its common
 * settings into a set of image processing filters. Identity is the pair of Identifier and Type,
 * and the equality operators, Equals overloads and hash code are all built on it. The camera angle
 * is kept as text in Angle: the CameraAngle setter writes a label, AngleOrName picks Angle or
 * falls back to Name, and the CameraAngle getter parses AngleOrName back into the enum. Settings
 * edits take effect on the filters only when UpdateProcessingTransforms rebuilds
 * ImageSettingsTransforms from SettingsCommon.
 */
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;
using ReactiveUI;
using System.Reactive.Linq;
using System.Xml.Serialization;

namespace MelraLin.Collect.Core.Video
{
    /// <summary>
    /// Base type for concrete sources; property changes are published through ReactiveUI so
    /// bindings and WhenAnyValue pipelines see them.
    /// </summary>
    public abstract class VideoSource : ReactiveObject, IVideoSource, IEquatable<VideoSourceIdentifier>, IEquatable<VideoSource>
    {
        #region ctor

        /// <summary>
        /// Creates every settings and helper object up front, so the other members can read
        /// SettingsCommon, Format and the rest without null checks on a fresh instance.
        /// </summary>
        protected VideoSource()
        {
            // Goes through the CameraAngle setter, which stores the label "Not set" in Angle; this
            // runs before the two observable helpers below are created.
            CameraAngle = CameraAngleEnum.NotSet;
            SettingsCommon = new VideoSourceSettingsCommon();
            SettingsEncoding = new VideoSourceSettingsEncoding();
            FrameStatistics = new VideoSourceFrameStatistics();

            Format = new VideoSourceFormat();
            VideoEncoderSettings = new VideoEncoderSettings();
            ImageSettingsTransforms = new ImageProcessingTransforms();
            ViewCalibration = new ViewCalibration();

            // AngleOrName is Angle when Angle is non-empty, otherwise Name, which itself falls
            // back to Identifier; for example Angle "" and Name "Left cam" gives "Left cam".
            _angleOrNameProp = this
                .WhenAnyValue(vm => vm.Angle, vm => vm.Name, (angle, name) => string.IsNullOrEmpty(angle) ? name : angle)
                .Catch<string, Exception>(e => {
                    Log.Collect.Error(e, "Error when listening on the Angle and Name properties");
                    return Observable.Empty<string>();
                })
                .ToProperty(this, vm => vm.AngleOrName);


            // Built after AngleOrName exists because it reads it; each new AngleOrName string is
            // parsed into CameraAngle, so the enum always comes from the text and never from a
            // stored enum field.
            _cameraAngleProp = this
            .WhenAnyValue(vm => vm.AngleOrName)
            .Select(CameraAngleNameParseHelper.ParseCameraAngle)
            .ToProperty(this, vm => vm.CameraAngle);
        }

        /// <summary>
        /// Type and OriginalSourceType both start as the identifier's type, and Name and
        /// Originalname both start as the given name. Because the default constructor has already
        /// set Angle to "Not set", AngleOrName stays "Not set" here and only falls back to the name
        /// if Angle is later set to null or empty.
        /// </summary>
        protected VideoSource(VideoSourceIdentifier identifier, string name) : this()
        {
            Type = identifier.Type;
            OriginalSourceType = identifier.Type;
            Identifier = identifier.Identifier;
            Name = name;
            Originalname = name;
        }

        #endregion

        #region equality verification

        /// <summary>
        /// Matches on the same Identifier and Type pair as the VideoSourceIdentifier overload; the
        /// string comparison is ordinal and case-sensitive, and two null identifiers count as
        /// equal.
        /// </summary>
        public virtual bool Equals(IVideoSource other)
        {
            if (other == null) { return false; }
            return EqualityComparer<string>.Default.Equals(Identifier, other.Identifier) && Type == other.Type;
        }

        /// <summary>
        /// Lets a source be compared directly with a bare identifier, with the same rule as the
        /// IVideoSource overload.
        /// </summary>
        public bool Equals(VideoSourceIdentifier other)
        {
            if (other is null) { return false; }
            return EqualityComparer<string>.Default.Equals(Identifier, other.Identifier) && Type == other.Type;
        }

        /// <summary>
        /// Produces text such as "SomeSource: Left cam (TopDown)", using the runtime type name and
        /// the parsed angle.
        /// </summary>
        public override string ToString() => $"{GetType().Name}: {Name} ({CameraAngle})";

        #endregion

        #region image processing transforms

        /// <summary>
        /// Replaced only through the private setter, so after construction
        /// UpdateProcessingTransforms is the one way to publish a new filter set.
        /// </summary>
        private ImageProcessingTransforms _imageSettingsTransforms;
        /// <summary>
        /// Excluded from XML because it is derived from SettingsCommon and rebuilt on demand.
        /// </summary>
        [XmlIgnore] public ImageProcessingTransforms ImageSettingsTransforms
        {
            get => _imageSettingsTransforms;
            private set => this.RaiseAndSetIfChanged(ref _imageSettingsTransforms, value);
        }

        /// <summary>
        /// Builds a new transform set from the current SettingsCommon on every call. Optional
        /// filters stay null when their settings object is null or disabled, while deinterlace and
        /// rotate are always created. Nothing here is cached, so callers must call it again after a
        /// settings change.
        /// </summary>
        private ImageProcessingTransforms CreateProcessingTransforms()
        {
            // Top and bottom field first use the configured output mode; every other interlace
            // mode, including progressive input, gets an Auto field order with Frame output, so a
            // deinterlace filter is always present.
            var deinterlaceFilter = SettingsCommon.InterlacedInputMode switch
            {
                VideoInterlacedMode.TopFieldFirst => new VideoDeinterlaceFilter(VideoDeinterlaceFieldOrderEnum.Tff, SettingsCommon.DeinterlaceOutputMode),
                VideoInterlacedMode.BottomFieldFirst => new VideoDeinterlaceFilter(VideoDeinterlaceFieldOrderEnum.Bff, SettingsCommon.DeinterlaceOutputMode),
                _ => new VideoDeinterlaceFilter(VideoDeinterlaceFieldOrderEnum.Auto, VideoDeinterlaceOutputModeEnum.Frame)
            };

            var flip = SettingsCommon.Flip;
            var mirror = SettingsCommon.Mirror;

            // Always created, even for a rotation of zero, so the pipeline never has to handle a
            // missing rotate step.
            var rotate = new VideoRotateFilter(SettingsCommon.Rotate);

            VideoCropFilter cropFilter = null;
            // A crop filter exists only if at least one side is positive; all sides zero (or
            // negative) leaves CropFilter null, so for example CropLeft 0, CropTop 8 still crops,
            // while 0, 0, 0, 0 does not.
            if (SettingsCommon.CropLeft > 0 || SettingsCommon.CropRight > 0 || SettingsCommon.CropTop > 0 || SettingsCommon.CropBottom > 0)
            {
                cropFilter = new VideoCropFilter {
                    CropLeft = SettingsCommon.CropLeft,
                    CropRight = SettingsCommon.CropRight,
                    CropTop = SettingsCommon.CropTop,
                    CropBottom = SettingsCommon.CropBottom
                };
            }


            VideoUnsharpFilter unsharpFilter = null;
            // The property pattern also rejects a null settings object, so a missing section
            // behaves like a disabled one.
            if (SettingsCommon.UnsharpFilterSettings is { Enabled: true })
            {
                // Custom mode copies all six luma and chroma values; the default mode sets only
                // the two amounts and leaves the kernel sizes at whatever the filter type defaults
                // to.
                if (SettingsCommon.UnsharpFilterSettings.UseCustom)
                {
                    unsharpFilter = new VideoUnsharpFilter
                    {
                        ChromaAmount = SettingsCommon.UnsharpFilterSettings.CustomChromaAmount,
                        ChromaSizeX = SettingsCommon.UnsharpFilterSettings.CustomChromaSizeX,
                        ChromaSizeY = SettingsCommon.UnsharpFilterSettings.CustomChromaSizeY,
                        LumaAmount = SettingsCommon.UnsharpFilterSettings.CustomLumaAmount,
                        LumaSizeX = SettingsCommon.UnsharpFilterSettings.CustomLumaSizeX,
                        LumaSizeY = SettingsCommon.UnsharpFilterSettings.CustomLumaSizeY,
                    };
                }
                else
                {
                    unsharpFilter = new VideoUnsharpFilter
                    {
                        LumaAmount = SettingsCommon.UnsharpFilterSettings.DefaultModeLumaAmount,
                        ChromaAmount = SettingsCommon.UnsharpFilterSettings.DefaultModeChromaAmount
                    };
                }
            }

            VideoDenoiseFilter denoiseFilter = null;
            if (SettingsCommon.DenoiseFilterSettings is { Enabled: true })
            {
                denoiseFilter = new VideoDenoiseFilter
                {
                    NoiseLevel = SettingsCommon.DenoiseFilterSettings.NoiseLevel,
                    LerpCoefficient = SettingsCommon.DenoiseFilterSettings.LerpCoefficient,
                    WeightThreshold = SettingsCommon.DenoiseFilterSettings.WeightThreshold,
                    CounterThreshold = SettingsCommon.DenoiseFilterSettings.CounterThreshold,
                    GaussianSigma = SettingsCommon.DenoiseFilterSettings.GaussianSigma,
                    WindowRadius = SettingsCommon.DenoiseFilterSettings.WindowRadius
                };
            }

            VideoDenoiseChromaGuidedFilter? denoiseChromaGuided = null;
            var dcgSettings = SettingsCommon.DenoiseChromaGuidedFilterSettings;
            // Comparing the nullable result with true treats null settings and Enabled false the
            // same way; the filters below use the same check.
            if (dcgSettings?.Enabled == true)
            {
                denoiseChromaGuided = new VideoDenoiseChromaGuidedFilter
                {
                    Radius = dcgSettings.Radius,
                    SigmaSpatial = dcgSettings.SigmaSpatial,
                    SigmaRange = dcgSettings.SigmaRange,
                    LumaAlpha = dcgSettings.LumaAlpha,
                    ChromaAlpha = dcgSettings.ChromaAlpha,
                    EdgeStop = dcgSettings.EdgeStop
                };
            }

            // All nine temporal settings are copied one to one, including DebugMode, so any debug
            // output follows the stored settings.
            VideoTemporalDenoiseFilter? temporalDenoise = null;
            var tSettings = SettingsCommon.TemporalDenoiseFilterSettings;
            if (tSettings?.Enabled == true)
            {
                temporalDenoise = new VideoTemporalDenoiseFilter
                {
                    Profile = tSettings.Profile,
                    Strength = tSettings.Strength,
                    SigmaMotion = tSettings.SigmaMotion,
                    MinBlend = tSettings.MinBlend,
                    MaxBlend = tSettings.MaxBlend,
                    ClampK = tSettings.ClampK,
                    EdgeStop = tSettings.EdgeStop,
                    UseFilteredHistory = tSettings.UseFilteredHistory,
                    DebugMode = tSettings.DebugMode
                };
            }

            VideoUnsharpV2Filter? unsharpV2 = null;
            var unsharpV2Settings = SettingsCommon.UnsharpV2FilterSettings;
            if (unsharpV2Settings?.Enabled == true)
            {
                unsharpV2 = new VideoUnsharpV2Filter
                {
                    Sharpness = unsharpV2Settings.Sharpness,
                    EdgeStop = unsharpV2Settings.EdgeStop,
                    HaloClamp = unsharpV2Settings.HaloClamp,
                    NoiseSigma = unsharpV2Settings.NoiseSigma,
                    SaturationGuard = unsharpV2Settings.SaturationGuard,
                    TapsX = unsharpV2Settings.TapsX,
                    TapsY = unsharpV2Settings.TapsY,
                    ShowEdges = unsharpV2Settings.ShowEdges
                };
            }

            // Guided detail enhancement settings
            VideoGuidedDetailEnhanceFilter? guidedDetailEnhance = null;
            var guidedSettings = SettingsCommon.GuidedDetailEnhanceFilterSettings;
            if (guidedSettings?.Enabled == true)
            {
                guidedDetailEnhance = new VideoGuidedDetailEnhanceFilter
                {
                    Strength = guidedSettings.Strength,
                    Radius = guidedSettings.Radius,
                    Epsilon = guidedSettings.Epsilon,
                    SaturationGuard = guidedSettings.SaturationGuard,
                    NoiseSigma = guidedSettings.NoiseSigma
                };
            }

            // Adaptive edge-aware sharpen settings
            VideoAdaptiveEdgeAwareSharpenFilter? adaptiveEdgeAwareSharpen = null;
            var adaptiveSettings = SettingsCommon.AdaptiveEdgeAwareSharpenFilterSettings;
            if (adaptiveSettings?.Enabled == true)
            {
                adaptiveEdgeAwareSharpen = new VideoAdaptiveEdgeAwareSharpenFilter
                {
                    FilterMode = adaptiveSettings.FilterMode,
                    Radius = adaptiveSettings.Radius,
                    SigmaSpatial = adaptiveSettings.SigmaSpatial,
                    SigmaRange = adaptiveSettings.SigmaRange,
                    Epsilon = adaptiveSettings.Epsilon,
                    EdgeAdapt = adaptiveSettings.EdgeAdapt,
                    SlopeBoost = adaptiveSettings.SlopeBoost,
                    Strength = adaptiveSettings.Strength,
                    SaturationGuard = adaptiveSettings.SaturationGuard,
                    NoiseSigma = adaptiveSettings.NoiseSigma
                };
            }

            // Gamma takes its transfer mode and value through the constructor rather than
            // initializers.
            VideoGammaFilter gammaFilter = null;
            if (SettingsCommon.GammaFilterSettings is { Enabled: true })
            {
                gammaFilter = new VideoGammaFilter(SettingsCommon.GammaFilterSettings.TransferMode, SettingsCommon.GammaFilterSettings.Gamma);
            }

            VideoColorSaturationFilter colorSaturationFilter = null;
            if (SettingsCommon.ColorSaturationFilterSettings is { Enabled: true })
            {
                colorSaturationFilter = new VideoColorSaturationFilter(SettingsCommon.ColorSaturationFilterSettings.Saturation);
            }

            VideoToneMapFilter toneMap = null;
            var tmSettings = SettingsCommon.ToneMapFilterSettings;
            if (tmSettings?.Enabled == true)
            {
                toneMap = new VideoToneMapFilter {
                    Mode = tmSettings.Mode,
                    Exposure = tmSettings.Exposure,
                    WhitePoint = tmSettings.WhitePoint,
                    K = tmSettings.K,
                    LumaPreserve = tmSettings.LumaPreserve,
                    HighlightDesatStart = tmSettings.HighlightDesatStart,
                    HighlightDesatStrength = tmSettings.HighlightDesatStrength,
                    HighlightCompress = tmSettings.HighlightCompress,
                    ShadowBoost = tmSettings.ShadowBoost,
                    GlobalContrast = tmSettings.GlobalContrast,
                    GlobalPivot = tmSettings.GlobalPivot
                };
            }

            // Local tone mapping is a separate filter from the global tone map above; either, both
            // or neither can be active, depending on each section's Enabled flag.
            VideoLocalToneMapFilter localToneMap = null;
            var ltmSettings = SettingsCommon.LocalToneMapFilterSettings;
            if (ltmSettings?.Enabled == true)
            {
                localToneMap = new VideoLocalToneMapFilter
                {
                    Algorithm = ltmSettings.Algorithm,

                    BaseRadiusPx = ltmSettings.BaseRadiusPx,
                    Strength = ltmSettings.Strength,
                    DetailContrast = ltmSettings.DetailContrast,

                    ShadowBoost = ltmSettings.ShadowBoost,
                    HighlightCompress = ltmSettings.HighlightCompress,
                    MidtonePivot = ltmSettings.MidtonePivot,

                    EdgeStop = ltmSettings.EdgeStop,

                    MinLocalGain = ltmSettings.MinLocalGain,
                    MaxLocalGain = ltmSettings.MaxLocalGain,

                    OperateOnLuma = ltmSettings.OperateOnLuma,
                    ChrominancePreserve = ltmSettings.ChrominancePreserve,
                    LocalVsGlobalBalance = ltmSettings.LocalVsGlobalBalance,

                    DebugMode = ltmSettings.DebugMode,

                    TemporalBlend = ltmSettings.TemporalBlend,
                    NoiseFloor = ltmSettings.NoiseFloor
                };
            }
            // Grid overlay and lens correction read the same settings section but are decided
            // separately: ShowGrid adds the grid even when correction is disabled, and Enabled
            // adds correction without a grid.
            LensIntrinsicsCorrectFilter lensIntrinsicsCorrect = null;
            VideoShowGridFilter showGridFilter = null;
            var lensR2UpSettings = SettingsCommon.LensIntrinsicsCorrectFilterSettings;
            if (lensR2UpSettings?.ShowGrid == true)
            {
                showGridFilter = new VideoShowGridFilter();
            }
            if (lensR2UpSettings != null && lensR2UpSettings.Enabled)
            {
                lensIntrinsicsCorrect = new LensIntrinsicsCorrectFilter(lensR2UpSettings.CameraMatrix, lensR2UpSettings.DistortionCoefficients);
            }

            VideoShowEdgesFilter showEdgesFilter = null;
            if (SettingsCommon.ShowEdgesFilterSettings is { Enabled: true })
            {
                var settings = SettingsCommon.ShowEdgesFilterSettings;
                // Color.FromArgb takes alpha, red, green, blue in that order and throws
                // ArgumentException if any component is outside 0 to 255, which would abort the
                // whole rebuild.
                showEdgesFilter = new VideoShowEdgesFilter(
                    System.Drawing.Color.FromArgb(settings.LuminanceA, settings.LuminanceR, settings.LuminanceG, settings.LuminanceB));
            }

            // Aruco
            VideoDetectArucoFilter detectAruco = null;
            // Each of the six draw flags is passed positionally, so their order must match the
            // filter constructor's parameter order.
            if (SettingsCommon.DetectArucoFilterSettings is { Enabled: true })
            {
                detectAruco = new VideoDetectArucoFilter(
                    SettingsCommon.DetectArucoFilterSettings.DrawCalibrationPoints,
                    SettingsCommon.DetectArucoFilterSettings.DrawCalibrationIds,
                    SettingsCommon.DetectArucoFilterSettings.DrawMarkers,
                    SettingsCommon.DetectArucoFilterSettings.DrawMarkerIds,
                    SettingsCommon.DetectArucoFilterSettings.DrawCoverage,
                    SettingsCommon.DetectArucoFilterSettings.DrawExtraInfo);
            }

            // RAW Denoising Green-Guided Filter
            VideoRawDenoiseGreenGuidedFilter? rawDenoiseGreenGuided = null;
            if (SettingsCommon.RawDenoiseGreenGuidedFilterSettings?.Enabled == true)
            {
                rawDenoiseGreenGuided = new VideoRawDenoiseGreenGuidedFilter
                {
                    Profile = SettingsCommon.RawDenoiseGreenGuidedFilterSettings.Profile,
                    Radius = SettingsCommon.RawDenoiseGreenGuidedFilterSettings.Radius,
                    UseSigmaMap = SettingsCommon.RawDenoiseGreenGuidedFilterSettings.UseSigmaMap,
                    NoiseSigma = SettingsCommon.RawDenoiseGreenGuidedFilterSettings.NoiseSigma,
                    EpsK = SettingsCommon.RawDenoiseGreenGuidedFilterSettings.EpsK,
                    EdgeThreshold = SettingsCommon.RawDenoiseGreenGuidedFilterSettings.EdgeThreshold,
                    GreenWeight = SettingsCommon.RawDenoiseGreenGuidedFilterSettings.GreenWeight,
                    GreenDenoise = SettingsCommon.RawDenoiseGreenGuidedFilterSettings.GreenDenoise,
                    StrengthRB = SettingsCommon.RawDenoiseGreenGuidedFilterSettings.StrengthRB,
                    StrengthG = SettingsCommon.RawDenoiseGreenGuidedFilterSettings.StrengthG,
                    SaturationGuard = SettingsCommon.RawDenoiseGreenGuidedFilterSettings.SaturationGuard
                };
            }

            // Only Auto maps to Auto; every other settings mode becomes Custom, which then uses
            // the matrix and offset copied below.
            VideoColorCorrectionMatrixFilter? colorCorrectionFilter = null;
            if (SettingsCommon.ColorCorrectionMatrixFilterSettings?.Enabled == true)
            {
                var ccmSettings = SettingsCommon.ColorCorrectionMatrixFilterSettings;
                colorCorrectionFilter = new VideoColorCorrectionMatrixFilter
                {
                    Mode = ccmSettings.Mode == VideoColorCorrectionMatrixFilterSettings.CcmMode.Auto
                        ? VideoColorCorrectionMatrixFilter.CcmMode.Auto
                        : VideoColorCorrectionMatrixFilter.CcmMode.Custom,
                    SensorType = ccmSettings.SensorType,
                    CustomMatrix3x3 = ccmSettings.Matrix3x3,
                    CustomOffset3 = ccmSettings.Offset3,
                    ClampOutput = ccmSettings.ClampOutput
                };
            }
            VideoDemosaicFilter? demosaicFilter = null;
            // There is no Enabled flag for demosaicing: the filter exists whenever the settings
            // section exists, which is the same test IsMonoCamera uses, so demosaicing is on for
            // every source that is not mono.
            if (SettingsCommon.DemosaicFilterSettings != null)
            {
                demosaicFilter = new VideoDemosaicFilter
                {
                    Algorithm = SettingsCommon.DemosaicFilterSettings.Algorithm
                };
            }

            VideoRawWhiteBalanceFilter? rawWhiteBalanceFilter = null;
            // White balance is skipped for mono sources even when enabled, since they have no
            // demosaic settings and so no color channels to balance.
            if (SettingsCommon.WhiteBalanceFilterSettings is { Enabled: true } && !IsMonoCamera)
            {
                rawWhiteBalanceFilter = new VideoRawWhiteBalanceFilter
                {
                    Mode = SettingsCommon.WhiteBalanceFilterSettings.Mode,
                    GainR = SettingsCommon.WhiteBalanceFilterSettings.GainR,
                    GainG = SettingsCommon.WhiteBalanceFilterSettings.GainG,
                    GainB = SettingsCommon.WhiteBalanceFilterSettings.GainB,
                    Shoulder = SettingsCommon.WhiteBalanceFilterSettings.Shoulder,
                    Strength = SettingsCommon.WhiteBalanceFilterSettings.Strength,
                    MinkowskiP = SettingsCommon.WhiteBalanceFilterSettings.MinkowskiP,
                    WhitePatchPercent = SettingsCommon.WhiteBalanceFilterSettings.WhitePatchPercent
                };
            }
            // A second filter is built from the same white balance section: the raw variant takes
            // Shoulder, this one takes Kelvin, tint, Bradford and sRGB options, and both are
            // enabled or disabled together.
            VideoWhiteBalanceFilter? whiteBalanceFilter = null;
            if (SettingsCommon.WhiteBalanceFilterSettings is { Enabled: true } && !IsMonoCamera)
            {
                whiteBalanceFilter = new VideoWhiteBalanceFilter
                {
                    Mode = SettingsCommon.WhiteBalanceFilterSettings.Mode,
                    GainR = SettingsCommon.WhiteBalanceFilterSettings.GainR,
                    GainG = SettingsCommon.WhiteBalanceFilterSettings.GainG,
                    GainB = SettingsCommon.WhiteBalanceFilterSettings.GainB,
                    Kelvin = SettingsCommon.WhiteBalanceFilterSettings.Kelvin,
                    TintDuv = SettingsCommon.WhiteBalanceFilterSettings.TintDuv,
                    MinkowskiP = SettingsCommon.WhiteBalanceFilterSettings.MinkowskiP,
                    WhitePatchPercent = SettingsCommon.WhiteBalanceFilterSettings.WhitePatchPercent,
                    UseBradford = SettingsCommon.WhiteBalanceFilterSettings.UseBradford,
                    LinearizeSRgb = SettingsCommon.WhiteBalanceFilterSettings.LinearizeSRgb,
                    Strength = SettingsCommon.WhiteBalanceFilterSettings.Strength
                };
            }

            // Null entries mean the step is off; F16 processing is copied unconditionally.
            return new ImageProcessingTransforms
            {
                Flip = flip,
                Mirror = mirror,
                DeinterlaceFilter = deinterlaceFilter,
                RotateFilter = rotate,
                CropFilter = cropFilter,
                UnsharpFilter = unsharpFilter,
                SharpenUnsharpV2Filter = unsharpV2,
                GuidedDetailEnhanceFilter = guidedDetailEnhance,
                AdaptiveEdgeAwareSharpenFilter = adaptiveEdgeAwareSharpen,
                DenoiseFilter = denoiseFilter,
                DenoiseChromaGuidedFilter = denoiseChromaGuided,
                TemporalDenoiseFilter = temporalDenoise,
                GammaFilter = gammaFilter,
                ColorSaturationFilter = colorSaturationFilter,
                ToneMapFilter = toneMap,
                LocalToneMapFilter = localToneMap,
                LensIntrinsicsCorrectFilter = lensIntrinsicsCorrect,
                ShowGridFilter = showGridFilter,
                ShowEdges = showEdgesFilter,
                DetectAruco = detectAruco,
                RawDenoiseGreenGuidedFilter = rawDenoiseGreenGuided,
                DemosaicFilter = demosaicFilter,
                ColorCorrectionMatrixFilter = colorCorrectionFilter,
                RawWhiteBalanceFilter = rawWhiteBalanceFilter,
                WhiteBalanceFilter = whiteBalanceFilter,
                UseF16Processing = SettingsCommon.UseF16Processing
            };
        }

        #endregion

        #region from IVideoSource


        // Backing fields
        private bool _isConnected;
        private bool _isEnabled;
        /// <summary>
        /// Starts true, so motion capture is on for a new source until it is switched off.
        /// </summary>
        private bool _isMotionCaptureEnabled = true;
        private bool _isMotionCaptureLoading;
        private bool _isAvailable;
        private string _name;
        private string _angle;
        private bool _isLicensed;
        private bool _canBeEnabled;
        /// <summary>
        /// Reactive helpers set once in the default constructor and read by AngleOrName and
        /// CameraAngle.
        /// </summary>
        private readonly ObservableAsPropertyHelper<string> _angleOrNameProp;
        private readonly ObservableAsPropertyHelper<CameraAngleEnum> _cameraAngleProp;

        /// <summary>
        /// Gets or sets the type of the video source when this instance was stored in the database.
        /// This is derived source type can be promoted, for example <see cref="VideoSourceTypeEnum.Cine"/> to <see cref="VideoSourceTypeEnum.CineGif"/>
        /// </summary>
        public VideoSourceTypeEnum OriginalSourceType { get; set; }

        /// <summary>
        /// Replaceable as a whole object, unlike FrameStatistics and Format, which are fixed to the
        /// instances created in the constructor.
        /// </summary>
        public VideoSourceSettingsEncoding SettingsEncoding { get; set; }

        public VideoSourceFrameStatistics FrameStatistics { get; }

        public VideoSourceFormat Format { get; }

        /// <summary>
        /// The original name
        /// </summary>
        public string Originalname { get; set; }

        /// <summary>
        /// Read-only view of the latest value from the Angle and Name pipeline set up in the
        /// constructor.
        /// </summary>
        public string AngleOrName => _angleOrNameProp.Value;

        /// <summary>
        /// Runtime state, not written to XML; the same holds for CanBeEnabled, IsAvailable and
        /// IsLicensed below.
        /// </summary>
        [XmlIgnore]
        public bool IsConnected
        {
            get => _isConnected;
            set => this.RaiseAndSetIfChanged(ref _isConnected, value);
        }

        /// <summary>
        /// Replaceable calibration object; the constructor gives every source an empty one so it is
        /// not null by default.
        /// </summary>
        public ViewCalibration ViewCalibration { get; set; }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => this.RaiseAndSetIfChanged(ref _isEnabled, value);
        }

        public bool IsMotionCaptureEnabled
        {
            get => _isMotionCaptureEnabled;
            set => this.RaiseAndSetIfChanged(ref _isMotionCaptureEnabled, value);
        }

        public bool IsMotionCaptureLoading
        {
            get => _isMotionCaptureLoading;
            set => this.RaiseAndSetIfChanged(ref _isMotionCaptureLoading, value);
        }

        /// <summary>
        /// Gets or sets the device name
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// The common settings
        /// </summary>
        public VideoSourceSettingsCommon SettingsCommon { get; set; }

        /// <summary>
        /// Gets or sets the type of this instance.
        /// </summary>
        public VideoSourceTypeEnum Type { get; set; }

        /// <summary>
        /// Shares the _name backing field with Name, so both return the same text; each setter
        /// raises change notification only under its own property name.
        /// </summary>
        public string DisplayName
        {
            // A null, empty or whitespace name falls back to Identifier, so the result is empty
            // only if Identifier is too.
            get => string.IsNullOrWhiteSpace(_name) ? Identifier : _name;
            set => this.RaiseAndSetIfChanged(ref _name, value);
        }

        public string Name
        {
            get => string.IsNullOrWhiteSpace(_name) ? Identifier : _name;
            set => this.RaiseAndSetIfChanged(ref _name, value);
        }

        /// <summary>
        /// Holds the free-text angle label that AngleOrName and CameraAngle are derived from.
        /// </summary>
        public string Angle
        {
            get => _angle;
            set
            {
                this.RaiseAndSetIfChanged(ref _angle, value);
                // Raised right away so bindings to CameraAngle refresh with the Angle change; the
                // parsed value itself arrives through the observable pipeline.
                this.RaisePropertyChanged(nameof(CameraAngle));
            }
        }

        /// <summary>
        /// Gets or sets the camera angle.
        /// </summary>
        public CameraAngleEnum CameraAngle
        {
            // Returns the parsed form of AngleOrName, so if Angle is empty the angle is parsed
            // from the name instead.
            get => _cameraAngleProp.Value;
            set
            {
                // Each enum value is written as a text label into Angle, which then flows back
                // through AngleOrName and the parser; for example TopDown writes "Top Down".
                switch (value)
                {
                    case CameraAngleEnum.NotSet:
                        Angle = "Not set";
                        break;
                    case CameraAngleEnum.Unknown:
                        Angle = "Unknown";
                        break;
                    case CameraAngleEnum.DownTheLine:
                        Angle = "Down the line";
                        break;
                    case CameraAngleEnum.TopDown:
                        Angle = "Top Down";
                        break;
                    case CameraAngleEnum.FaceOnRight:
                        Angle = "Face on right";
                        break;
                    case CameraAngleEnum.FaceOnLeft:
                        Angle = "Face on left";
                        break;
                    case CameraAngleEnum.Freehand:
                        Angle = "Freehand";
                        break;
                    // An undefined enum value throws before Angle is touched, so the stored label
                    // stays unchanged.
                    default:
                        throw new ArgumentOutOfRangeException(nameof(value));
                }
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Replaceable encoder settings; the constructor supplies a default instance.
        /// </summary>
        public VideoEncoderSettings VideoEncoderSettings { get; set; }

        [XmlIgnore]
        public bool CanBeEnabled
        {
            get => _canBeEnabled;
            set => this.RaiseAndSetIfChanged(ref _canBeEnabled, value);
        }

        [XmlIgnore]
        public bool IsAvailable
        {
            get => _isAvailable;
            set => this.RaiseAndSetIfChanged(ref _isAvailable, value);
        }

        [XmlIgnore]
        public bool IsLicensed
        {
            get => _isLicensed;
            set => this.RaiseAndSetIfChanged(ref _isLicensed, value);
        }

        /// <summary>
        /// Requires a non-null source. Laptop sources append the angle label, so one device can
        /// yield several identities: Identifier "cam0" with Angle "Top Down" gives "cam0#Top Down",
        /// and a null Angle gives "cam0#".
        /// </summary>
        public static VideoSourceIdentifier ToIdentifier(VideoSource a)
        {
            if (a.Type != VideoSourceTypeEnum.Laptop)
            {
                return new VideoSourceIdentifier(a.Identifier, a.Type);
            }
            return new VideoSourceIdentifier($"{a.Identifier}#{a.Angle}", a.Type);
        }

        /// <summary>
        /// Same reference, including both null, is equal; one null is not; otherwise both sides are
        /// converted to VideoSourceIdentifier and those are compared.
        /// </summary>
        public static bool operator ==(VideoSource a, VideoSource b)
        {
            if (ReferenceEquals(a, b)) { return true; }
            if (a is null || b is null) { return false; }
            return ((VideoSourceIdentifier)a).Equals((VideoSourceIdentifier)b);
        }

        public static bool operator !=(VideoSource a, VideoSource b)
            => !(a == b);

        /// <summary>
        /// Requires the exact same runtime type, so instances of two different derived classes
        /// never compare equal here even with the same identifier.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is null) { return false; }
            if (ReferenceEquals(this, obj)) { return true; }
            if (obj.GetType() != GetType()) { return false; }
            return Equals((VideoSource)obj);
        }

        /// <summary>
        /// Hashes the same identifier conversion that the equality members compare, so equal
        /// sources produce equal hash codes.
        /// </summary>
        public override int GetHashCode() => ((VideoSourceIdentifier)this).GetHashCode();

        /// <summary>
        /// Only stores the rotation in the settings; the active RotateFilter keeps its old value
        /// until UpdateProcessingTransforms rebuilds the transforms.
        /// </summary>
        public void SetRotation(int value)
        {
            SettingsCommon.Rotate = value;
        }

        #endregion

        #region from IEquatable

        public bool Equals(VideoSource other)
        {
            if (other is null) { return false; }
            if (ReferenceEquals(this, other)) { return true; }
            // Delegates to the identifier conversion, the same comparison the == operator uses.
            return ((VideoSourceIdentifier)this).Equals((VideoSourceIdentifier)other);
        }
        #endregion
        /// <summary>
        /// A source counts as mono exactly when it has no demosaic settings; this controls whether
        /// demosaic and both white balance filters are built.
        /// </summary>
        public bool IsMonoCamera => SettingsCommon.DemosaicFilterSettings == null;

        /// <summary>
        /// Requires WhiteBalanceFilterSettings to be non-null, because its Mode is read before any
        /// filter is built.
        /// </summary>
        public void UpdateProcessingTransforms()
        {
            var auto = SettingsCommon.WhiteBalanceFilterSettings;
            // For any of the three automatic white balance modes, a FirstFrame sampling mode is
            // changed to EveryNthFrames; the change is written into the stored settings, not just
            // into this rebuild.
            if (auto.Mode == WhiteBalanceMode.Auto || auto.Mode == WhiteBalanceMode.AutoRgb || auto.Mode == WhiteBalanceMode.AutoKelvin)
            {
                if (auto.AutoSamplingMode == WhiteBalanceAutoSamplingMode.FirstFrame)
                {
                    auto.AutoSamplingMode = WhiteBalanceAutoSamplingMode.EveryNthFrames;
                }
            }

            // The new transforms reflect SettingsCommon as it stands now, including the sampling
            // mode changed above.
            var imageProcessingTransforms = CreateProcessingTransforms();
            // LocalToneMapFilterSettings may be null here, and Enabled is then logged as empty.
            Log.Collect.Info($"UpdateProcessingTransforms: LocalToneMapFilter is {(imageProcessingTransforms.LocalToneMapFilter != null ? "set" : "null")}, LocalToneMapFilterSettings.Enabled = {SettingsCommon.LocalToneMapFilterSettings?.Enabled}");
            // Publishing through the reactive setter notifies observers of ImageSettingsTransforms
            // that a new filter set is in place.
            ImageSettingsTransforms = imageProcessingTransforms;
        }
    }
}
