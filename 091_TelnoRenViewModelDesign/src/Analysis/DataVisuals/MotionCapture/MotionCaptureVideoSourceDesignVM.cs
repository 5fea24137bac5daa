/*
 * Describes one video source with fixed sample text and flags. IsChecked, CameraAngle, VideoSource
 * and IsCalibrated are settable, and MotionCaptureSettingsDesignVM uses this to vary IsCalibrated.
 */
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.ViewModel.Design.Analysis.DataVisuals.MotionCapture;

public sealed class MotionCaptureVideoSourceDesignVM : IMotionCaptureVideoSourceVM
{
    public bool IsChecked { get; set; } = true;
    public string? CameraAngle { get; set; }= "Face on Right";
    public string? VideoSource { get; set; } = "Fox";
    public bool IsCalibrated { get; set; } = true;
    public bool IsMotionCaptureSupported { get; } = true;
    public string LensCorrectionToolTip { get; } = "Lens correction active";
}
