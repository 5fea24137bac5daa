/*
 * Defines the callback signature and the event kinds used to report auto swing capture activity,
 * each event passing an untyped value alongside its kind.
 */
namespace TelnoRen.Logic
{
    //events for auto swing capture activity
    public delegate void AutoSwingCaptureEventDelegate(AutoSwingCaptureEventType eventType, object value);

    /// <summary>
    /// Member values are implicit, so inserting or reordering members shifts the underlying
    /// integers of every later member.
    /// </summary>
    public enum AutoSwingCaptureEventType
    {
        AudioValueChanged,
        CaptureStart,
        CaptureTakeComplete,
        OnSwing,
        SwingDone,
        ReadyToCaptureChanged,
        CaptureVideoProgressChanged,
        CaptureVideoComplete,
        InstantReplayStarted,
        InstantReplayComplete,
        Error,
        BufferingStarted,
        CaptureAborted,
        BufferingStopped
    }
}
