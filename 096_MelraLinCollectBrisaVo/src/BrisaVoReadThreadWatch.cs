namespace MelraLin.Collect.BrisaVo;

/// <summary>
/// Records why the BrisaVo reading thread stopped.
///
/// The first recorded cause wins; the stop is reported once.
/// </summary>
internal sealed class BrisaVoReadThreadWatch
{
    private Exception? _stopCause;
    /// <summary>
    /// 0 means not yet reported and 1 means claimed. It moves only from 0 to 1, so at most one
    /// caller reports.
    /// </summary>
    private int _reported;

    /// <summary>
    /// The cause now held, or <c>null</c> while the reading thread is running.
    ///
    /// Volatile: the cause may be read from another thread than the one
    /// that recorded it.
    /// </summary>
    public Exception? StopCause => Volatile.Read(ref _stopCause);

    /// <summary>
    /// Records the stop reason; only the first one is kept.
    /// </summary>
    public void MarkStopped(
        Exception cause
    )
    {
        ArgumentNullException.ThrowIfNull(cause);

        // The exchange happens only while no cause is held, so later causes are dropped, even from
        // racing threads.
        Interlocked.CompareExchange(ref _stopCause, cause, null);
    }

    /// <summary>
    /// True for the one caller that owns reporting the recorded stop; false
    /// when no stop is recorded or it was already claimed.
    /// </summary>
    public bool TryMarkReported() =>
        StopCause is not null &&
        Interlocked.Exchange(ref _reported, 1) == 0;
}
