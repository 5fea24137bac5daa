/*
 * Lists video capture events covering camera connection and loss, buffering, capture preparation,
 * start, progress, saving, completion and errors.
 */
namespace TelnoRen.Collect.Interfaces
{
    /// <summary>
    /// Video capture events
    /// </summary>
    public enum VideoCaptureEventType
    {
        CameraLost,
        CameraFoundAgain,
        CameraConnected,
        CaptureSaved,
        CaptureComplete,
        Buffering,
        NotBuffering,
        Capturing,
        CaptureStart,
        CaptureProgressChanged,
        ReadyToCapture,
        PreparingForCapture,
        Error,
    }
}
