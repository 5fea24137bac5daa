using System.Data;
using System.Reactive.Subjects;
using DynamicData.Kernel;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.Common;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Entities.Lessons;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using JetBrains.Annotations;
using MotionCatalyst.Logging;
using TelnoRen.Model.Entities.Sessions;
using TelnoRen.Model.Entities.Takes;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.Model.Persistence.DB.Helpers;
using TelnoRen.Model.Wrappers;
using TelnoRen.Utilities;
using ISession = MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.ISession;
using ViewPort = TelnoRen.Model.Interfaces.ViewPort;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;

namespace TelnoRen.Model.State;

/// <summary>
/// Model that contains the globally open work state.
/// </summary>
public sealed class WorkModel : IWorkModel
{
    private readonly IPlaybackModel _playback;
    private readonly ITakeDataFilesService _takeDataFiles;
    private readonly ICaptureModel _captureModel;
    private readonly ISystemStateModel _systemStateModel;
    private readonly IActiveStudentService _activeStudentService;
    private readonly ISportActivityModel _sportActivityModel;
    private readonly IStackModel _stackModel;

    private readonly BehaviorSubject<SessionModeEnum?> _sessionModeObs = new(null);
    private readonly BehaviorSubject<ITakeWithData> _openTakeA = new(null);
    private readonly BehaviorSubject<ITakeWithData> _openTakeB = new(null);
    private readonly List<ISystemStateBlockingTask> _blockingTasks = [];
    private readonly Lock _blockingTasksLock = new();
    private readonly List<Take> _touchedTakesInSession = [];
    private readonly DisposableGroup _cds = new();

    int _isSearching;

    private readonly IUnitOfWork _unitOfWork;

    /// <summary>
    /// Atomic counter of unit of work
    /// </summary>
    int _workCounter;

    /// <summary>
    /// Gets observable to indicate if we are currently in a working session.
    /// </summary>
    public BehaviorSubject<bool> WorkSessionActive { get; } = new(false);

    /// <summary>
    /// Completion source that is completed when busy counter reaches zero.
    /// Used to await busy state without repeated polling.
    /// </summary>
    TaskCompletionSource<bool>? _busyTaskCompletionSource;

    bool _isDisposed;
    private readonly ITakeStatsModel _takeStatsModel;
    private readonly IMessageDialogService _messageDialogService;
    private readonly IMessenger _messenger;
    private readonly TimeProvider _timeProvider;

    public WorkModel(
        IPlaybackModel playbackModel,
        IUnitOfWork unitOfWork,
        ITakeDataFilesService takeDataFiles,
        ICaptureModel captureModel,
        ISystemStateModel systemStateModel,
        IActiveStudentService activeStudentService,
        ISportActivityModel sportActivityModel,
        IStackModel stackModel,
        ITakeStatsModel takeStatsModel,
        IMessageDialogService messageDialogService,
        IMessenger messenger,
        TimeProvider? timeProvider = null)
    {
        if (playbackModel == null)
            throw new ArgumentNullException(nameof(playbackModel));
        if (takeDataFiles == null)
            throw new ArgumentNullException(nameof(takeDataFiles));
        if (systemStateModel == null)
            throw new ArgumentNullException(nameof(systemStateModel));
        if (activeStudentService == null)
            throw new ArgumentNullException(nameof(activeStudentService));
        if (stackModel == null)
            throw new ArgumentNullException(nameof(stackModel));
        if (takeStatsModel == null)
            throw new ArgumentNullException(nameof(takeStatsModel));
        if (messageDialogService == null)
            throw new ArgumentNullException(nameof(messageDialogService));
        if (messenger == null)
            throw new ArgumentNullException(nameof(messenger));

        _playback = playbackModel;
        _takeDataFiles = takeDataFiles;
        _captureModel = captureModel;
        _systemStateModel = systemStateModel;
        _activeStudentService = activeStudentService;
        _sportActivityModel = sportActivityModel;
        _stackModel = stackModel;
        _takeStatsModel = takeStatsModel;
        _messageDialogService = messageDialogService;
        _messenger = messenger;
        _timeProvider = timeProvider ?? TimeProvider.System;

        _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        _unitOfWork.WorkStarted += IncrementBusyCounter;
        _unitOfWork.WorkEnded += DecrementBusyCounter;
        _unitOfWork.DeletedTake += HandleDeleteTake;
        _unitOfWork.DeletedSession += HandleDeleteSession;
        _unitOfWork.DeletedStudent += HandleDeleteStudent;
        _unitOfWork.UpdatedTake += HandleUpdatedTake;
        _unitOfWork.WriteAbandoned += HandleWriteAbandoned;

        // Each non-null value pushed into a viewport subject opens that take asynchronously. The
        // null seed of the BehaviorSubject is filtered out, so nothing is opened at subscribe
        // time.
        _cds.Add(_openTakeA.WhereNotNull().Subscribe(async v =>
        {
            try
            {
                // This is an async void lambda. Exceptions would otherwise escape the
                // subscription, so they are caught and logged here.
                await OpenTakeInternal(ViewPort.A, v, CancellationToken.None);
            }
            catch (Exception ex)
            {
                Log.Model.Error(ex, "Failed to open take");
            }
        }));

        _cds.Add(_openTakeB.WhereNotNull().Subscribe(async v =>
        {
            try
            {
                await OpenTakeInternal(ViewPort.B, v, CancellationToken.None);
            }
            catch (Exception ex)
            {
                Log.Model.Error(ex, "Failed to open take");
            }
        }));
    }

