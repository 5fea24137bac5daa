namespace TelnoRen.Model.Interfaces.Platform;

/// <summary>
/// Defines operations for capturing screen content.
/// </summary>
public interface IScreenCaptureService : IDisposable
{
    /// <summary>
    /// Starts screen capture of the specified window.
    /// </summary>
    /// <param name="windowHandle">Native window handle.</param>
    /// <param name="outputPath">Path where the video file will be saved.</param>
    /// <param name="fps">Target frames per second.</param>
    /// <param name="audioDeviceId">Audio device identifier, or null for no audio.</param>
    void Start(nint windowHandle, string outputPath, int fps, string? audioDeviceId = null);

    /// <summary>
    /// Pauses the current capture session.
    /// </summary>
    void Pause();

    /// <summary>
    /// Resumes a paused capture session.
    /// </summary>
    void Resume();

    /// <summary>
    /// Stops the capture session and finalizes the output file.
    /// </summary>
    void Stop();

    /// <summary>
    /// Observable stream of capture state changes.
    /// </summary>
    IObservable<ScreenCaptureServiceState> State { get; }
}

/// <summary>
/// Represents the state of a screen capture service.
/// </summary>
public enum ScreenCaptureServiceState
{
    /// <summary>
    /// The service is stopped and ready to start capture.
    /// </summary>
    Stopped,

    /// <summary>
    /// The service is capturing screen content.
    /// </summary>
    Started,

    /// <summary>
    /// The service is paused and not capturing.
    /// </summary>
    Paused,

    /// <summary>
    /// The service is stopping capture.
    /// </summary>
    Stopping,

    /// <summary>
    /// The service is pausing capture.
    /// </summary>
    Pausing,

    /// <summary>
    /// The service is starting capture.
    /// </summary>
    Starting,

    /// <summary>
    /// The service is resuming from pause.
    /// </summary>
    Resuming,

    /// <summary>
    /// The service encountered an error.
    /// </summary>
    Error
}
