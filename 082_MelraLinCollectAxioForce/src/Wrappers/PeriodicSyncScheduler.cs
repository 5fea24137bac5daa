using MelraLin.Collect.AxioForce.Wrappers.ClockSync;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.AxioForce.Wrappers;

/// <summary>
///     Runs the periodic NTP sync rounds. Each cycle starts one round per streaming device; the
///     rounds queue for the SDK in turn. A round that has not started by the time the next cycle
///     begins is replaced: it gives up waiting and does not start.
/// </summary>
internal sealed class PeriodicSyncScheduler : IDisposable
{
    private readonly Func<string, Round, CancellationToken, ClockSyncRoundOutcome> _syncDevice;
    private readonly Lock _lock = new();
    private readonly List<Task> _roundsInFlight = new();
    private CancellationTokenSource _cycleCts = new();
    private bool _isDisposed;

    /// <param name="syncDevice">Runs one round for a device and reports its outcome.</param>
    public PeriodicSyncScheduler(Func<string, Round, CancellationToken, ClockSyncRoundOutcome> syncDevice)
    {
        _syncDevice = syncDevice ?? throw new ArgumentNullException(nameof(syncDevice));
    }

    /// <summary>
    ///     Completes when every round started so far has finished.
    /// </summary>
    public Task RoundsInFlight
    {
        get
        {
            lock (_lock)
            {
                _roundsInFlight.RemoveAll(static t => t.IsCompleted);
                return Task.WhenAll(_roundsInFlight.ToArray());
            }
        }
    }

    /// <summary>
    ///     Starts a new cycle: the rounds of the previous cycle that still wait are given up, and
    ///     one round per device is queued.
    /// </summary>
    public void StartCycle(IReadOnlyCollection<string> deviceNames, CancellationToken cancellationToken)
    {
        lock (_lock)
        {
            if (_isDisposed)
            {
                return;
            }

            _cycleCts.Cancel();
            _cycleCts = new CancellationTokenSource();
            _roundsInFlight.RemoveAll(static t => t.IsCompleted);

            foreach (var deviceName in deviceNames)
            {
                var round = new Round(_cycleCts.Token);
                _roundsInFlight.Add(Task.Run(() => RunRound(deviceName, round, cancellationToken), CancellationToken.None));
            }
        }
    }

    private void RunRound(string deviceName, Round round, CancellationToken cancellationToken)
    {
        try
        {
            var outcome = _syncDevice(deviceName, round, cancellationToken);
            if (outcome == ClockSyncRoundOutcome.Failed)
            {
                Log.Collect.Debug($"Periodic NTP clock sync for '{deviceName}' failed.");
            }
        }
        catch (OperationCanceledException)
        {
            // Stopping or replaced.
        }
        catch (Exception ex)
        {
            Log.Collect.Warn(ex, $"Periodic NTP clock sync for '{deviceName}' threw.");
        }
    }

    public void Dispose()
    {
        lock (_lock)
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            _cycleCts.Cancel();
        }
    }

    /// <summary>
    ///     One device's turn in a cycle.
    /// </summary>
    internal sealed class Round
    {
        private int _started;

        public Round(CancellationToken giveUpWaiting)
        {
            GiveUpWaiting = giveUpWaiting;
        }

        /// <summary>
        ///     Cancelled when the next cycle replaces this round or the scheduler is disposed.
        /// </summary>
        public CancellationToken GiveUpWaiting { get; }

        /// <summary>
        ///     True for the first call only, and only while the round has not been replaced.
        /// </summary>
        public bool TryStart() =>
            !GiveUpWaiting.IsCancellationRequested && Interlocked.Exchange(ref _started, 1) == 0;
    }
}
