/*
 * Gathers the settings of one video device: a video delay, shared sub view models for crop, mirror
 * and rotate, sharpening, gamma, lens correction and denoise, and a configuration view model for
 * each camera type. Boolean Is...Type properties pair with the type-specific view models for
 * DirectShow, PointGrey, Prosilica GigE, uEye, Halcon and Spinnaker. Camera angle, region of
 * interest and type name sit alongside them, and Save is asynchronous.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelraLin.Collect.Core.Video;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IVideoDeviceConfigVM : IDisposable
    {
        /// <summary>
        /// Nullable, so an unset delay can be told apart from a delay of zero.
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

        bool ShowFpsLimitedByExposureWarning { get; }

        ICameraSettingsEntryUEyeConfigVM UEyeVM { get; }
        ICameraSettingsEntryHalconConfigVM HalconVM { get; }
        bool IsHalconType { get; }
        ICameraSettingsEntrySharpeningVM SharpeningVM { get; }
        ICameraSettingsEntryDebugCamConfigVM DebugCamVM { get; }
        ICameraSettingsEntryGammaVM GammaVM { get; }
        ICameraSettingsEntryLensCorrectVM LensCorrectVM { get; }
        ICameraSettingsEntryDenoiseVM DenoiseVM { get; }

        /// <summary>
        /// Settable angle; AvailableCameraAngles holds the choices offered, and IsCameraAngleSet
        /// reports on the selection.
        /// </summary>
        CameraAngleEnum CameraAngle { get; set; }
        List<CameraAngleEnum> AvailableCameraAngles { get; }
        bool IsCameraAngleSet { get; }

        VideoSource VideoSource { get; }

        string TypeName { get; }

        ICameraRoiSettingsVM CameraRoiSettingsVM { get; }

        bool IsSpinnakerType { get; }
        ICameraSettingsEntrySpinnakerConfigVM SpinnakerVM { get; }

        /// <summary>
        /// Returns a Task, so callers await it to see completion or errors.
        /// </summary>
        Task Save();
    }
}
