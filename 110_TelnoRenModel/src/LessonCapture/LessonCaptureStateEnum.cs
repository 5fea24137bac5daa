namespace TelnoRen.Model.LessonCapture
{
    /// <summary>
    /// Enumeration of possible states of lesson capture session.
    /// </summary>
    public enum LessonCaptureStateEnum
    {
        /// <summary>
        /// Lesson is stopped.
        /// </summary>
        Stopped = 0,
        /// <summary>
        /// Lesson is paused.
        /// </summary>
        Paused = 1,
        /// <summary>
        /// Lesson is starting.
        /// </summary>
        Starting = 2,
        /// <summary>
        /// Lesson is started.
        /// </summary>
        Started = 3,
        /// <summary>
        /// Lesson is being saved.
        /// </summary>
        Saving = 4,
        /// <summary>
        /// Lesson saving was canceled by operator.
        /// Should be transitional state only, so it shouldn't be see in MessageBox.Show.
        /// </summary>
        SavingAborted = 5,
        /// <summary>
        /// Lesson saving failed.
        /// </summary>
        SavingFailed = 6,
        /// <summary>
        /// Lesson is successfully saved.
        /// </summary>
        SavingFinished = 7,
        /// <summary>
        /// Lesson was canceled without saving.
        /// </summary>
        Canceled = 8,
        /// <summary>
        /// Lesson stopped because an error occured.
        /// </summary>
        Error = 9,
    }

}
