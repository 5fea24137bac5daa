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
    Error,

    // Name 021 MultiViewVM uses for the same state (capture failed; ErrorMessage tells why). ToString may print the alias.
    Failed = Error,

    // State 071 AnalysisLessonRecordingVM handles: recording goes on but the screen is not captured. Set by no model:
    // LessonScreenCaptureModel reports it through its ScreenNotRecorded stream and stays Started.
    ScreenNotRecorded = 10
}
