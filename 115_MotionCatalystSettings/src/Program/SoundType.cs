/*
 * Sound cues numbered 0 to 12. The last three members reuse the values of Success, Question and
 * Info, so ToString on those values may print either name.
 */
namespace MotionCatalyst.Settings.Program
{
    public enum SoundType
    {
        Warning,
        Error,
        Info,
        Question,
        Success,
        CaptureReady,
        Busy,
        CaptureCountdownTimer,
        CaptureCountdownTimerDone,
        CaptureCountdownTimerBell,
        CaptureCountdownTimerBellDone,
        CaptureCountdownTimerXylo,
        CaptureCountdownTimerXyloDone,
        // Names the present views use (aliases).
        Completion = Success,
        UserInteractionRequest = Question,
        UpdateAvailable = Info,
    }
}
