/*
 * Per-source image settings shared by all video source types: crop, rotation, mirroring,
 * deinterlacing, a time delay, and one settings object per video filter. It derives from
 * ReactiveObject, but only Rotate, NeedToShowRotate and the [Reactive] properties raise change
 * notifications; the rest are plain auto-properties. VideoSourceDefaults resets and enables these
 * filter objects by property name, so a newly added filter property is left untouched there unless
 * it is listed.
 */
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using MelraLin.Video.Core;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace MelraLin.Collect.Core.Video;

public class VideoSourceSettingsCommon : ReactiveObject
{
    /// <summary>
    /// With DefaultValue set, XmlSerializer skips writing this value when it equals Continuous. The
    /// initializer gives a fresh object the same value, so an absent element reads back as
    /// Continuous.
    /// </summary>
    [DefaultValue(VideoDeinterlaceOutputModeEnum.Continuous)]
    public VideoDeinterlaceOutputModeEnum DeinterlaceOutputMode { get; set; } = VideoDeinterlaceOutputModeEnum.Continuous;

    /// <summary>
    /// Creates every filter settings object, so a new instance has no null filter settings. A
    /// filter added as a property also needs a line here, or it starts null.
    /// </summary>
    public VideoSourceSettingsCommon()
    {
        DenoiseFilterSettings = new VideoDenoiseFilterSettings();
        UnsharpFilterSettings = new VideoUnsharpFilterSettings();
        DenoiseChromaGuidedFilterSettings = new VideoDenoiseChromaGuidedFilterSettings();
        TemporalDenoiseFilterSettings = new VideoTemporalDenoiseFilterSettings();
        UnsharpV2FilterSettings = new VideoUnsharpV2FilterSettings();
        GammaFilterSettings = new VideoGammaFilterSettings();
        ColorSaturationFilterSettings = new VideoColorSaturationFilterSettings();
        ToneMapFilterSettings = new VideoToneMapFilterSettings();
        LocalToneMapFilterSettings = new VideoLocalToneMapFilterSettings();
        LensIntrinsicsCorrectFilterSettings = new VideoLensIntrinsicsCorrectFilterSettings();
        ShowEdgesFilterSettings = new VideoShowEdgesFilterSettings();
        DetectArucoFilterSettings = new VideoDetectArucoFilterSettings();
        RawDenoiseGreenGuidedFilterSettings = new VideoRawDenoiseGreenGuidedFilterSettings();
        ColorCorrectionMatrixFilterSettings = new VideoColorCorrectionMatrixFilterSettings();
        WhiteBalanceFilterSettings = new VideoWhiteBalanceFilterSettings();
        DemosaicFilterSettings = new VideoDemosaicFilterSettings();
        GuidedDetailEnhanceFilterSettings = new VideoGuidedDetailEnhanceFilterSettings();
        AdaptiveEdgeAwareSharpenFilterSettings = new VideoAdaptiveEdgeAwareSharpenFilterSettings();
    }

    public int CropLeft { get; set; }

    public int CropRight { get; set; }

    public int CropTop { get; set; }

    public int CropBottom { get; set; }

    private int _rotate;

    public int Rotate
    {
        get => _rotate;
        // Also notifies NeedToShowRotate, because that property is computed from _rotate and
        // raises no change event of its own.
        set
        {
            this.RaiseAndSetIfChanged(ref _rotate, value);
            this.RaisePropertyChanged(nameof(NeedToShowRotate));
        }
    }

    public bool NeedToShowRotate => _rotate != 0;

    public bool Mirror { get; set; }

    public bool Flip { get; set; }

    public VideoInterlacedMode InterlacedInputMode { get; set; }

    /// <summary>
    /// Not serialized directly; XMLVideoDelay carries this value.
    /// </summary>
    [XmlIgnore]
    public TimeSpan VideoDelay { get; set; }

    /// <summary>
    /// Writes the delay as an XML attribute named VideoDelay in xs:duration form via XmlConvert, so
    /// 1.5 seconds becomes "PT1.5S". A malformed attribute makes the setter throw FormatException.
    /// </summary>
    [XmlAttribute("VideoDelay", DataType = "duration")]
    public string XMLVideoDelay
    {
        get => XmlConvert.ToString(VideoDelay);
        set => VideoDelay = XmlConvert.ToTimeSpan(value);
    }

    public VideoDenoiseFilterSettings DenoiseFilterSettings { get; set; }

    public VideoUnsharpFilterSettings UnsharpFilterSettings { get; set; }

    public VideoDenoiseChromaGuidedFilterSettings DenoiseChromaGuidedFilterSettings { get; set; }

    public VideoTemporalDenoiseFilterSettings TemporalDenoiseFilterSettings { get; set; }

    public VideoUnsharpV2FilterSettings UnsharpV2FilterSettings { get; set; }

    public VideoGammaFilterSettings GammaFilterSettings { get; set; }
    public VideoColorSaturationFilterSettings ColorSaturationFilterSettings { get; set; }
    public VideoToneMapFilterSettings ToneMapFilterSettings { get; set; }
    public VideoLocalToneMapFilterSettings LocalToneMapFilterSettings { get; set; }

    /// <summary>
    /// [Reactive] has Fody weave a change-notifying setter, so replacing this object is observable,
    /// unlike the neighbouring filter properties.
    /// </summary>
    [Reactive]
    public VideoLensIntrinsicsCorrectFilterSettings LensIntrinsicsCorrectFilterSettings { get; set; }

    public VideoShowEdgesFilterSettings ShowEdgesFilterSettings { get; set; }
    public VideoDetectArucoFilterSettings DetectArucoFilterSettings { get; set; }
    public VideoRawDenoiseGreenGuidedFilterSettings RawDenoiseGreenGuidedFilterSettings { get; set; }
    public VideoColorCorrectionMatrixFilterSettings ColorCorrectionMatrixFilterSettings { get; set; }
    public VideoWhiteBalanceFilterSettings WhiteBalanceFilterSettings { get; set; }
    public VideoDemosaicFilterSettings DemosaicFilterSettings { get; set; }
    public VideoGuidedDetailEnhanceFilterSettings GuidedDetailEnhanceFilterSettings { get; set; }
    public VideoAdaptiveEdgeAwareSharpenFilterSettings AdaptiveEdgeAwareSharpenFilterSettings { get; set; }

    /// <summary>
    /// Fody also weaves a change-notifying setter here; the value is off by default.
    /// </summary>
    [Reactive] public bool UseF16Processing { get; set; } = false;
}
