/*
 * Runs motion-capture jobs and publishes the newest one as the live capture. A start request
 * builds a job through the take-capture factory under `_syncRoot`, appends it to
 * `_activeCaptureJobs` and awaits its `Start`. The same list feeds `LatestActiveCapture`, which in
 * turn drives the instant-replay state. Work-session ending, any system state other than
 * `NoSession`, and explicit calls all cancel the newest job. Every job shares one cancellation
 * token, which `Dispose` cancels when jobs remain; disposal of an unfinished job waits for its
 * `WaitTask`.
 */
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.State;
using DynamicData;
using System.Reactive.Linq;
using TelnoRen.Utilities;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Capture;

public sealed class ActiveCaptureModel : IActiveCaptureModel
{
    private readonly ITakeCaptureModelFactory _takeCaptureModelFactory;
    private readonly IWorkSessionModel _workSessionModel;
    private bool _isDisposed;
    private readonly CancellationTokenSource _cancellationToken;
    private readonly IDisposable _logSub;
    private readonly GeneralSettings _generalSettings;
    private readonly ICollectAnalyticsFactory _collectAnalyticsFactory;
    private readonly IMotionCaptureSettingsModel _motionCaptureSettingsModel;
    /// <summary>
    /// Jobs in the order they were added, so the last item is always the newest capture.
    /// </summary>
    private readonly SourceList<ITakeCaptureJob> _activeCaptureJobs = new();
    private readonly Lock _syncRoot = new();
    private readonly DisposableGroup _disposables = [];
    private readonly ISportActivityModel _sportActivityModel;

    /// <summary>
    ///     The Handedness that will be used for the current capture only, as set by the operator in context such as when
    ///     creating a Take manually in the Library from Demo data.
    ///     This will get reset to null after the capture is finished.
    /// </summary>
    public Handedness? HandednessOverride { get; set; }

    public ActiveCaptureModel(ICaptureModel captureModel, IWorkSessionModel workSessionModel,
        ITakeCaptureModelFactory takeCaptureModelFactory, GeneralSettings generalSettings, IInstantReplayStateModel instantReplayStateModel,
        IMotionCaptureSettingsModel motionCaptureSettingsModel,
        ICollectAnalyticsFactory collectAnalyticsFactory, ISystemStateModel systemStateModel, ISportActivityModel sportActivityModel)
    {
        CaptureModel = captureModel ?? throw new ArgumentNullException(nameof(captureModel));
        _sportActivityModel = sportActivityModel;
        _takeCaptureModelFactory = takeCaptureModelFactory ?? throw new ArgumentNullException(nameof(takeCaptureModelFactory));
        _generalSettings = generalSettings ?? throw new ArgumentNullException(nameof(generalSettings));
        _motionCaptureSettingsModel = motionCaptureSettingsModel ?? throw new ArgumentNullException(nameof(motionCaptureSettingsModel));
        _collectAnalyticsFactory = collectAnalyticsFactory ?? throw new ArgumentNullException(nameof(collectAnalyticsFactory));

        _workSessionModel = workSessionModel ?? throw new ArgumentNullException(nameof(workSessionModel));
        _workSessionModel.WorkSessionEnding += OnWorkSessionSessionEnding;

        // Any system state other than `NoSession` cancels the newest job.
        systemStateModel.SystemStateObservable
            .Where(state => state != SystemStateEnum.NoSession)
            .SubCatchLog(_ => CancelCaptureInProgress());


        _cancellationToken = new CancellationTokenSource();

        // `ToCollection` emits the whole list on each change, and `LastOrDefault` picks the newest
        // job. For example, adding A then B emits B, and removing B emits A again. `StartWith`
        // gives subscribers a null before any job exists, and `Replay(1).RefCount` shares one
        // subscription and hands the latest value to late subscribers.
        LatestActiveCapture = _activeCaptureJobs.Connect()
            .ToCollection()
            .Select(v => v.LastOrDefault())
            .StartWith((ITakeCaptureJob?)null)
            .Replay(1)
            .RefCount();

        _logSub = LatestActiveCapture.Subscribe(v => Log.Model.Info($"LatestActiveCapture: {v}"));


        // `DistinctUntilChanged` makes `SetActive` run only on true/false transitions of "the
        // latest job has a playback service", not on every list change.
        LatestActiveCapture
            .Select(job => job?.TakeGatherModel?.ReplayPlayer?.PlaybackService != null)
            .DistinctUntilChanged()
            .Subscribe(instantReplayStateModel.SetActive)
            .AddTo(_disposables);
    }

