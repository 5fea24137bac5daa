/*
 * States of screen capture; Capturing is the zero value, so it is also the default.
 */
namespace TelnoRen.Model.Interfaces
{
    public enum ScreenCaptureStateEnum
    {
        Capturing,
        Stopped,
        Paused
    }
}
