/*
 * Keeps the combined zero-level calibration state of the connected devices that support
 * calibration, and runs calibrations across them. The constructor filters the hardware
 * aggregator's device list down to IHardwareDeviceCalibrate items and derives CanCalibrate,
 * CalibrationState and IsCalibrationOk reactively from that list. CalibrateAsync serializes runs
 * through a single CalibrationRun slot under a lock: a caller either starts a run, joins one still
 * in progress with the same notification mode, or queues a new run behind one in the other mode.
 * Each run tries an automatic calibration first and, when it aborts, may ask RequestsToCalibrate
 * subscribers for consent before a forced calibration. Outcomes are folded into a
 * CalibrationResult and, unless notifications are skipped, announced through CalibrationEnded and
 * CalibrationChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using MelraLin.Utils;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using ForcePlateDeviceInterfaces = MelraLin.Collect.Core.ForcePlate;
using PressurePadDeviceInterfaces = MelraLin.Collect.Core.PressurePad;
using Station = TelnoRen.Model.Interfaces.Station;
using CalibrationEndedResult = MelraLin.MotionCatalyst.DomainModel.Collect.Calibration.CalibrationEndedResult;
using CalibrationFailedException = MelraLin.MotionCatalyst.DomainModel.Collect.Calibration.CalibrationFailedException;
using ForcedCalibrationUserConsentType = MelraLin.MotionCatalyst.DomainModel.Collect.Calibration.ForcedCalibrationUserConsentType;
using ICalibrationResult = MelraLin.MotionCatalyst.DomainModel.Collect.Calibration.ICalibrationResult;
using AutoAbortedLoadDetectedException = MelraLin.MotionCatalyst.DomainModel.Collect.Calibration.AutoAbortedLoadDetectedException;
using AutoAbortedUnableToDetectLoadException = MelraLin.MotionCatalyst.DomainModel.Collect.Calibration.AutoAbortedUnableToDetectLoadException;
using CalibrateZeroLevelResult = MelraLin.MotionCatalyst.DomainModel.Collect.Calibration.CalibrateZeroLevelResult;
using CalibrationCouldNotStartException = MelraLin.MotionCatalyst.DomainModel.Collect.Calibration.CalibrationCouldNotStartException;
using ZeroSetResultType = MelraLin.MotionCatalyst.DomainModel.Collect.Calibration.ZeroSetResultType;

namespace MelraLin.Collect.SensorPlate;

public sealed class DeviceCalibrationAggregatorModel : ReactiveObject, IDeviceCalibrationAggregatorModel
{
    /// <summary>
    /// Source of the calibration tasks: the injected aggregator when one is passed, otherwise one
    /// built over the devices' own task factories. Both the automatic and the forced runs call
    /// CalibrateZeroLevelAsync on it.
    /// </summary>
    private readonly Owned<IDeviceCalibrationTaskFactoryAggregatorModel> _calibrationTaskFactory;
    /// <summary>
    /// Live view of the connected devices that implement IHardwareDeviceCalibrate; every other
    /// member reads devices through this list.
    /// </summary>
    private readonly IObservableList<IHardwareDeviceCalibrate> _devices;
    private readonly IPleaseWaitModel _pleaseWaitJobs;
    private readonly IControlCaptureStateService _controlCaptureStateService;
    /// <summary>
    /// Set in the finally block of Dispose, so a second call returns at once even when the first
    /// one threw part way.
    /// </summary>
    private bool _isDisposed;
    private readonly ObservableAsPropertyHelper<bool> _canCalibrateProp;
    private readonly ObservableAsPropertyHelper<HardwareDeviceCalibrationState> _calibrationStateProp;
    private readonly ObservableAsPropertyHelper<bool> _isCalibrationOkProp;
    /// <summary>
    /// Only set when the constructor builds its own aggregator; it stays null when a factory is
    /// injected, which is why Dispose uses a null-conditional call.
    /// </summary>
    private readonly DeviceCalibrationTaskFactoryAggregator _deviceCalibrationTaskFactoryAggregator;
    /// <summary>
    /// The latest run started by CalibrateAsync, read and replaced only under _calibrationRunLock.
    /// It is not cleared when a run finishes; a finished run is recognized by its completed tasks.
    /// </summary>
    private CalibrationRun? _calibrationRun;

    public DeviceCalibrationAggregatorModel(IPleaseWaitModel pleaseWaitJobs, IControlCaptureStateService controlCaptureStateService,
        IHardwareDevicesAggregatorModel hardwareDevicesAggregatorModel,
        IDeviceCalibrationTaskFactoryAggregatorModel? calibrationTaskFactoryAggregatorModel = null)
    {
        // Only the device aggregator is checked; pleaseWaitJobs and controlCaptureStateService may
        // be null, and the code that uses them guards against that.
        ArgumentNullException.ThrowIfNull(hardwareDevicesAggregatorModel);
        _controlCaptureStateService = controlCaptureStateService;

        // AsObservableList keeps this pipeline subscribed until _devices is disposed in Dispose.
        _devices =
            hardwareDevicesAggregatorModel.Devices.Connect()
                .Filter(v => v is IHardwareDeviceCalibrate)
                // this uses an unsafe type conversion, because we pre-filter to ensure all objects are an IHardwareDeviceCalibrate
                .Transform(v => (IHardwareDeviceCalibrate)v).AsObservableList();

        if (calibrationTaskFactoryAggregatorModel is not null)
        {
            _calibrationTaskFactory = Owned.Lend(calibrationTaskFactoryAggregatorModel);
        }
        else
        {
            // Projects each device to its CalibrationTaskFactory, so the new aggregator follows
            // devices as they are added or removed.
            var factoryV = _devices.Connect().Transform(v => v.CalibrationTaskFactory).AsObservableList();
            _deviceCalibrationTaskFactoryAggregator = new DeviceCalibrationTaskFactoryAggregator(factoryV);

            _calibrationTaskFactory = Owned.Give<IDeviceCalibrationTaskFactoryAggregatorModel>(_deviceCalibrationTaskFactoryAggregator);
        }

        _pleaseWaitJobs = pleaseWaitJobs;

        // True while at least one calibratable device is connected: a count of 2 gives true, 0
        // gives false. On an error the Catch ends the stream with Empty, so the property keeps its
        // last value from then on.
        _canCalibrateProp =
            _devices.CountChanged.Select(v => v > 0)
                .Catch<bool, Exception>(e =>
                {
                    Log.Collect.Error(e, "Error when figuring out whether we can calibrate a sensor plate or not");
                    return Observable.Empty<bool>();
                })
                .ToProperty(this, v => v.CanCalibrate);

        // Recomputed from the whole device collection each time the list changes; a change inside
        // a device that leaves the list untouched does not by itself yield a new value. As above,
        // an error freezes the last value.
        _calibrationStateProp =
            _devices.Connect()
                .ToCollection()
                .Select(GetCalibrationState)
                .Catch<HardwareDeviceCalibrationState, Exception>(e =>
                {
                    Log.Collect.Error(e, "Error when retrieving the calibration state of connected sensor plates");
                    return Observable.Empty<HardwareDeviceCalibrationState>();
                })
                .ToProperty(this, v => v.CalibrationState);

        // Follows CalibrationState through its property-change notification, so it is true exactly
        // when the aggregated state is OK.
        _isCalibrationOkProp =
            this.WhenAnyValue(v => v.CalibrationState)
                .Select(v => v == HardwareDeviceCalibrationState.OK)
                .Catch<bool, Exception>(e =>
                {
                    Log.Collect.Error(e, "Error when determining whether the calibration is OK or not for a sensor plate");
                    return Observable.Empty<bool>();
                })
                .ToProperty(this, v => v.IsCalibrationOk);
    }

    /// <summary>
    /// Guards only the check-and-replace of _calibrationRun in CalibrateAsync; the calibration
    /// itself runs outside the lock.
    /// </summary>
    private readonly object _calibrationRunLock = new();

    public event Action? CalibrationChanged;

    public event CalibrationEndedEventHandler? CalibrationEnded;

    public event CalibrationStartedEventHandler? CalibrationStarted;

    public event RequestsToCalibrateEventHandler? RequestsToCalibrate;

    public bool CanCalibrate => _canCalibrateProp.Value;

    public bool IsCalibrationOk => _isCalibrationOkProp.Value;

    /// <summary>
    /// Clears every device's calibration, then raises CalibrationChanged once after the loop rather
    /// than once per device.
    /// </summary>
    public void ClearCalibration()
    {
        foreach (var device in _devices.Items)
            device.ClearCalibration();

        RaiseCalibrationChanged();
    }

    public void Dispose()
    {
        if (_isDisposed)
            return;

        // The derived properties are disposed first, ending their subscriptions before the device
        // list they observe is disposed last.
        try
        {
            _isCalibrationOkProp.Dispose();
            _calibrationStateProp.Dispose();
            _canCalibrateProp.Dispose();

            _calibrationTaskFactory.Dispose();
            _deviceCalibrationTaskFactoryAggregator?.Dispose();
            _devices.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public HardwareDeviceCalibrationState CalibrationState => _calibrationStateProp.Value;

    /// <summary>
    /// Derives <see cref="CalibrationState"/> from the per-plate calibration states:
    /// Calibrated when every plate is calibrated, otherwise PromptOrCheckRequired
    /// when any plate needs a check, otherwise PromptRequired.
    /// </summary>
    public static HardwareDeviceCalibrationState GetCalibrationState(IEnumerable<IHardwareDeviceCalibrate> devices)
    {
        // Maps each device to its own state and materializes the list once, so the checks below do
        // not enumerate the devices again.
        var states = devices.Select(GetCalibrationState).ToList();

        // With no plates the list is empty and All returns true, so no connected plates counts as
        // OK.
        if (states.All(x => x == HardwareDeviceCalibrationState.OK))
            return HardwareDeviceCalibrationState.OK;

        // A stale zero level (CalibrationTooOld) outranks a missing one (CalibrationNotFound). For
        // example, one plate without data plus one stale plate gives CalibrationTooOld.
        if (states.Any(x => x == HardwareDeviceCalibrationState.CalibrationTooOld))
            return HardwareDeviceCalibrationState.CalibrationTooOld;

        if (states.Any(x => x == HardwareDeviceCalibrationState.CalibrationNotFound))
            return HardwareDeviceCalibrationState.CalibrationNotFound;

        throw new NotImplementedException("Unhandled case.");
    }

    /// <summary>
    /// Same run as CalibrateAsync, reduced to its Success flag; a faulted or canceled task still
    /// throws here.
    /// </summary>
    public async Task<bool> TryCalibrateAsync(bool skipNotificationEvents = false, CancellationToken ct = default)
        => (await CalibrateAsync(skipNotificationEvents, ct).ConfigureAwait(false)).Success;

    /// <summary>
    /// Returns a task that completes with the run's result. The decision to join, queue or start is
    /// taken under the lock, so two concurrent callers cannot both see no run and start two.
    /// </summary>
    public Task<CalibrationResult> CalibrateAsync(bool skipNotificationEvents = false, CancellationToken ct = default)
    {
        Task? previousReleased;
        TaskCompletionSource<CalibrationResult> completion;
        TaskCompletionSource devicesReleased;

        lock (_calibrationRunLock)
        {
            var currentRun = _calibrationRun;
            // Joining needs the same skipNotificationEvents value, since that flag decides whether
            // events, prompts and the please-wait job happen; a silent run cannot serve a caller
            // who expects them.
            if (currentRun?.Completion is { IsCompleted: false }
                && currentRun.SkipNotificationEvents == skipNotificationEvents)
            {
                Log.Collect.Info("Calibration already in progress, joining the run in progress.");
                return WaitForRunAsync(currentRun.Completion, ct);
            }

            // A run in the other mode, or one whose devices are not yet released, is waited on
            // through its DevicesReleased task. For example, with a silent run in progress, a
            // non-silent call creates a new run that waits until the silent one releases the
            // devices.
            previousReleased = currentRun?.DevicesReleased is { IsCompleted: false } active ? active : null;

            // RunContinuationsAsynchronously keeps awaiting callers' continuations off the thread
            // that sets the result, so they do not run inline inside CompleteRunAsync.
            completion = new TaskCompletionSource<CalibrationResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            devicesReleased = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            // The slot is replaced before the work starts, so a later caller already sees this run
            // and joins it or queues behind it.
            _calibrationRun = new CalibrationRun(skipNotificationEvents, completion.Task, devicesReleased.Task);
        }

        if (previousReleased is not null)
            Log.Collect.Info("Calibration already in progress with another notification mode, queueing a new run after it.");

        // Not awaited. CompleteRunAsync routes every exception into completion and always sets
        // devicesReleased, so callers observe the outcome through completion.Task.
        _ = CompleteRunAsync(completion, devicesReleased, previousReleased, skipNotificationEvents, ct);
        return completion.Task;
    }

    private async Task CompleteRunAsync(TaskCompletionSource<CalibrationResult> completion,
        TaskCompletionSource devicesReleased, Task? previousReleased, bool skipNotificationEvents,
        CancellationToken ct)
    {
        try
        {
            CalibrationResult result;
            try
            {
                result = previousReleased is null
                    ? await RunCalibrationAsync(skipNotificationEvents, ct).ConfigureAwait(false)
                    : await RunAfterAsync(previousReleased, skipNotificationEvents, ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                completion.SetCanceled(ct);
                return;
            }
            catch (Exception e)
            {
                completion.SetException(e);
                return;
            }

            completion.SetResult(result);
        }
        finally
        {
            // This run releases the devices only after the previous run has, even when it ended
            // early, so DevicesReleased tasks complete in the order the runs were created.
            if (previousReleased is not null)
                await previousReleased.ConfigureAwait(false);

            devicesReleased.SetResult();
        }
    }

    /// <summary>
    /// Awaits another caller's calibration run without cancelling the shared run. ct is a bound on the wait,
    /// not a cancellation for the in-flight calibration started by a different caller.
    /// </summary>
    private static async Task<CalibrationResult> WaitForRunAsync(Task<CalibrationResult> run, CancellationToken ct)
    {
        try
        {
            return await run.WaitAsync(ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            Log.Collect.Warn("Calibration canceled while waiting for the run in progress.");
            return new CalibrationResult(CalibrationEndedResult.Canceled, new List<ICalibrationResult>());
        }
    }

    /// <summary>
    /// Waits for the previous run to release the devices, then calibrates. If ct is canceled during
    /// that wait, the caller gets a Canceled result and no calibration is started.
    /// </summary>
    private async Task<CalibrationResult> RunAfterAsync(Task previousReleased, bool skipNotificationEvents, CancellationToken ct)
    {
        try
        {
            await previousReleased.WaitAsync(ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            Log.Collect.Warn("Calibration canceled while waiting for the run in progress.");
            return new CalibrationResult(CalibrationEndedResult.Canceled, new List<ICalibrationResult>());
        }

        return await RunCalibrationAsync(skipNotificationEvents, ct).ConfigureAwait(false);
    }

    private async Task<CalibrationResult> RunCalibrationAsync(bool skipNotificationEvents, CancellationToken ct)
    {
        Log.Collect.Info($"Trying to calibrate");
        // The linked source is what the automatic and forced runs and the please-wait job receive;
        // cancelling either it or the caller's token stops the run. It is disposed when this
        // method returns.
        using var calibrationCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // DoCalibrateAsync turns expected failures into a result, so the code below also runs for
        // failed and canceled runs. The flag is passed on as silentAutoCalibration.
        CalibrationResult calibrationResult = await DoCalibrateAsync(calibrationCts, skipNotificationEvents);

        if (!skipNotificationEvents)
        {
            // Only a non-silent run can end in AutoFailedAndUserDeclined, because only a
            // non-silent run prompts the user.
            if (calibrationResult.Result == CalibrationEndedResult.AutoFailedAndUserDeclined)
            {
                Log.Collect.Warn("Stopping capture, since user declined a required sensor plate calibration.");
                _controlCaptureStateService?.StopCapture();
            }

            RaiseCalibrationEnded(calibrationResult.Result, calibrationResult.CalibrationResults);
            RaiseCalibrationChanged();
        }

        if (calibrationResult.Success)
            OnCalibrateSuccess(calibrationResult.CalibrationResults);
        else
            OnCalibrateFailed(calibrationResult.Result);

        return calibrationResult;
    }

    /// <summary>
    /// The timeout check comes first, so a LoadDetected exception whose results include
    /// FailedTimedOutWaitingForData is reported as TimedOutWaitingForData; exception types are
    /// checked only after that. Anything else maps to Error. The exception's results are passed
    /// through in every case.
    /// </summary>
    private static CalibrationResult GetCalibrationFailedResult(CalibrationFailedException e)
    {
        IReadOnlyList<ICalibrationResult> calibrationResults = e.Results;

        if (e.Results.Any(r => r.ResultType == ZeroSetResultType.FailedTimedOutWaitingForData))
        {
            Log.Collect.Warn("One or more devices timed out waiting for data.");
            return new CalibrationResult(CalibrationEndedResult.TimedOutWaitingForData, calibrationResults);
        }

        if (e is AutoAbortedLoadDetectedException)
        {
            Log.Collect.Warn("Load was still detected after the user confirmed the plate was empty.");
            return new CalibrationResult(CalibrationEndedResult.LoadDetected, calibrationResults);
        }

        if (e is TareResidualExceedsToleranceException)
        {
            Log.Collect.Warn("Hardware tare did not zero the plate.");
            return new CalibrationResult(CalibrationEndedResult.TareResidualExceedsTolerance, calibrationResults);
        }

        Log.Collect.Warn(e, "Failed to calibrate for unknown reason.");
        return new CalibrationResult(CalibrationEndedResult.Error, calibrationResults);
    }

    /// <summary>
    /// True when <paramref name="zeroLevelInfo"/> is at least as fresh as <see cref="Station.CalibrationConstants.FreshnessThreshold"/>.
    /// </summary>
    private static bool IsStoredZeroLevelRecent(IZeroLevelInfo zeroLevelInfo)
    {
        ArgumentNullException.ThrowIfNull(zeroLevelInfo);
        // The comparison is strict, so a zero level whose age equals the threshold counts as
        // stale; a LastEditedUtc in the future gives a negative age and counts as recent.
        return DateTime.UtcNow - zeroLevelInfo.LastEditedUtc
               < Station.CalibrationConstants.FreshnessThreshold;
    }

    private void AddToPleaseWaitJobQueue(CancellationTokenSource cts, Task calibrateTask)
    {
        // Without a please-wait model nothing is shown, and the task runs just the same.
        if (_pleaseWaitJobs is null)
            return;

        // The job gets the same cancellation source as the task, tying the job to the run it
        // displays.
        var calibratingJob = new PleaseWaitJob("Calibrating sensor plate",
            "Make sure nothing is on top of the sensor plate.", calibrateTask,
            null, cts);

        _pleaseWaitJobs.Add(calibratingJob);
    }

    /// <summary>
    /// A declined request returns AutoFailedAndUserDeclined with no results and starts no forced
    /// run. Exceptions from the forced run are not caught here; they reach the outer catches in
    /// DoCalibrateAsync.
    /// </summary>
    private async Task<CalibrationResult> AskUserThenRunForcedCalibrationAsync(
        CancellationTokenSource cts,
        ForcedCalibrationUserConsentType consentType)
    {
        Log.Collect.Debug("Silent calibration failed. Requires user consent to retry.");

        if (!await RequestApprovalToCalibrateAsync(consentType))
            return new CalibrationResult(CalibrationEndedResult.AutoFailedAndUserDeclined, Array.Empty<ICalibrationResult>());

        Task<CalibrationResult> forcedCalibrationTask = RunForcedCalibrationAsync(cts.Token);
        AddToPleaseWaitJobQueue(cts, forcedCalibrationTask);
        return await forcedCalibrationTask.ConfigureAwait(false);
    }

    /// <summary>
    /// The two inner catches handle aborts of the automatic run according to the mode. Exceptions
    /// thrown by the forced run started inside those handlers, and all other exceptions, fall to
    /// the outer catches, which turn each one into a result instead of rethrowing.
    /// </summary>
    private async Task<CalibrationResult> DoCalibrateAsync(CancellationTokenSource cts, bool silentAutoCalibration)
    {
        try
        {
            try
            {
                return await RunAutoCalibrationAsync(cts, silentAutoCalibration).ConfigureAwait(false);
            }
            catch (AutoAbortedUnableToDetectLoadException autoUnableEx)
            {
                // A silent run never prompts. It reports AutoFailedSilentlyOnUnableToDetectLoad so the consent
                // can be asked for when capture starts.
                if (silentAutoCalibration)
                {
                    Log.Collect.Info(
                        "Silent calibration skipped. Devices that need the user to confirm the plate is empty: [" +
                        string.Join(", ", autoUnableEx.DevicesNeedingConsent) +
                        "]. The user is asked when capture starts.");
                    return new CalibrationResult(CalibrationEndedResult.AutoFailedSilentlyOnUnableToDetectLoad,
                        autoUnableEx.Results);
                }

                return await AskUserThenRunForcedCalibrationAsync(cts, ForcedCalibrationUserConsentType.UnableToDetectLoad)
                    .ConfigureAwait(false);
            }
            catch (AutoAbortedLoadDetectedException autoLoadEx)
            {
                if (silentAutoCalibration)
                {
                    Log.Collect.Warn("Load was detected, failing silently.");
                    return new CalibrationResult(CalibrationEndedResult.LoadDetected, autoLoadEx.Results);
                }

                // The non-silent path reports LoadDetected before prompting. RunCalibrationAsync
                // later raises CalibrationEnded again with the final result, so subscribers get
                // two CalibrationEnded events for this run.
                RaiseCalibrationEnded(CalibrationEndedResult.LoadDetected);
                RaiseCalibrationChanged();

                return await AskUserThenRunForcedCalibrationAsync(cts, ForcedCalibrationUserConsentType.LoadDetected)
                    .ConfigureAwait(false);
            }
        }
        catch (CalibrationFailedException x)
        {
            return GetCalibrationFailedResult(x);
        }
        catch (OperationCanceledException)
        {
            Log.Collect.Warn("Calibration canceled.");
            return new CalibrationResult(CalibrationEndedResult.Canceled, new List<ICalibrationResult>());
        }
        catch (CalibrationCouldNotStartException e)
        {
            Log.Collect.Warn(e, "C.");
            return new CalibrationResult(CalibrationEndedResult.Error, new List<ICalibrationResult>());
        }
        catch (Exception e)
        {
            Log.Collect.Error(e, "Exception.");
            return new CalibrationResult(CalibrationEndedResult.Error, new List<ICalibrationResult>());
        }
    }

    private static HardwareDeviceCalibrationState GetCalibrationState(IHardwareDeviceCalibrate device)
    {
        // Disabled plates and plates set to Skip count as OK. They never hold back
        // the overall state.
        if (!device.IsEnabled)
        {
            return HardwareDeviceCalibrationState.OK;
        }

        if (device.ZeroLevelMethod == ZeroLevelMethod.Skip)
        {
            // ie Take no further action.
            return HardwareDeviceCalibrationState.OK;
        }

        // Stored data is read only for enabled plates that are not set to Skip.
        var zeroLevelInfo = device.TryGetStoredZeroLevel();
        if (zeroLevelInfo is null)
        {
            // ie, no data was found. Definitely calibrate.
            return HardwareDeviceCalibrationState.CalibrationNotFound;
        }

        if (!IsStoredZeroLevelRecent(zeroLevelInfo))
        {
            // ie no data was found within threshold. Suggest calibration.
            return HardwareDeviceCalibrationState.CalibrationTooOld;
        }

        return HardwareDeviceCalibrationState.OK;
    }

    private void OnCalibrateFailed(CalibrationEndedResult result)
    {
    }

    private void OnCalibrateSuccess(IReadOnlyCollection<ICalibrationResult> calibrationResults)
    {
    }

    /// <summary>
    /// Raised after a finished non-silent run, after ClearCalibration, and before a load-detected
    /// prompt.
    /// </summary>
    private void RaiseCalibrationChanged()
    {
        CalibrationChanged?.Invoke();
    }

    /// <summary>
    /// The handler is copied to a local first, so an unsubscribe on another thread between the null
    /// check and the call cannot leave a null delegate. An exception from a handler is logged and
    /// does not reach the calibration flow.
    /// </summary>
    private void RaiseCalibrationEnded(CalibrationEndedResult result,
        IReadOnlyList<ICalibrationResult>? results = null)
    {
        Log.Collect.Debug($"Raising event CalibrationEnded [result: {result}].");

        CalibrationEndedEventHandler? eventHandler = this.CalibrationEnded;
        if (eventHandler is null)
        {
            Log.Collect.Warn("No event handlers.");
            return;
        }

        try
        {
            eventHandler(new CalibrationEndedEventArgs(result, results));
        }
        catch (Exception e)
        {
            Log.Collect.Error(e, "Error in event handlers.");
        }
    }

    /// <summary>
    /// Subscribers deny by adding entries to the shared results list; the request counts as
    /// approved only when the list is still empty after the handler's task completes. With no
    /// subscribers the request is approved by default, so the forced run goes ahead without asking
    /// anyone.
    /// </summary>
    private async Task<bool> RequestApprovalToCalibrateAsync(ForcedCalibrationUserConsentType consentType)
    {
        Log.Collect.Info("Requesting approval from user to calibrate.");

        if (RequestsToCalibrate is null || RequestsToCalibrate.GetInvocationList().Length == 0)
        {
            Log.Collect.Warn("No event handlers registered for RequestsToCalibrate event. Approving the request by default.");
            return true;
        }

        List<ForcePlateDeviceInterfaces.RequestToCalibrateDenied> results = new List<ForcePlateDeviceInterfaces.RequestToCalibrateDenied>();
        RequestsToCalibrateEventHandler? eventHandler = this.RequestsToCalibrate;

        if (eventHandler is not null)
            await eventHandler(new RequestsToCalibrateEventHandlerArgs(results, consentType));

        bool isApproved = results.Count == 0;
        if (isApproved)
            Log.Collect.Info("Request to calibrate approved by user.");
        else
            Log.Collect.Warn("Request to calibrated denied by user.");

        return isApproved;
    }

    private async Task<CalibrationResult> RunAutoCalibrationAsync(CancellationTokenSource cts, bool skipNotificationEvents)
    {
        // The automatic mode passes false here; RunForcedCalibrationAsync passes true.
        Task<CalibrateZeroLevelResult> calibrateTask = _calibrationTaskFactory.Object.CalibrateZeroLevelAsync(false, cts.Token);
        if (!skipNotificationEvents)
        {
            AddToPleaseWaitJobQueue(cts, calibrateTask);
        }

        CalibrateZeroLevelResult calibrateZeroLevelResult = await calibrateTask.ConfigureAwait(false);

        IReadOnlyList<ICalibrationResult> calibrationResults = calibrateZeroLevelResult.Results;
        // All is also true on an empty list, so a run that returns no results is reported as
        // Skipped. Any other mix is reported as Success. This method maps no failure itself; only
        // an exception from the task leaves the run unsuccessful.
        if (calibrationResults.All(r => r.ResultType == ZeroSetResultType.Skipped))
        {
            Log.Collect.Info("Calibration skipped.");
            return new CalibrationResult(CalibrationEndedResult.Skipped, calibrateZeroLevelResult.Results);
        }

        Log.Collect.Info("Calibrated successfully.");
        return new CalibrationResult(CalibrationEndedResult.Success, calibrateZeroLevelResult.Results);
    }

    private async Task<CalibrationResult> RunForcedCalibrationAsync(CancellationToken ct = default)
    {
        Log.Collect.Info("User approved. Running forced calibration assuming no load.");
        CalibrateZeroLevelResult calibrateResults = await _calibrationTaskFactory.Object.CalibrateZeroLevelAsync(true, ct)
            .ConfigureAwait(false);
        Log.Collect.Info("Forced calibration was successful.");

        return new CalibrationResult(CalibrationEndedResult.Success, calibrateResults.Results);
    }

    /// <summary>
    /// True only for a force plate device whose version has a force plate section.
    /// </summary>
    private static bool CheckForcePlate(IDataDeviceModel device, ISensorPlateVersion version)
    {
        return device is ForcePlateDeviceInterfaces.IForcePlateDevice &&
               version.ForcePlate is not null;
    }

    /// <summary>
    /// True only for a pressure pad device whose version has a pressure pad section.
    /// </summary>
    private static bool CheckPressurePad(IDataDeviceModel device, ISensorPlateVersion version)
    {
        return device is PressurePadDeviceInterfaces.IPressurePadDevice &&
               version.PressurePad is not null;
    }

    /// <summary>
    /// Holds one run's notification mode, the task callers await for its result, and the task that
    /// completes once the run has released the devices.
    /// </summary>
    private sealed record CalibrationRun(bool SkipNotificationEvents, Task<CalibrationResult> Completion, Task DevicesReleased);
}