    public IObservable<ITakeCaptureJob> LatestActiveCapture { get; }
    public ICaptureModel CaptureModel { get; }

    /// <summary>
    /// Acts only on the newest job. Its replay is completed as `Discard` before its serialize and
    /// gather models are cancelled.
    /// </summary>
    public void CancelCaptureInProgress()
    {
        using var _ = _syncRoot.EnterScope();
        if (_isDisposed)
            return;

        var job = _activeCaptureJobs.Items.LastOrDefault();

        if (job is not null)
        {
            var serializeModel = job.TakeSerializeModel;
            var gatherModel = job.TakeGatherModel;
            serializeModel?.CompleteReplay(ActionToPerformWithTake.Discard);
            serializeModel?.Cancel();
            gatherModel.Cancel();
        }
    }

    public void RemoveJob(ITakeCaptureJob takeCaptureJob)
    {
        using var _ = _syncRoot.EnterScope();
        if (_isDisposed)
            return;

        RemoveJobInternal(takeCaptureJob);
    }

    /// <summary>
    /// The caller must hold `_syncRoot`. Removal runs before `Dispose`, so `LatestActiveCapture`
    /// has already moved on to the previous job when this one is disposed.
    /// </summary>
    private void RemoveJobInternal(ITakeCaptureJob takeCaptureJob)
    {
        _activeCaptureJobs.Remove(takeCaptureJob);
        takeCaptureJob.Dispose();
    }

    /// <summary>
    /// The order of steps matters here. Subscriptions go first, then the shared token is cancelled
    /// only if jobs remain. `finally` still disposes the token and sets the flag when an earlier
    /// step throws.
    /// </summary>
    public void Dispose()
    {
        using var _ = _syncRoot.EnterScope();
        if (_isDisposed)
            return;

        try
        {
            _logSub.Dispose();
            _disposables.Dispose();

            if (_activeCaptureJobs.Count > 0)
            {
                Log.Model.Warn("All active captures are not finished!");

                _cancellationToken.Cancel();
            }

            _workSessionModel.WorkSessionEnding -= OnWorkSessionSessionEnding;
            foreach (var job in _activeCaptureJobs.Items)
                // If the consumer is still mid-work, ObjectDisposedException must not reach their thread.
                DisposeJobWhenFinished(job);
            _activeCaptureJobs.Dispose();
        }
        finally
        {
            _cancellationToken.Dispose();
            _isDisposed = true; // set last so repeat calls exit immediately
        }
    }

