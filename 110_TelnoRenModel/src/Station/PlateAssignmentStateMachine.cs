namespace TelnoRen.Model.Station;

using System.Reactive.Concurrency;
using System.Reactive.Linq;
using TelnoRen.Model.Interfaces.Station;

/// <summary>
/// State machine managing the auto-assign plate detection lifecycle for a single station session.
/// Tracks sessions via unique session IDs to reject stale events.
/// </summary>
public sealed class PlateAssignmentStateMachine : IDisposable
{
    /// <summary>
    /// Time a Detecting session waits for a mass event before moving to TimedOut.
    /// </summary>
    private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30);

    private readonly TimeSpan _timeout;
    private readonly IScheduler _scheduler;
    private readonly object _lock = new();
    private IDisposable? _timeoutSubscription;
    private bool _isDisposed;

    private Guid _currentSessionId = Guid.Empty;
    private AssignDetectPhase _currentPhase = AssignDetectPhase.Idle;
    /// <summary>
    /// Position and total are set by StartSession and remain after Cancel; only the session, phase,
    /// detection and completed count reset.
    /// </summary>
    private int _currentPositionIndex = -1;
    private string? _detectedDeviceIdentifier;
    private int _totalPositions;
    private int _completedPositions;

    public PlateAssignmentStateMachine()
        : this(DefaultTimeout, Scheduler.Default)
    {
    }

    public PlateAssignmentStateMachine(IScheduler scheduler)
        : this(DefaultTimeout, scheduler)
    {
    }

    public PlateAssignmentStateMachine(TimeSpan timeout, IScheduler? scheduler = null)
    {
        _timeout = timeout;
        _scheduler = scheduler ?? Scheduler.Default;
    }

    /// <summary>
    /// The current phase of the auto-assign session.
    /// </summary>
    public AssignDetectPhase CurrentPhase
    {
        get { lock (_lock) return _currentPhase; }
    }

    /// <summary>
    /// The session ID of the currently active assign-detect session, or <see cref="Guid.Empty"/>.
    /// </summary>
    public Guid CurrentSessionId
    {
        get { lock (_lock) return _currentSessionId; }
    }

    /// <summary>
    /// The position index currently being determined, or -1 if none.
    /// </summary>
    public int CurrentPositionIndex
    {
        get { lock (_lock) return _currentPositionIndex; }
    }

    /// <summary>
    /// The detected device identifier, or null if nothing detected yet.
    /// </summary>
    public string? DetectedDeviceIdentifier
    {
        get { lock (_lock) return _detectedDeviceIdentifier; }
    }

    /// <summary>
    /// Total number of positions to determine in the current session.
    /// </summary>
    public int TotalPositions
    {
        get { lock (_lock) return _totalPositions; }
    }

    /// <summary>
    /// Number of positions that have been successfully determined so far.
    /// </summary>
    public int CompletedPositions
    {
        get { lock (_lock) return _completedPositions; }
    }

    /// <summary>
    /// Raised when the state machine phase changes, enabling UI updates.
    /// Consumers should marshal to the UI thread as needed.
    /// </summary>
    public event Action? StateChanged;

    /// <summary>
    /// Starts a new assign-detect session and returns the unique session ID.
    /// </summary>
    public Guid StartSession(int positionIndex, int totalPositions = 1)
    {
        lock (_lock)
        {
            // A new session may start only from a resting phase; during Detecting or Detected it
            // returns Guid.Empty and changes nothing.
            if (_currentPhase is not (AssignDetectPhase.Idle or AssignDetectPhase.TimedOut or AssignDetectPhase.Conflicted or AssignDetectPhase.Confirmed))
            {
                return Guid.Empty;
            }

            _currentPositionIndex = positionIndex;
            _totalPositions = totalPositions;
            _detectedDeviceIdentifier = null;
            _currentSessionId = Guid.NewGuid();
            _currentPhase = AssignDetectPhase.Detecting;

            // The timer captures this session's ID, so a timer that fires after a newer session
            // has started is ignored.
            StartTimeoutTimer(_currentSessionId);
        }

        // Raised outside the lock so handlers can read properties without deadlocking; the
        // returned ID is read after the lock and may already reflect a later session.
        StateChanged?.Invoke();
        return _currentSessionId;
    }

    /// <summary>
    /// Called when a mass event is detected during an active session.
    /// </summary>
    public bool OnMassDetected(Guid sessionId, string deviceIdentifier)
    {
        lock (_lock)
        {
            // Events for an old session ID or the wrong phase are rejected and return false.
            if (_currentPhase != AssignDetectPhase.Detecting || _currentSessionId != sessionId)
            {
                return false;
            }

            CancelTimeoutTimer();
            _detectedDeviceIdentifier = deviceIdentifier;
            _currentPhase = AssignDetectPhase.Detected;
        }

        StateChanged?.Invoke();
        return true;
    }

    /// <summary>
    /// Called when the operator confirms the detected device for a position.
    /// </summary>
    public bool ConfirmAssignment(Guid sessionId)
    {
        lock (_lock)
        {
            if (_currentPhase != AssignDetectPhase.Detected || _currentSessionId != sessionId)
            {
                return false;
            }

            // The completed count survives into the next StartSession, accumulating across
            // positions until Cancel or ResetCompletedCount.
            _completedPositions++;
            _currentPhase = AssignDetectPhase.Confirmed;
        }

        StateChanged?.Invoke();
        return true;
    }

    /// <summary>
    /// Called when a conflict is detected: the same device was already assigned to another position.
    /// </summary>
    public bool OnConflict(Guid sessionId)
    {
        lock (_lock)
        {
            // Conflicts are accepted only while Detecting, not after a detection.
            if (_currentPhase != AssignDetectPhase.Detecting || _currentSessionId != sessionId)
            {
                return false;
            }

            CancelTimeoutTimer();
            _currentPhase = AssignDetectPhase.Conflicted;
        }

        StateChanged?.Invoke();
        return true;
    }

    /// <summary>
    /// Cancels the current session and resets to idle.
    /// </summary>
    public void Cancel()
    {
        lock (_lock)
        {
            // Cancel always raises StateChanged, even from Idle.
            CancelTimeoutTimer();
            _currentSessionId = Guid.Empty;
            _currentPhase = AssignDetectPhase.Idle;
            _detectedDeviceIdentifier = null;
            _completedPositions = 0;
        }

        StateChanged?.Invoke();
    }

    /// <summary>
    /// Invalidates all in-progress detections. Called when the available versions change,
    /// since detected device/version mapping may no longer be valid.
    /// </summary>
    public void OnVersionChanged()
    {
        Cancel();
    }

    /// <summary>
    /// Resets the completed position counter for a new session.
    /// </summary>
    public void ResetCompletedCount()
    {
        lock (_lock)
        {
            _completedPositions = 0;
        }
    }

    private void StartTimeoutTimer(Guid sessionId)
    {
        // Any previous timer is disposed first so only one timeout is ever pending.
        CancelTimeoutTimer();
        _timeoutSubscription = Observable
            .Timer(_timeout, _scheduler)
            .Subscribe(_ => OnTimeout(sessionId));
    }

    private void CancelTimeoutTimer()
    {
        _timeoutSubscription?.Dispose();
        _timeoutSubscription = null;
    }

    /// <summary>
    /// Runs on the scheduler thread; the phase and session check drops timeouts that lost a race
    /// with detection, conflict or cancel.
    /// </summary>
    private void OnTimeout(Guid sessionId)
    {
        lock (_lock)
        {
            if (_currentPhase != AssignDetectPhase.Detecting || _currentSessionId != sessionId)
            {
                return;
            }

            CancelTimeoutTimer();
            _currentPhase = AssignDetectPhase.TimedOut;
        }

        StateChanged?.Invoke();
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        _isDisposed = true;
        // Dispose stops the timer only; the phase is left as it was and StateChanged is not
        // raised.
        CancelTimeoutTimer();
    }
}
