using System.Diagnostics.CodeAnalysis;

using MelraLin.Video.Core;

namespace MelraLin.Video.MVS;

/// <summary>
///     Thread-safe one-shot handshake between the acquisition thread and an acquisition-start request
///     (AOI commit or atomic pixel-format switch), so the request can wait until the camera is actually
///     streaming (so the camera can quiet and release the SDK write lock), with a timeout.
/// </summary>
internal sealed class AcquisitionStartHandshake {
    /// <summary>
    /// RunContinuationsAsynchronously keeps continuations off the acquisition thread when it
    /// completes the task.
    /// </summary>
    private readonly TaskCompletionSource<bool> _started = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private volatile bool _abandoned;

    public bool Abandoned => _abandoned;

    /// <summary>
    ///     Called (strictly) by the acquisition thread once streaming is established and validated.
    /// </summary>
    /// <returns><see langword="false" /> if the waiter already gave up or the handshake was completed.</returns>
    public bool TryReportStarted() => !_abandoned && _started.TrySetResult(true);

    /// <summary>
    ///     Called (strictly) by the acquisition thread when the start attempt fails.
    /// </summary>
    public void ReportFailed(Exception exception) => _started.TrySetException(exception);

    /// <summary>
    ///     Waits for the acquisition thread to report it has started. On timeout marks the handshake abandoned and
    ///     returns <see langword="false" />. If the acquisition thread reports failure, the exception is rethrown.
    /// </summary>
    public bool WaitForStart(TimeSpan timeout) {
        // Blocks on the task's wait handle rather than the task so the timeout can be applied
        // without observing a failure first.
        if (!((IAsyncResult)_started.Task).AsyncWaitHandle.WaitOne(timeout)) {
            // Set before returning so a late TryReportStarted returns false and the acquisition
            // thread learns nobody is waiting.
            _abandoned = true;
            return false;
        }

        // The task has completed here, so this returns at once or rethrows the failure reported
        // via ReportFailed.
        _started.Task.GetAwaiter().GetResult(); // Throws if the acquisition thread reported failure.
        return true;
    }
}