    /// <summary>
    /// The unit of work gave up on a write that stayed blocked for too long. Tell the user in language
    /// they can act on, no stack traces.
    /// </summary>
    void HandleWriteAbandoned(UnitOfWorkWriteAbandoned abandoned)
    {
        // Waited is shown in whole seconds. For example, 12.6 s appears as 13.
        _messageDialogService.ShowErrorDialog(
            "Could not save to the database",
            $"The database stayed locked for {abandoned.Waited.TotalSeconds:F0} seconds, so this was not saved. " +
            "Close any other window that is saving, then try again. If it keeps happening, restart the application.");
    }

    public void Dispose()
    {
        // A second Dispose call does nothing. The flag is set in finally, so even a dispose that
        // throws partway is not attempted again.
        if (_isDisposed)
            return;
        try
        {
            _cds.Dispose();

            _openTakeA.Dispose();
            _openTakeB.Dispose();

            _unitOfWork.WorkStarted -= IncrementBusyCounter;
            _unitOfWork.WorkEnded -= DecrementBusyCounter;
            _unitOfWork.DeletedTake -= HandleDeleteTake;
            _unitOfWork.DeletedSession -= HandleDeleteSession;
            _unitOfWork.DeletedStudent -= HandleDeleteStudent;
            _unitOfWork.UpdatedTake -= HandleUpdatedTake;
            _unitOfWork.WriteAbandoned -= HandleWriteAbandoned;

            _sessionModeObs.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }


    public List<Take> TouchedTakesInSession => _touchedTakesInSession;

    /// <summary>
    /// If the session is opened (started) then this contains the session type
    /// </summary>
    public INonBlockingObservable<SessionModeEnum?> SessionMode => _sessionModeObs.CastToNonBlocking();

    /// <summary>
    /// Sets whether a search is ongoing; an ongoing search counts as busy work.
    /// </summary>
    public bool IsSearching
    {
        set
        {

            // Exchange returns the previous flag. Setting the same value twice leaves the counter
            // alone, so each true is paired with exactly one false.
            if (Interlocked.Exchange(ref _isSearching, value ? 1 : 0) == (value ? 1 : 0))
                return; // no change

            if (value)
                IncrementBusyCounter();
            else
                DecrementBusyCounter();

        }
    }

    /// <summary>
    /// A take is about to be opened in a viewport.
    /// </summary>
    [PublicAPI("Invoked by other modules in the solution")]
    public event TakeOpening? TakeOpening;

    /// <summary>
    /// The work session is about to end.
    /// </summary>
    public event Action? WorkSessionEnding;


    /// <summary>
    /// Logs in the given instructor.
    /// </summary>
    /// <param name="username">The username.</param>
    /// <param name="password">The password.</param>
    /// <returns>True if success.</returns>
    public bool Login(string username, string password)
    {
        Instructor? instructor = _unitOfWork.DoReadOnly(ctx => TelnoRen.Model.Entities.Lessons.InstructorExtensions.FindInstructorByCredentials(ctx, username, password));

        if (instructor != null)
        {
            _activeStudentService.ActiveInstructorId = instructor.Id;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Handler for take update events
    /// </summary>
    /// <param name="takeInfo">The take that got updated</param>
    private void HandleUpdatedTake(Take takeInfo)
    {
        TakeChanged?.Invoke(new TakeChangedEventArgs(takeInfo));
    }

    /// <summary>
    /// Decrements the busy counter and fires a BusyChanged event with false if zero.
    /// </summary>
    private void DecrementBusyCounter()
    {
        // The counter can go negative only when end events outnumber start events. It is logged
        // rather than clamped, so a count of zero is never reached again until enough starts
        // arrive to balance it.
        int counter = Interlocked.Decrement(ref _workCounter);
        if (counter < 0)
            Log.Model.Error("BUG? Work counter below zero. Most likely we did not receive a proper pair of started/stopped events.");

        if (counter == 0)
        {
            BusyChanged?.Invoke(false);
            // Swap the field to null before completing. This way each source is completed exactly
            // once, and the next BusyTask read after zero starts a fresh source.
            Interlocked.Exchange(ref _busyTaskCompletionSource, null)?.SetResult(true);
        }
    }

    /// <summary>
    /// Increments the busy counter and fires a BusyChanged event with true if this is the first work item.
    /// </summary>
    private void IncrementBusyCounter()
    {
        // Only the 0 to 1 step raises BusyChanged(true). For example, three nested scopes raise
        // true once and false once.
        if (Interlocked.Increment(ref _workCounter) == 1)
            BusyChanged?.Invoke(true);
    }

    private void WorkSessionEnded()
    {
        Log.Model.Debug("Work session ended event fired");
        WorkSessionEndedEvent?.Invoke();
    }

    /// <summary>
    /// Gets a task that will be awaited until there are no more work ongoing.
    /// </summary>
    public Task BusyTask
    {
        get
        {
            // RunContinuationsAsynchronously keeps awaiting code off the thread that calls
            // SetResult. That thread is the one ending the unit of work, so it is not held up by
            // continuations.
            TaskCompletionSource<bool> createdTcs = new(TaskCreationOptions.RunContinuationsAsynchronously);

            // Install our completion source before reading the counter. If DecrementBusyCounter
            // hits zero after this exchange, it swaps the same source out and completes it. So a
            // caller can never be left waiting on a source that no one will complete.
            TaskCompletionSource<bool>? effectiveTcs = Interlocked.CompareExchange(ref _busyTaskCompletionSource, createdTcs, null);

            // Read with CompareExchange to get a fresh value. When nothing is busy, return at
            // once. The source that may have just been installed stays in the field and is
            // completed and cleared by the next drop to zero.
            if (Interlocked.CompareExchange(ref _workCounter, 0, 0) == 0)
                return Task.CompletedTask;

            // effectiveTcs is non-null when another caller installed a source first. All waiters
            // then share that one source, and a single SetResult at zero releases every one of
            // them.
            return (effectiveTcs ?? createdTcs).Task;
        }
    }


    /// <summary>
    /// Fires when busy state changes: true when work begins, false when work ends.
    /// </summary>
    public event Action<bool>? BusyChanged;


    /// <summary>
    /// This event is triggered when a value in take changes
    /// </summary>
    public event Action<TakeChangedEventArgs>? TakeChanged;

    /// <summary>
    /// A take was opened in a viewport
    /// </summary>
    [PublicAPI]
    public event Action<TakeOpenedEventArgs>? TakeOpened;

    /// <summary>
    /// A take was closed in a viewport
    /// </summary>
    [PublicAPI]
    public event Action<TakeClosedEventArgs>? TakeClosed;

    /// <summary>
    /// Request the app to open the previous session
    /// </summary>
    public event Action? OpenPreviousSession;

    /// <summary>
    /// A work session has been started.
    /// </summary>
    public event Action<SessionModeEnum>? WorkSessionStarted;

    /// <summary>
    /// A work session has been ended.
    /// </summary>
    [PublicAPI("Invoked by other modules in the solution")]
    public event Action? WorkSessionEndedEvent;


    /// <summary>
    /// OpenTake only pushes the take into the subject. The actual opening happens later in
    /// OpenTakeInternal, through the subscription set up in the constructor.
    /// </summary>
    private void OpenTake(ViewPort viewPort, ITakeWithData openedTake)
    {
        switch (viewPort)
        {
            case ViewPort.A:
                _openTakeA.OnNext(openedTake);
                break;
            case ViewPort.B:
                _openTakeB.OnNext(openedTake);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(viewPort), viewPort, null);
        }

        // The opened statistic is incremented when the take is queued for opening. This happens
        // even if OpenTakeInternal later returns early or fails.
        _takeStatsModel.IncrementOpened(openedTake.Id);
    }

    private async Task OpenTakeInternal(ViewPort viewPort, ITakeWithData take, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // The busy scope covers the wait on blocking tasks as well as the load itself, so BusyTask
        // does not complete while a blocking dialog is pending.
        using (CreateBusyScope())
        {
            ct.ThrowIfCancellationRequested();

            if (!await CheckBlockingTasksAsync(StateChangeOperationEnum.OpenTake))
                return;

            // make sure we are not in 'standby' mode
            _captureModel?.StopBufferingAsync().ForgetAsync();

            try
            {
                Log.Model.Info($"Opening take #{take.Id} in viewport {viewPort}");

                if (viewPort == ViewPort.A)
                {
                    PlaybackModelTakeEntry existingOpenTake = _playback.ActivePlaybackTakeA.Value;
                    // A take counts as already shown when the ids match and so does the number of
                    // motion capture data items. The same take with a different data count is
                    // reopened.
                    if (existingOpenTake != default && take.Id == existingOpenTake.Take?.Id &&
                        existingOpenTake.Take.DataFromFiles.MotionCaptureDataList?.Count == take.DataFromFiles.MotionCaptureDataList?.Count)
                    {
                        // In Record state, only the system state is switched to playback, so the
                        // user leaves the live view without reloading the take.
                        if (_systemStateModel.SystemState == SystemStateEnum.Record)
                            _systemStateModel.NotifyOpenTake();

                        return;
                    }
                }
                else
                {
                    PlaybackModelTakeEntry existingOpenTakeB = _playback.ActivePlaybackTakeB.Value;
                    if (existingOpenTakeB != default && take.Id == existingOpenTakeB.Take?.Id &&
                        existingOpenTakeB.Take.DataFromFiles.MotionCaptureDataList?.Count == take.DataFromFiles.MotionCaptureDataList?.Count)
                    {
                        if (_systemStateModel.SystemState == SystemStateEnum.Record)
                            _systemStateModel.NotifyOpenTake();

                        return;
                    }
                }

                ct.ThrowIfCancellationRequested();

                TakeOpening?.Invoke(take.Entity);

                _playback.OpenTake(viewPort, take, ct);
                _stackModel.Add(take.Id);
                // The list is locked on its own instance. Other code that touches
                // TouchedTakesInSession needs to take the same lock.
                lock (TouchedTakesInSession)
                    TouchedTakesInSession.Add(take.Entity);

                _systemStateModel.NotifyOpenTake();

                TakeOpened?.Invoke(new TakeOpenedEventArgs(viewPort, take.Entity));
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown before the general handler. That way a cancelled open
                // is not reported to the user as a failure, and the take is not closed.
                throw;
            }
            catch (Exception ex)
            {
                Log.Model.Error(ex, "An error occured when opening the take. Closing the take.");
                _messageDialogService.ShowErrorDialog("Could not open take", "An error occured when loading the take and it will not be opened.");
                // A failed load closes the viewport, which also runs the CloseTake blocking-task
                // check.
                await CloseTakeAsync(viewPort);
            }
        }
    }

    public async Task CloseTakeAsync(int takeId)
    {
        // Only viewports that actually hold the take are closed. A take that is not open does
        // nothing.
        foreach (Optional<ViewPort> viewPortOpt in _playback.GetViewPortForTakeId(takeId).Where(viewPortOpt => viewPortOpt.HasValue))
            await CloseTakeAsync(viewPortOpt.Value);
    }

    /// <summary>
    /// Checks whether there are blocking tasks that prevent the given state change operation.
    /// </summary>
    /// <param name="stateChangeOperation">The operation to check.</param>
    /// <returns>True if the operation is blocked by at least one task.</returns>
    public bool HasBlockingTasks(StateChangeOperationEnum stateChangeOperation)
    {
        using Lock.Scope scope = _blockingTasksLock.EnterScope();
        // HasFlag matches when a task's operation flags contain every bit of the requested
        // operation.
        return _blockingTasks.Any(blockingTask => blockingTask.StateChangeOperation.HasFlag(stateChangeOperation));
    }

    /// <summary>
    /// Gets all registered blocking tasks.
    /// </summary>
    /// <returns>Snapshot of all blocking tasks.</returns>
    public IEnumerable<ISystemStateBlockingTask> GetBlockingTasks()
    {
        using Lock.Scope scope = _blockingTasksLock.EnterScope();
        // Return a copy so callers can enumerate it outside the lock while tasks are being
        // removed.
        return _blockingTasks.ToList();
    }

    /// <summary>
    /// Registers a blocking task with the given title and description.
    /// When a state change is requested, if the state change would conflict with a blocking task, the user
    /// is told about the task and may be asked whether to cancel it.
    /// The task is removed again when it completes.
    /// </summary>
    /// <param name="title">The title of the blocking task.</param>
    /// <param name="message">The message to display.</param>
    /// <param name="cts">The cancellation token source.</param>
    /// <param name="stateChangeOperation">The state change that is prevented from occurring while this task is running.</param>
    /// <param name="buttonType">What buttons the user will see.</param>
    /// <param name="dialogType">The kind of dialog shown to the user when the task blocks a state change.</param>
    public ISystemStateBlockingTask RegisterBlockingTask(string title, string message, CancellationTokenSource cts,
        StateChangeOperationEnum stateChangeOperation, MessageBoxButton buttonType, TelnoRenDialogsEnum dialogType)
    {
        using Lock.Scope scope = _blockingTasksLock.EnterScope();
        SystemStateBlockingTask task = new(title, message, cts, stateChangeOperation, buttonType, dialogType);
        // The handler is attached under the lock. RemoveBlockingTask takes the same lock, so
        // completion cannot remove the task before it has been added.
        task.OnComplete += RemoveBlockingTask;
        _blockingTasks.Add(task);
        return task;
    }

    /// <summary>
    /// Removes the given completed task.
    /// </summary>
    /// <param name="task">The task to unregister.</param>
    private void RemoveBlockingTask(ISystemStateBlockingTask task)
    {
        using Lock.Scope scope = _blockingTasksLock.EnterScope();
        _blockingTasks.Remove(task);
        task.OnComplete -= RemoveBlockingTask;
    }

    /// <summary>
    /// Checks all blocking tasks and asks the user to cancel those that would prevent the state change.
    /// </summary>
    /// <param name="stateChangeOperation">The intended state change.</param>
    /// <returns>True if the operation can proceed; otherwise, false.</returns>
    public async Task<bool> CheckBlockingTasksAsync(StateChangeOperationEnum stateChangeOperation)
    {
        if (!HasBlockingTasks(stateChangeOperation))
            return true;

        // The check and the snapshot are taken under separate locks, so tasks may complete in
        // between. An empty snapshot still lets the operation go ahead.
        List<ISystemStateBlockingTask> blockingTasks = GetBlockingTasks()
            .Where(task => task.StateChangeOperation.HasFlag(stateChangeOperation)).ToList();

        if (blockingTasks.Count == 0)
            return true;

        // Only tasks whose flags cover this operation are handled here. The first task that
        // refuses stops the loop.
        foreach (ISystemStateBlockingTask task in blockingTasks)
        {
            bool shouldProceed = await HandleBlockedTask(task);
            if (!shouldProceed)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Shows message to user about blocking task and handles user decision
    /// </summary>
    /// <param name="task">The blocking task</param>
    /// <returns>True if blocking task was cancelled and operation can be attempted again</returns>
    private async Task<bool> HandleBlockedTask(ISystemStateBlockingTask task)
    {
        switch (task.DialogType)
        {
            case TelnoRenDialogsEnum.SynchronizeDialog:
            case TelnoRenDialogsEnum.MessageDialog:
            case TelnoRenDialogsEnum.ImportProgressDialog:
                {
                    TelnoRenDialogMessage dialogRequest = new(task.Title, task.BlockingMessage, task.ButtonType, task.DialogType);
                    _messenger.Send(dialogRequest);

                    // Blocking Task messages are non-actionable from the user, during new operations
                    return false;
                }
            case TelnoRenDialogsEnum.QuestionDialog:
                {
                    TelnoRenQuestionDialogMessage message =
                        new(task.Title, task.BlockingMessage, task.ButtonType, false);

                    _messenger.Send(message);

                    // The user declined cancelling the task, so the operation does not go ahead.
                    if (message.Result is MessageBoxResult.None or MessageBoxResult.Cancel or MessageBoxResult.No)
                        return false;

                    // Cancel the task and wait for it to clean up, giving up after a 3 second timeout.
                    await CancelBlockingTask(task);
                    return true;
                }
            default:
                throw new ArgumentOutOfRangeException().AddData(task.DialogType, "task.DialogType");
        }
    }

    /// <summary>
    /// Cancels a blocking task and waits for it to cleanup/terminate.
    /// </summary>
    /// <param name="task">The task to cancel.</param>
    private async Task CancelBlockingTask(ISystemStateBlockingTask task)
    {
        task.Cancel();

        using CancellationTokenSource timeoutCts = new(TimeSpan.FromSeconds(3), _timeProvider);
        try
        {
            while (!task.IsComplete)
            {
                timeoutCts.Token.ThrowIfCancellationRequested();
                // Polling every 50 ms through the injected TimeProvider lets tests move time
                // forward instead of waiting in real time.
                await Task.Delay(TimeSpan.FromMilliseconds(50), _timeProvider, timeoutCts.Token);
            }
        }
        catch (OperationCanceledException)
        {
            Log.Model.Warn($"Timed out waiting for blocking task '{task.Title}' to complete");
        }
    }

    /// <summary>
    /// Cancels all blocking tasks that would prevent the given state operation, without asking the user.
    /// Used when the work session is forcibly ended and the work will be discarded anyway.
    /// </summary>
    /// <param name="stateChangeOperation">The intended state change.</param>
    private async Task CancelBlockingTasksWithoutAskingAsync(StateChangeOperationEnum stateChangeOperation)
    {
        // Only tasks whose flags cover this operation are cancelled here. Exceptions from one task
        // are contained so the rest are still cancelled.
        foreach (ISystemStateBlockingTask task in GetBlockingTasks().Where(task => task.StateChangeOperation.HasFlag(stateChangeOperation)))
        {
            Log.Model.Info($"The session is forced to end, so blocking task '{task.Title}' is cancelled without asking.");

            try
            {
                await CancelBlockingTask(task);
            }
            catch (ObjectDisposedException)
            {
                // The task's resources were already disposed, so there is nothing left to cancel.
            }
            catch (AggregateException ex)
            {
                Log.Model.Warn(ex, $"A cancellation callback of blocking task '{task.Title}' failed");
            }
        }
    }

    /// <summary>
    /// Closes the take opened in a viewport, first checking for blocking tasks.
    /// </summary>
    /// <param name="viewport">The viewport.</param>
    public Task CloseTakeAsync(ViewPort viewport)
    {
        return CloseTakeAsync(viewport, true);
    }

    /// <summary>
    /// Closes a viewport
    /// </summary>
    /// <param name="viewport">The viewport.</param>
    /// <param name="checkBlockingTasks">If a blocking task exists then
    /// ask the user if they want to cancel it.</param>
    private async Task CloseTakeAsync(ViewPort viewport, bool checkBlockingTasks)
    {
        PlaybackModelTakeEntry take = viewport switch
        {
            ViewPort.A => _playback.ActivePlaybackTakeA.Value,
            ViewPort.B => _playback.ActivePlaybackTakeB.Value,
            _ => default
        };

        // An empty viewport is not an error. It returns before the blocking check, so no dialog is
        // shown for a close that has nothing to close.
        if (take == default || take.Take == null)
        {
            Log.Model.Debug($"No take in viewport({viewport}).");
            return;
        }

        if (checkBlockingTasks && !await CheckBlockingTasksAsync(StateChangeOperationEnum.CloseTake))
            return;

        switch (viewport)
        {
            case ViewPort.A:
                _playback.CloseTakeA();
                TakeClosed?.Invoke(new TakeClosedEventArgs(ViewPort.A, take.Take.Entity));
                break;
            case ViewPort.B:
                _playback.CloseTakeB();
                TakeClosed?.Invoke(new TakeClosedEventArgs(ViewPort.B, take.Take.Entity));
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(viewport));
        }

        // NotifyCloseTake fires only when both viewports are empty. While one take remains open,
        // the state stays the same.
        if (_playback.ActivePlaybackTakeA.Value?.Take == null && _playback.ActivePlaybackTakeB.Value?.Take == null)
            _systemStateModel.NotifyCloseTake();
    }

    /// <summary>
    /// Starts a work session.
    /// </summary>
    [PublicAPI("Invoked by other modules in the solution")]
    public void StartWorkSession(SessionModeEnum sessionMode)
    {
        WorkSessionActive.OnNext(true);
        Log.Model.Debug("Firing WorkSessionStarted event (debugging)");
        _sessionModeObs.OnNext(sessionMode);
        if (WorkSessionStarted != null)
            WorkSessionStarted(sessionMode);
        else
            Log.Model.Debug("No listeners to WorkSessionStarted! Bug? (debugging)");
    }

    /// <summary>
    /// Gets a list of all sessions in use by the open work session.
    /// </summary>
    /// <returns></returns>
    [PublicAPI("Invoked by other modules in the solution")]
    public IReadOnlyList<ISession> GetSessionsInUse()
    {
        return _activeStudentService.GetSessionsInUse();
    }

    /// <summary>
    /// Ends the work session.
    /// </summary>
    /// <param name="force">If true, a pending blocking task is cancelled without asking the
    /// user. Use this only when the work will be discarded regardless, for example when the app is closing.</param>
    [PublicAPI("Invoked by other modules in the solution")]
    public async Task EndWorkSessionAsync(bool force = false)
    {
        using BusyScope _ = new(this);

        // A non-forced end can be stopped by a blocking task. Nothing has been torn down at this
        // point, so the session stays fully active.
        if (!force && !await CheckBlockingTasksAsync(StateChangeOperationEnum.CloseSession))
            return;

        // Listeners are told before buffering stops and the student state is cleared, so they can
        // still read the session.
        WorkSessionEnding?.Invoke();

        if (_captureModel != null)
            await _captureModel.StopBufferingAsync();

        WorkSessionActive.OnNext(false);

        _activeStudentService.Clear();
        _sportActivityModel.Clear();

        Log.Model.Debug("Closing all open recordings");

        // A forced end cancels CloseTake blockers first. The closes below then skip the check, so
        // no dialog appears while the app is closing.
        if (force)
        {
            // The work is being discarded, so cancel any pending blocking task without re-confirming it.
            await CancelBlockingTasksWithoutAskingAsync(StateChangeOperationEnum.CloseTake);
        }

        await CloseTakeAsync(ViewPort.A, !force);
        await CloseTakeAsync(ViewPort.B, !force);

        // Empty sessions are removed only after both takes are closed. ConfigureAwait(false) means
        // the steps after this point may run on a thread-pool thread.
        await _unitOfWork.DoAsync(db => { db.DeleteEmptySessions(); }).ConfigureAwait(false);

        _stackModel.Clear();

        _systemStateModel.NotifyEndSession();

        WorkSessionEnded();
    }

    /// <summary>
    /// This is an async void event handler. Every exception is caught, because an escaping one
    /// would be raised outside any caller.
    /// </summary>
    private async void HandleDeleteTake(Take take)
    {
        try
        {
            _stackModel.Remove(take.Id);

            await CloseTakeAsync(take.Id);
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "Failed to delete take");
        }
    }

    private async void HandleDeleteSession(ISession session, List<int> takesToDelete)
    {
        try
        {
            // A null or empty list skips closing and stack removal, but the active-session check
            // still runs.
            if (takesToDelete is { Count: > 0 })
            {
                foreach (int takeId in takesToDelete)
                    await CloseTakeAsync(takeId);
                _stackModel.Remove(takesToDelete);
            }

            if (_activeStudentService.ActiveSession.IsSameSessionAs(session))
            {
                Log.Model.Debug("Active session was deleted.");
                _activeStudentService.ActiveSession = null;
            }
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "Failed to delete session");
        }
    }

    private async void HandleDeleteStudent(Student student, List<int> takeIds)
    {
        try
        {
            foreach (int takeId in takeIds)
                await CloseTakeAsync(takeId);
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "Failed to delete student");
        }
    }

