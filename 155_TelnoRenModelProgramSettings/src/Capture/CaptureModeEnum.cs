/*
 * Three capture modes; with no explicit values, members number from zero.
 */
namespace TelnoRen.Model.ProgramSettings.Capture
{
    public enum CaptureModeEnum
    {
        MultiCapture,
        MultiCaptureWithReplay,
        SingleCapture
    }
}
