namespace MelraLin.Video.FFmpeg;

/// <summary>
/// <para>
/// Cancels a container's context after a period of inactivity - no decoding
/// progress or blocked read - so a stalled source (a broken RTSP stream) can
/// be abandoned instead of hanging forever. Wire
/// <see cref="NotifyActivity"/> into both the interrupt callback and the
/// decode loop.
/// </para>
/// <para>
/// Until the first activity notification the container may legitimately not
/// yet be established - <c>avformat_open_input</c> resolving the stream,
/// matching the codec parameters and selecting the decode device routinely
/// takes several seconds on a live network stream - so the watchdog starts
/// with, and <see cref="Restart"/> re-arms, a separate, more generous deadline
/// for that stage.
/// </para>
/// <para>
/// Thread-safe. <see cref="Token"/> is the cancellation signal for the decode
/// work; <see cref="Tripped"/> tells a caller that a cancellation was caused
/// by the stall rather than an external request.
/// </para>
/// </summary>
public sealed class FFmpegInactivityWatchdog : IDisposable
{
    #region Constructors

    /// <param name="inactivityTimeout">
    /// How long the stream may go without a progress notification once it has
    /// one before the watchdog trips.
    /// </param>
    /// <param name="timeProvider">
    /// The clock used for both deadlines. Defaults to
    /// <see cref="System.TimeProvider.System"/>.
    /// </param>
    /// <param name="firstActivityTimeout">
    /// How long to wait for the first progress notification - i.e. for the
    /// container to open and establish - before tripping. Defaults to
    /// <paramref name="inactivityTimeout"/> when <c>null</c>. This deadline
    /// is usually larger than the inactivity timeout because connection
    /// plus stream analysis plus hardware decode device selection is slow by
    /// nature; once the first notification arrives the clock is re-armed with
    /// the tighter <paramref name="inactivityTimeout"/>.
    /// </param>
    public FFmpegInactivityWatchdog(
        TimeSpan inactivityTimeout,
        TimeProvider? timeProvider = null,
        TimeSpan? firstActivityTimeout = null)
    {
        // A zero or negative timeout would trip at once or never, so both deadlines are checked up
        // front.
        if (inactivityTimeout <= TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(inactivityTimeout), inactivityTimeout, "Inactivity timeout must be positive.");
        if (firstActivityTimeout is not null && firstActivityTimeout <= TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(firstActivityTimeout), firstActivityTimeout, "First activity timeout must be positive.");

        _inactivityTimeout = inactivityTimeout;
        // the open/analysis deadline defaults to the inactivity timeout.
        _firstActivityTimeout = firstActivityTimeout ?? inactivityTimeout;
        // This is a one-shot timer. It starts on the open deadline, and each Rearm call pushes it
        // further out. It never repeats by itself.
        _timer = (timeProvider ?? TimeProvider.System).CreateTimer(_ => Trip(), null, _firstActivityTimeout, Timeout.InfiniteTimeSpan);
    }

    #endregion

    #region Properties and Indexers

    /// <summary>Cancelled once the inactivity deadline elapses.</summary>
    public CancellationToken Token => _cancellation.Token;

    /// <summary>
    /// True if the watchdog tripped on an inactivity deadline - the source
    /// stopped making progress rather than the run being cancelled externally.
    /// </summary>
    public bool Tripped => Volatile.Read(ref _tripped) != 0;

    #endregion

    #region Implementation of IDisposable

    public void Dispose()
    {
        // Only the flag is set under the lock, so a concurrent Rearm sees _disposed and does not
        // touch a disposed timer.
        using (_syncRoot.EnterScope())
        {
            if (_disposed)
                return;

            _disposed = true;
        }

        _timer.Dispose();
        _cancellation.Dispose();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Records progress and re-arms the inactivity deadline. The first call
    /// re-arms the (possibly larger) open/analysis deadline down to the
    /// tighter inactivity timeout - once the container is established, further
    /// silence means the stream has stalled, not that it is still opening.
    /// </summary>
    public void NotifyActivity()
    {
        Rearm(_inactivityTimeout);
    }

    /// <summary>
    /// Puts the watchdog back into its open/analysis state: tolerate a longer
    /// quiet period while a new container is being established, while still
    /// bounding it. Call this when a container the watchdog was guarding is
    /// replaced - without it a source that restarts could be cancelled for
    /// being silent mid-open.
    /// </summary>
    public void Restart()
    {
        Rearm(_firstActivityTimeout);
    }

    private void Rearm(TimeSpan budget)
    {
        using (_syncRoot.EnterScope())
        {
            // Once tripped, the watchdog stays tripped. Later activity cannot undo the
            // cancellation or start the timer again.
            if (_disposed || Tripped)
                return;

            // Change replaces the remaining time rather than adding to it. A NotifyActivity every
            // second with a 5 s timeout keeps pushing the trip 5 s ahead.
            _timer.Change(budget, Timeout.InfiniteTimeSpan);
        }
    }

    private void Trip()
    {
        // Only the first trip cancels, even if the timer callback runs twice or races another
        // trip.
        if (Interlocked.Exchange(ref _tripped, 1) != 0)
            return;

        try
        {
            // This runs on the timer thread, outside _syncRoot, so Dispose can dispose the source
            // at the same moment. That case is caught below.
            _cancellation.Cancel();
        }
        catch (ObjectDisposedException)
        {
            // disposed while the timer was firing; nothing left to cancel.
        }
    }

    #endregion

    #region Fields

    private readonly TimeSpan _inactivityTimeout;
    private readonly TimeSpan _firstActivityTimeout;
    private readonly ITimer _timer;
    private readonly CancellationTokenSource _cancellation = new();
    private readonly Lock _syncRoot = new();
    private bool _disposed;
    private int _tripped;

    #endregion
}