    /// <summary>
    /// A finished job is disposed at once. Otherwise its serialization is cancelled and disposal is
    /// deferred until `WaitTask` completes. `CancellationToken.None` keeps the continuation from
    /// being skipped, and `ExecuteSynchronously` runs it on the thread that completes the task.
    /// </summary>
    private static void DisposeJobWhenFinished(ITakeCaptureJob job)
    {
        var wait = job.WaitTask;
        if (wait.IsCompleted)
        {
            DisposeJobSafe(job);
            return;
        }
        job.TakeSerializeModel?.Cancel();
        wait.ContinueWith(
            _ => DisposeJobSafe(job),
            CancellationToken.None,
            TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
    }

    /// <summary>
    /// Exceptions are logged here because this can run inside a task continuation, where a throw
    /// would reach no caller.
    /// </summary>
    private static void DisposeJobSafe(ITakeCaptureJob job)
    {
        try { job.Dispose(); }
        catch (Exception ex) { Log.Model.Warn(ex, "Failed to dispose a capture job after it finished."); }
    }

    /// <summary>
    /// The wait tasks are snapshotted under the lock, so jobs added after this call are not
    /// awaited.
    /// </summary>
    public Task WaitForCapturesToFinishAsync()
    {
        using var _ = _syncRoot.EnterScope();
        if (_activeCaptureJobs.Count > 0)
        {
            return Task.WhenAll(_activeCaptureJobs.Items.Select(v => v.WaitTask).ToArray());
        }
        return Task.CompletedTask;
    }


    /// <summary>
    /// Returns null when the model is disposed or when the factory fails to produce both the state
    /// model and the gather model.
    /// </summary>
    private TakeCaptureJob? CreateAndAddJob(CaptureDataInterval captureDataInterval)
    {
        // NOTE: this needs to be locked, because multiple form factors can't get different jobs
        using var _ = _syncRoot.EnterScope();
        if (_isDisposed)
            return null;

        (var takeCaptureStateModel, var takeGatherModel) =
            _takeCaptureModelFactory.TryCreateNewCapture(captureDataInterval.CaptureTimeInterval, captureDataInterval.TriggerTime, HandednessOverride);

        if (takeGatherModel is null || takeCaptureStateModel is null)
            return null;

        // Every job receives `_cancellationToken.Token`, so cancelling it in `Dispose` reaches all
        // outstanding jobs at once.
        var newJob = new TakeCaptureJob(
            this,
            takeGatherModel,
            takeCaptureStateModel,
            _sportActivityModel, captureDataInterval,
            _collectAnalyticsFactory,
            _generalSettings.UseCaptureQuickBuffering,
            _motionCaptureSettingsModel.IsMocapAvailableAndChecked.Value,
            null,
            _cancellationToken.Token);

        _activeCaptureJobs.Add(newJob);
        return newJob;
    }

    /// <summary>
    /// A null job returns `Discard` without notifying `CaptureModel`. Exceptions that do not match
    /// the filters below propagate to the caller.
    /// </summary>
    public async Task<(Take? resultTake, ActionToPerformWithTake actionTaken)> StartNewCaptureAsync(CaptureDataInterval captureDataInterval)
    {
        try
        {
            var takeCaptureJob = CreateAndAddJob(captureDataInterval);
            if (takeCaptureJob is null)
            {
                return (null, ActionToPerformWithTake.Discard);
            }

            return await takeCaptureJob.Start();
        }
        catch (TakeCaptureException tce) when (tce.Reason == TakeCaptureExceptionReasonEnum.MissingDataAtStart ||
                                               tce.Reason == TakeCaptureExceptionReasonEnum.CollectionStartedTimeout ||
                                               tce.Reason == TakeCaptureExceptionReasonEnum.TriggerCallbackTimeout)
        {
            await CaptureModel.CaptureFinishedAsync();
            return (null, ActionToPerformWithTake.Discard);
        }
        catch (OperationCanceledException)
        {
            await CaptureModel.CaptureFinishedAsync();
            Log.Model.Info("Processing capture cancelled successfully");

            return (null, ActionToPerformWithTake.Cancelled);
        }
    }

    private void OnWorkSessionSessionEnding()
    {
        CancelCaptureInProgress();
    }

    /// <summary>
    /// Forwards only when exactly one job is listed. A count of zero or two returns an already
    /// completed task without notifying `CaptureModel`.
    /// </summary>
    public Task CaptureFinishedAsync()
    {
        // We don't know if the last job was properly removed or not... so this looks a bit funky:
        lock (_activeCaptureJobs)
        {
            if (_activeCaptureJobs.Count == 1)
            {
                return CaptureModel.CaptureFinishedAsync();
            }
        }

        return Task.CompletedTask;
    }
}
