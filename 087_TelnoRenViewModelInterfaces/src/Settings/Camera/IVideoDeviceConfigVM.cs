/*
 * Declares the per-camera configuration view model. For each camera family (DirectShow, Point
 * Grey, Prosilica GigE, UEye, Halcon, GenICam, plus a debug camera) it offers a child settings
 * view model, and all but the debug camera also have an Is...Type flag. Further children cover
 * crop, mirror and rotate, sharpening, gamma, denoise, ROI, intrinsics correction and ArUco
 * detection. It also holds video delay, camera angle and read-only warnings, and Save returns a
 * Task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public interface IVideoDeviceConfigVM : IDisposable
{
    /// <summary>
    /// Nullable, so the delay can be left unset as well as set to zero or another value in
    /// milliseconds.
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
    /// Read-only warning flags; the host speed warning also has its own text.
    /// </summary>
    bool ShowFpsLimitedByExposureWarning { get; }
    bool ShowLimitedByHostSpeedWarning { get; }
    string ShowLimitedHostSpeedWarningText { get; }
    ICameraSettingsEntryUEyeConfigVM UEyeVM { get; }
    ICameraSettingsEntryHalconConfigVM HalconVM { get; }
    bool IsHalconType { get; }
    ICameraSettingsEntrySharpeningVM SharpeningVM { get; }
    ICameraSettingsEntryDebugCamConfigVM DebugCamVM { get; }
    ICameraSettingsEntryGammaVM GammaVM { get; }
    ICameraSettingsEntryDenoiseVM DenoiseVM { get; }
    /// <summary>
    /// Settable angle next to the list of choices and a read-only flag that reports whether an
    /// angle is set.
    /// </summary>
    CameraAngleEnum CameraAngle { get; set; }
    List<CameraAngleEnum> AvailableCameraAngles { get; }
    bool IsCameraAngleSet { get; }
    VideoSource VideoSource { get; }
    string TypeName { get; }
    ICameraRoiSettingsVM CameraRoiSettingsVM { get; }
    bool IsGenICamType { get; }
    ICameraSettingsEntryGenICamVM GenICamVM { get; }
    ICameraSettingsEntryIntrinsicsCorrectVM IntrinsicsCorrectVM { get; }
    ICameraSettingsEntryDetectArucoVM DetectArucoVM { get; }

    Task Save();
}
