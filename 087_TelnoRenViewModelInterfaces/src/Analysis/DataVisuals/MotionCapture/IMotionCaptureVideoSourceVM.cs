/*
 * One video source row in the motion capture list: check state, camera angle, source name,
 * calibration, capture support and a lens correction tooltip.
 */
namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

public interface IMotionCaptureVideoSourceVM
{
    bool IsChecked { get; set; }
    string CameraAngle { get; set; }
    string VideoSource { get; set; }
    bool IsCalibrated { get; set; }
    bool IsMotionCaptureSupported { get; }
    string LensCorrectionToolTip { get; }
}