    /// <summary>
    /// Opens take.
    /// </summary>
    /// <param name="viewPort">The view port.</param>
    /// <param name="takeID">The take ID.</param>
    /// <param name="force">Force opening the take. If false the take will not be opened again in the given viewport.</param>
    [PublicAPI("Invoked by other modules in the solution")]
    public async Task<ITakeWithData> OpenTakeAsync(ViewPort viewPort, int takeID, bool force = false)
    {
        using (CreateBusyScope())
        {
            PlaybackModelTakeEntry alreadyOpenTake = _playback.TryGetTakeFromViewPort(viewPort);

            // The same take in the same viewport is not reloaded unless force is set. In Record
            // state it is only brought back from the live view.
            if (alreadyOpenTake?.Take?.Id == takeID && !force)
            {
                await ShowRegisteredTakeAsync(viewPort, takeID);
                return alreadyOpenTake.Take;
            }

            return await _unitOfWork.DoReadOnlyAsync(db =>
            {
                Take? take = db.GetTakeWithVideoAndData(takeID);

                // The take might have been deleted (student/session deleted while this queued read ran) since the
                // model held only the id. Skipping avoids a null take reaching the wrapper and crashing later.
                if (take == null)
                {
                    Log.Model.Warn($"Take {takeID} no longer exists in the database, skipping open");
                    return null;
                }

                SportEnum currentActivity = take.SportID;

                //Deal with takes created in an Unknown Activity.
                ActivityEnum defaultActivityForSport = ActivityFallbackLogic.GetDefaultActivityEnumBySport(currentActivity);
                // A take with an Unknown activity gets the default for its sport, but only when
                // that sport has a known default. Known activities are left unchanged.
                if (defaultActivityForSport != ActivityEnum.Unknown && take.Activity == ActivityEnum.Unknown)
                {
                    take.Activity = defaultActivityForSport;
                }

                ITakeWithData takeWithData = _takeDataFiles.GetTakeWithData(take);

                // Called inside the read-only unit of work, so the open request is queued while
                // the read is still running.
                OpenTake(viewPort, takeWithData);

                return takeWithData;
            }).ConfigureAwait(false);
        }
    }

