/*
 * Per-device camera configuration. Type flags for DirectShow, Point Grey, Prosilica GigE, uEye,
 * Halcon and GenICam sit beside the matching vendor config view models. A long set of
 * image-processing view models covers crop, mirror and rotate, gamma, saturation, tone mapping,
 * several denoise and sharpen variants, color correction, demosaic, white balance, intrinsics
 * correction and ArUco detection. Warning flags and text report limits from exposure and host
 * speed, and when crop is set while a region of interest is available. FilterMode is settable,
 * while IsAdvancedOrHigher and IsGuruMode are read-only. Save is asynchronous and hands back a
 * Task for callers to await.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using CameraAngleEnum = MelraLin.Collect.Core.Video.CameraAngleEnum;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public interface IVideoDeviceConfigVM : IDisposable
{
    /// <summary>
    /// Nullable, so an unset delay can be told apart from an explicit 0 ms.
    /// </summary>
    int? VideoDelayMilliSeconds { get; set; }

    ICameraSettingsEntryCropVM CropVM { get; }

    ICameraSettingsEntryDirectShowConfigVM DirectShowVM { get; }

    bool IsDirectShowType { get; }

    bool IsPointGreyType { get; }

    bool IsProsilicaGigEType { get; }

    bool RegionOfInterestImplemented { get; }

    bool IsUEyeType { get; }

    ICameraSettingsEntryMirrorRotateVM MirrorRotateVM { get; }

    ICameraSettingsEntryPointGreyConfigVM PointGreyVM { get; }

    ICameraSettingsEntryProsilicaConfigVM ProsilicaVM { get; }

    /// <summary>
    /// Read-only warning state; the host-speed warning comes with its own text, the others are
    /// flags only.
    /// </summary>
    bool ShowFpsLimitedByExposureWarning { get; }

    bool ShowLimitedByHostSpeedWarning { get; }

    string ShowLimitedHostSpeedWarningText { get; }

    bool ShowCropWithRoiAvailableWarning { get; }

    ICameraSettingsEntryUEyeConfigVM UEyeVM { get; }

    ICameraSettingsEntryHalconConfigVM HalconVM { get; }

    bool IsHalconType { get; }

    ICameraSettingsEntrySharpeningVM SharpeningVM { get; }
    ICameraSettingsEntryDebugCamConfigVM DebugCamVM { get; }

    ICameraSettingsEntryGammaVM GammaVM { get; }
    ICameraSettingsEntryColorSaturationVM ColorSaturationVM { get; }

    ICameraSettingsEntryToneMapSimpleVM ToneMapSimpleVM { get; }

    ICameraSettingsEntryDenoiseVM DenoiseVM { get; }

    ICameraSettingsEntryTemporalDenoiseVM TemporalDenoiseVM { get; }

    ICameraSettingsEntryRawDenoiseVM RawDenoiseVM { get; }

    ICameraSettingsEntryDenoiseChromaGuidedVM DenoiseChromaGuidedVM { get; }

    ICameraSettingsEntryColorCorrectionMatrixVM ColorCorrectionMatrixVM { get; }

    ICameraSettingsEntryDemosaicVM DemosaicVM { get; }

    ICameraSettingsEntryWhiteBalanceVM WhiteBalanceVM { get; }

    ICameraSettingsEntryUnsharpV2VM SharpenUnsharpV2VM { get; }

    ICameraSettingsEntrySharpenGuidedDetailEnhanceVM SharpenGuidedDetailEnhanceVM { get; }
    ICameraSettingsEntrySharpenAdaptiveEdgeAwareVM SharpenAdaptiveEdgeAwareVM { get; }

    /// <summary>
    /// Uses the alias declared above, so this is the Collect.Core.Video enum and not any same-named
    /// type from the DomainModel.Video namespace that is also imported.
    /// </summary>
    CameraAngleEnum CameraAngle  { get; set; }

    List<CameraAngleEnum> AvailableCameraAngles { get; }

    /// <summary>
    /// Read-only companion to the settable CameraAngle; the interface itself does not tie the two
    /// together.
    /// </summary>
    bool IsCameraAngleSet { get; }

    VideoSource VideoSource { get; }

    string TypeName { get; }

    ICameraRoiSettingsVM CameraRoiSettingsVM { get; }

    bool IsGenICamType { get; }

    ICameraSettingsEntryGenICamVM GenICamVM { get; }

    ICameraSettingsEntryPixelFormatVM PixelFormatVM { get; }

    ICameraSettingsEntryIntrinsicsCorrectVM IntrinsicsCorrectVM { get; }

    ICameraSettingsEntryDetectArucoVM DetectArucoVM { get; }

    /// <summary>
    /// UseF16Processing and ShowEdgesEnabled are the only processing switches writable through this
    /// interface.
    /// </summary>
    bool UseF16Processing { get; set; }

    bool ShowEdgesEnabled { get; set; }

    bool IsRawMode { get; }

    /// <summary>
    /// Writable, unlike IsAdvancedOrHigher and IsGuruMode, which only report state.
    /// </summary>
    FilterModeLevel FilterMode { get; set; }

    bool IsAdvancedOrHigher { get; }

    bool IsGuruMode { get; }

    ICameraSettingsEntryDebugVM DebugVM { get; }

    ICommand ResetAllFiltersToDefaultsCommand { get; }

    /// <summary>
    /// Returns a Task, so await it before assuming the settings are saved or closing the view.
    /// </summary>
    Task Save();
}
