/*
 * Three capture modes; MultiCapture is 0, but CaptureSettings defaults to MultiCaptureWithReplay.
 */
namespace MotionCatalyst.Settings.Capture
{
    public enum CaptureModeEnum { MultiCapture, MultiCaptureWithReplay, SingleCapture}
}
