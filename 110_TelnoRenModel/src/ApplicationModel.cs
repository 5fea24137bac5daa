using System.Diagnostics;
using System.Globalization;
using System.Reactive.Subjects;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;

namespace TelnoRen.Model;

/// <summary>
/// Coordinates the approved shutdown: handlers may veto an exit, only the first approved request
/// runs its exit action, and a watchdog ends the process if a phase stalls.
/// </summary>
public sealed class ApplicationModel : IApplicationModel
{
    private readonly IApplicationLifecycle? _lifecycle;
    private readonly TimeProvider _timeProvider;

    // Lesson save, the export queue and background jobs get ninety seconds to wind down.
    private static readonly TimeSpan ExitWorkTimeout = TimeSpan.FromSeconds(90);

    // Twenty seconds for the lifetime scopes to dispose. If that is not enough the process is ended.
    private static readonly TimeSpan TeardownTimeout = TimeSpan.FromSeconds(20);

    // Once lifetime scopes are disposed and exit has been minimized the final steps run in fractions of a
    // second, so a short grace period is more than enough.
    private static readonly TimeSpan ProcessExitTimeout = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Ordered by progress; phase changes compare values, so a lower phase can never replace a
    /// higher one.
    /// </summary>
    private enum ExitPhase
    {
        None,
        Started,
        ExitWork,
        Teardown,
        ProcessExit
    }

    /// <summary>
    /// None means no exit is being watched. Fields from here to _shutdownForced are read and
    /// written only under _watchdogLock.
    /// </summary>
    private ExitPhase _exitPhase = ExitPhase.None;
    private long _exitPhaseStarted;
    private long _exitStarted;
    private ITimer? _watchdogTimer;
    private readonly Lock _watchdogLock = new();
    /// <summary>
    /// Teardown and disposal are noted even before the watchdog starts, so a later ExitWork is
    /// promoted past steps that already happened.
    /// </summary>
    private bool _teardownStarted;
    private bool _modelDisposed;
    private bool _shutdownForced;

    private readonly List<IApplicationExitRequestHandler> _exitRequestHandlers;
    private bool _isDisposed;

    /// <summary>
    /// Set once an exit request has been approved; reset when the exit action of the approved request fails.
    /// </summary>
    private int _exitApproved;

    private readonly BehaviorSubject<ApplicationState> _appState = new(ApplicationState.Starting);

    /// <summary>
    /// Bounds the wait for ApplicationExiting handlers, not the watchdog phases.
    /// </summary>
    private readonly TimeSpan _exitApprovalTimeout = TimeSpan.FromSeconds(5);

    public event Action? ApplicationExitRequested;
    public event Action? ApplicationExiting;
    public event Action? RequestsCloseMainWindow;

    public ApplicationModel(IApplicationLifecycle? lifecycle, TimeProvider? timeProvider = null)
    {
        _lifecycle = lifecycle;
        _timeProvider = timeProvider ?? TimeProvider.System;
        _exitRequestHandlers = [];

        if (_lifecycle != null)
        {
            _lifecycle.Activated += CurrentOnActivated;
            _lifecycle.Deactivated += CurrentOnDeactivated;
        }
    }

    public void SetApplicationState(ApplicationState state) => _appState.OnNext(state);

    public IObservable<ApplicationState> AppState => _appState;

    /// <summary>
    /// One-shot dispose for ApplicationModel. Internal phases:
    /// - Unsubscribe from lifecycle events to avoid background callbacks
    /// - Dispose the AppState BehaviorSubject so observers stop receiving updates
    /// - Enter ExitPhase.ProcessExit and note the model as disposed
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            if (_lifecycle != null)
            {
                _lifecycle.Activated -= CurrentOnActivated;
                _lifecycle.Deactivated -= CurrentOnDeactivated;
            }

