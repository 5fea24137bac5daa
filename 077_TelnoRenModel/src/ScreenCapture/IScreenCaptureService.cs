namespace MelraLin.Video.ScreenCapture;

/// <summary>
/// One screen recording, made by an <see cref="IScreenCaptureServiceFactory"/> and driven by
/// <see cref="ScreenCaptureModel"/>: each task completes when the capture has reached the new state
/// (StopAsync when the output file is complete). A failure while recording is reported on
/// <see cref="Failed"/>; the recording has ended then.
/// </summary>
public interface IScreenCaptureService : IDisposable
{
    Task StartAsync(StartArgs args);

    Task PauseAsync();

    Task ResumeAsync();

    Task StopAsync();

    /// <summary>Recorded time so far (paused time not counted).</summary>
    IObservable<TimeSpan> Duration { get; }

    IObservable<ScreenCaptureAvailability> ScreenAvailability { get; }

    IObservable<Exception> Failed { get; }
}