    private async Task ShowRegisteredTakeAsync(ViewPort viewPort, int takeID)
    {
        if (_systemStateModel.SystemState != SystemStateEnum.Record)
        {
            Log.Model.Debug("Take is already open, skipping");
            return;
        }

        Log.Model.Info($"Take #{takeID} is already open in viewport {viewPort}, leaving the live view for playback");
        if (!await CheckBlockingTasksAsync(StateChangeOperationEnum.OpenTake))
            return;

        // make sure we are not in 'standby' mode
        _captureModel?.StopBufferingAsync().ForgetAsync();

        _systemStateModel.NotifyOpenTake();
    }

    public IDisposable CreateBusyScope()
    {
        return new BusyScope(this);
    }

    public void OnOpenPreviousSession()
    {
        OpenPreviousSession?.Invoke();
    }


    /// <summary>
    /// Busy scope that increments the busy counter when it is created
    /// and decrements it when disposed.
    /// </summary>
    /// <seealso cref="IDisposable" />
    private sealed class BusyScope : IDisposable
    {
        private readonly WorkModel _model;

        public BusyScope(WorkModel model)
        {
            _model = model ?? throw new ArgumentNullException(nameof(model));
            // The counter is incremented in the constructor. Every BusyScope has to be disposed
            // exactly once, or BusyTask will never complete.
            model.IncrementBusyCounter();
        }

        public void Dispose() => _model.DecrementBusyCounter();
    }
}