            _appState.Dispose();
            // Moves the watchdog to its shortest limit; if no exit is running this only records
            // that the model is disposed.
            EnterExitPhase(ExitPhase.ProcessExit);
        }
        finally
        {
            _isDisposed = true;
        }
    }

    private void CurrentOnActivated(object? sender, EventArgs eventArgs)
    {
        Log.General.Debug("Application got focus.");
    }

    private void CurrentOnDeactivated(object? sender, EventArgs e)
    {
        Log.General.Debug("Application lost focus.");
    }

    /// <summary>
    /// Native window handle of the main window.
    /// Always returns <see cref="IntPtr.Zero"/> when no native host is registered.
    /// </summary>
    public nint GetMainWindowHandle()
        => _lifecycle?.GetMainWindowHandle() ?? nint.Zero;


    public void AddExitRequestHandler(IApplicationExitRequestHandler handler)
    {
        _exitRequestHandlers.Add(handler);
    }

    public bool RemoveExitRequestHandler(IApplicationExitRequestHandler handler)
    {
        return _exitRequestHandlers.Remove(handler);
    }

    public bool ContainsExitRequestHandler(IApplicationExitRequestHandler handler)
    {
        return _exitRequestHandlers.Contains(handler);
    }

    /// <summary>
    /// Requests exit. When no handler blocks it and no other request was approved first, runs the
    /// given action if provided and starts exiting.
    /// </summary>
    /// <param name="sender">Who is requesting exit (for better diagnostics)</param>
    /// <param name="onExiting">Action to take if exit is granted</param>
    /// <returns>The responses that blocked the exit; empty when the exit goes ahead or is already in progress.</returns>
    public IReadOnlyList<ApplicationExitResponse> RequestExit(object sender, Action? onExiting = null)
    {
        // Has exit previously been approved? Only one person can be in control of quitting.
        if (Volatile.Read(in _exitApproved) == 1)
        {
            LogIgnoredRequest(sender, onExiting);

            // Have requested exit, but someone else already acceptyed.
            return [];
        }

        // Set even when a handler later blocks the exit, so it stays true after a declined
        // request.
        ExitRequested = true;

        SetApplicationState(ApplicationState.ClosingRequested);

        Log.App.Info($"Requested by: [{sender}]");

        RaiseApplicationExitRequested();

        IReadOnlyList<ApplicationExitResponse> blockingExitHandlers = GetBlockingExitHandlers();

        if (blockingExitHandlers.Count > 0)
        {
            Log.App.Warn($"Request to exit blocked by: [{string.Join(", ", blockingExitHandlers)}]");

            return blockingExitHandlers;
        }

        // A second check, because another caller may have been approved while the handlers were
        // being asked.
        if (Interlocked.CompareExchange(ref _exitApproved, 1, 0) == 1)
        {
            LogIgnoredRequest(sender, onExiting);

            // Have requested exit, but someone else already acceptyed.
            return [];
        }

        try
        {
            onExiting?.Invoke();
        }
        catch
        {
            // Clears approval so a later request can try again; the exception still reaches the
            // caller.
            Volatile.Write(ref _exitApproved, 0);
            throw;
        }

        RaiseApplicationExiting();

        RaiseRequestsCloseMainWindow();

        // Started only after the exit action and events, so their time is not counted against the
        // exit work limit.
        StartExitWatchdog();

        return [];
    }

    /// <summary>
    /// Tear-down raises its own exit events and disposes lifetime scopes, forward progress, not the
    /// same as a stuck exit work phase.
    /// </summary>
    public void NotifyExitTeardownStarting() => EnterExitPhase(ExitPhase.Teardown);

    /// <summary>
    /// Starts the failsafe once the exit has been approved. Exit work nobody finishes should not be able to
    /// strand the user, the process is ended instead. The phases merely name what the process is waiting on
    /// when the limit runs out and let the log say which part stalled.
    /// </summary>
    private void StartExitWatchdog()
    {
        using (_watchdogLock.EnterScope())
        {
            _exitStarted = _timeProvider.GetTimestamp();
            _exitPhaseStarted = _exitStarted;
            _exitPhase = ExitPhase.Started;
        }

        EnterExitPhase(ExitPhase.ExitWork);
    }

    /// <summary>
    /// Moves the watchdog on to the limit for <paramref name="phase"/> and logs what the previous phase took.
    /// Reaching a phase that has already passed, or one that has been dropped because its step did not happen,
    /// is a no-op, so the exact moment a step begins or begins (not) happening is not critical.
    /// </summary>
    private void EnterExitPhase(ExitPhase phase)
    {
        ExitPhase previous;
        TimeSpan previousDuration;

        using (_watchdogLock.EnterScope())
        {
            // Recorded before the early return so a step that runs before the watchdog starts is
            // not waited on later.
            if (phase == ExitPhase.Teardown) _teardownStarted = true;
            if (phase == ExitPhase.ProcessExit) _modelDisposed = true;

            // No exit in progress (starting up, or already tore down) or the watchdog already ended the
            // process, so there is nothing to keep account of and there is nothing to log.
            if (_exitPhase == ExitPhase.None || _shutdownForced) return;

            // Teardown already began, so waiting on exit work would name the wrong stalled step.
            // Example: teardown at 2 s, watchdog start at 3 s gives Teardown with its 20 s limit.
            if (phase == ExitPhase.ExitWork && _teardownStarted) phase = ExitPhase.Teardown;
            if (_modelDisposed) phase = ExitPhase.ProcessExit;

            // Equal or earlier phases are ignored; the running timer keeps its limit.
            if (phase <= _exitPhase) return;

            long now = _timeProvider.GetTimestamp();
            previous = _exitPhase;
            previousDuration = _timeProvider.GetElapsedTime(_exitPhaseStarted, now);

            _exitPhase = phase;
            _exitPhaseStarted = now;

            // The old timer is dropped so only the current phase can time out.
            _watchdogTimer?.Dispose();

            // One-shot timer: the infinite period makes it fire once after the phase limit. The
            // callback gets the phase it was made for, to spot a later phase change.
            _watchdogTimer = _timeProvider.CreateTimer(_ => OnExitPhaseTimedOut(phase), null, LimitOf(phase), Timeout.InfiniteTimeSpan);
        }

        // The Started step is only a marker of a few instructions, so its duration is not logged.
        if (previous != ExitPhase.Started)
        {
            Log.App.Info($"Exit: {Describe(previous)} took {previousDuration.TotalSeconds.ToString("0.0", CultureInfo.InvariantCulture)} s");
        }
    }

    /// <summary>
    /// The exit is stuck. Log the phase it stalled in and the time since the exit started, then end the
    /// process.
    /// </summary>
    private void OnExitPhaseTimedOut(ExitPhase phase)
    {
        TimeSpan elapsed;

        using (_watchdogLock.EnterScope())
        {
            // A timer fired for a phase already left, or after a forced shutdown, must do nothing.
            if (_exitPhase != phase || _shutdownForced) return;

            _shutdownForced = true;
            elapsed = _timeProvider.GetElapsedTime(_exitStarted);
        }

        // Example: stalled teardown gives "Timed out after 20 s waiting for the lifetime scopes to
        // dispose, 93.4 s after the exit started."
        string message = string.Create(CultureInfo.InvariantCulture, $"Timed out after {LimitOf(phase).TotalSeconds:0} s waiting for {Describe(phase)}, {elapsed.TotalSeconds:0.0} s after the exit started. Ending the process.");

        if (_lifecycle == null)
        {
            // Standalone host (tests): there is no dispatcher of its own to end, leave it to the host.
            Log.App.Error(message);
            return;
        }

        // Exit code 1 marks the forced end.
        _lifecycle.ForceShutdown(1, message);
    }

    private static TimeSpan LimitOf(ExitPhase phase) => phase switch
    {
        ExitPhase.ExitWork => ExitWorkTimeout,
        ExitPhase.Teardown => TeardownTimeout,

        _ => ProcessExitTimeout
    };

    private static string Describe(ExitPhase phase) => phase switch
    {
        ExitPhase.ExitWork => "the exit work (lesson save, background jobs, exports)",
        ExitPhase.Teardown => "the lifetime scopes to dispose",

        _ => "the process to end"
    };

    /// <summary>
    /// Is in the process of exiting.
    /// </summary>
    public bool ExitRequested { get; private set; }

    private static void LogIgnoredRequest(object sender, Action? onExiting)
    {
        if (onExiting == null)
        {
            Log.App.Info($"Exit already in progress, ignoring request by: [{sender}]");
        }
        else
        {
            Log.App.Warn($"Exit already in progress, ignoring request by: [{sender}] and not running its exit action");
        }
    }

    /// <summary>
    /// Get handlers of the exit request that do not approve of quitting. It is possible to request
    /// exit but not have it carried out because a handler declines it.
    /// </summary>
    private IReadOnlyList<ApplicationExitResponse> GetBlockingExitHandlers()
    {
        // A handler throwing while approving is logged and treated as no blocker; the other
        // handlers are still asked.
        List<IApplicationExitRequestHandler>? handlers = _exitRequestHandlers;

        if (handlers == null)
        {
            return [];
        }

        // Every handler is asked; all run before the result is returned.
        List<ApplicationExitResponse> blocking = [];

        foreach (IApplicationExitRequestHandler handler in handlers)
        {
            try
            {
                ApplicationExitResponse response = handler.ApproveApplicationExitRequest();

                if (response.IsApproved == false)
                {
                    blocking.Add(response);
                }
            }
            catch (Exception ex)
            {
                Log.App.Error(ex);
            }
        }

        return blocking;
    }

    private void RaiseRequestsCloseMainWindow()
    {
        try
        {
            Log.App.Info("Request to close main window.");

            RequestsCloseMainWindow?.Invoke();
        }
        catch (Exception ex)
        {
            Log.App.Error(ex);
        }
    }

    /// <summary>
    /// Waits for exit handling, but not forever.
    /// </summary>
    private void RaiseApplicationExiting()
    {
        // Handlers run on the thread pool so a hung handler delays the exit by at most
        // _exitApprovalTimeout; a handler that overruns keeps running while the exit goes on.
        bool exitCleanupComplete = Task.Run(() =>
            {
                try
                {
                    Log.App.Info("Notify that app is closing.");

                    ApplicationExiting?.Invoke();
                }
                catch (Exception ex)
                {
                    Log.App.Error(ex);
                }
            })
            // Do not wait forever.
            .Wait(_exitApprovalTimeout);

        if (exitCleanupComplete == false)
        {
            Log.App.Warn("Timed out waiting for ApplicationExiting event handlers to finish up. Forcing exit.");
        }
    }

    private void RaiseApplicationExitRequested()
    {
        try
        {
            Log.App.Info("Raise event to ask if OK to exit.");

            ApplicationExitRequested?.Invoke();
        }
        catch (Exception ex)
        {
            Log.App.Error(ex);
        }
    }
}
