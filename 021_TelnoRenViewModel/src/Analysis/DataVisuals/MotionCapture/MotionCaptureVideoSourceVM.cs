/*
 * Wraps one video source as an entry in a motion-capture source list. Angle, name and
 * lens-correction state are copied once in the constructor. IsChecked reads and writes the
 * source's own motion-capture flag, and when the source is a video clip, each change is saved
 * through the unit of work.
 */
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

using ReactiveUI;

using TelnoRen.Model;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;

public sealed class MotionCaptureVideoSourceVM : ReactiveObject, IMotionCaptureVideoSourceVM
{
    private readonly IVideoSource     _videoSource;
    private readonly IUnitOfWork _unitOfWork;

    public MotionCaptureVideoSourceVM(IVideoSource videoSource, IUnitOfWork unitOfWork)
    {
        _videoSource = videoSource;
        _unitOfWork = unitOfWork;
        CameraAngle = videoSource.Angle;
        VideoSource = videoSource.Name;
        IsCalibrated = videoSource.SettingsCommon.LensIntrinsicsCorrectFilterSettings.Enabled;
        LensCorrectionToolTip = IsCalibrated ? "Lens Correction active" : "Lens Correction is missing";
        // Support is decided once, from the camera angle cast by numeric value into the domain
        // enum.
        IsMotionCaptureSupported = AllowedCameraAngles.Allowed((MelraLin.MotionCatalyst.DomainModel.Video.CameraAngleEnum)videoSource.CameraAngle);
    }

    public bool IsMotionCaptureSupported { get; }

    public bool IsChecked
    {
        // Reports false for an unsupported angle even when the source's flag is set.
        get => _videoSource.IsMotionCaptureEnabled && IsMotionCaptureSupported;
        set
        {
            // Compares the raw flag rather than the getter, and an unchanged value returns early
            // with no notification and no save.
            if (_videoSource.IsMotionCaptureEnabled == value)
                return;

            _videoSource.IsMotionCaptureEnabled = value;
            this.RaisePropertyChanged();

            // Only video clip sources are persisted here, and other sources just keep the changed
            // flag in memory.
            if (_videoSource is VideoSourceVideoClip vs)
                vs.SaveVideoClip(_unitOfWork);
        }
    }

    public string CameraAngle { get; set; }

    public string VideoSource { get; set; }

    public bool IsCalibrated { get; set; }

    public string LensCorrectionToolTip { get; set; }
}
