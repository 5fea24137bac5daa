/*
 * Declares video capture settings: Dx rendering, Dx encoding and quick buffering flags, plus child
 * view models for encoder settings and motion capture settings.
 */
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.ViewModel.Interfaces.Settings;

public interface IVideoCaptureSettingsVM
{
    bool UseDxRendering { get; set; }
    bool UseDxEncoding { get; set; }
    IVideoEncoderSettingsVM VideoEncoderSettings { get; }
    bool UseCaptureQuickBuffering { get; set; }
    IMotionCaptureSettingsViewVM MotionCaptureSettings { get; }
}
