using System.Reactive;
using MelraLin.Utils.Rx;

namespace TelnoRen.Model.LessonCapture;

/// <summary>
///     The lesson screen capture as the analysis views see it: its state, errors, recording and saving.
///     Implemented by <see cref="LessonScreenCaptureModel" />.
/// </summary>
public interface ILessonScreenCaptureModel : IDisposable
{
    /// <summary>
    ///     Current state of the lesson capture.
    /// </summary>
    IObservableProperty<LessonCaptureStateEnum> State { get; }

    /// <summary>
    ///     Message of the last screen capture error, if any.
    /// </summary>
    string? ErrorMessage { get; }

    /// <summary>
    ///     The last screen capture error itself (its message is <see cref="ErrorMessage" />).
    /// </summary>
    Exception? ErrorException { get; }

    /// <summary>
    ///     The duration of the current recording.
    /// </summary>
    IObservable<TimeSpan> Duration { get; }

    /// <summary>
    ///     Saving progress between 0.0 and 1.0.
    /// </summary>
    IObservable<double> SavingProgress { get; }

    /// <summary>
    ///     Database key of the most recently saved lesson; null until one is saved.
    /// </summary>
    int? LastFinishedLessonId { get; }

    /// <summary>
    ///     Fires when the captured output loses its live screen (at most once per recording).
    /// </summary>
    IObservable<Unit> ScreenNotRecorded { get; }

    /// <summary>
    ///     True when the last finished recording is a fallback rather than a live screen capture.
    /// </summary>
    bool RecordingMissedScreen { get; }

    Task StartAsync(bool recordAudio);

    Task TogglePauseAsync();

    /// <summary>
    ///     The outer task completes when the capture has stopped, the inner one when the lesson is saved.
    /// </summary>
    Task<Task> StopAsync();

    void Cancel();

    void CancelSaving();
}
