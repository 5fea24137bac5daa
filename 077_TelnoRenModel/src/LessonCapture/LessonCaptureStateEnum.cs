namespace TelnoRen.Model.LessonCapture;

public enum LessonCaptureStateEnum
{
    Stopped,
    Paused,
    Starting,
    Started,
    /// <summary>
    /// Separate aborted, failed and finished outcomes let callers tell save results apart.
    /// </summary>
    Saving,
    SavingAborted,
    SavingFailed,
    SavingFinished,
    Canceled,
    Error
}
