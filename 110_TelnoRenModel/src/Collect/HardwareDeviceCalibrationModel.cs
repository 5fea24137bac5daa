/*
 * Wraps a HardwareDeviceCalibration for one calibratable device. It forwards the helper's
 * calibration events to this model's own events and publishes the device's calibration state as
 * non-blocking observables. The state lives in a BehaviorSubject that is recomputed from the
 * device whenever its cleared flag or revision changes, and again after every CalibrateAsync call.
 * CalibrateAsync runs the calibration, may stop capture, raises CalibrationEnded and
 * CalibrationChanged itself and then refreshes the state. Dispose detaches the events, cancels the
 * device subscription and waits for its callbacks before disposing the subject.
 */
using System.Reactive.Subjects;
using MelraLin.Collect.Core.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Threads;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace TelnoRen.Model.Collect;

public sealed class HardwareDeviceCalibrationModel : IHardwareDeviceCalibrationModel
{
    private readonly HardwareDeviceCalibration _hardwareDeviceCalibration;
    private readonly IHardwareDeviceCalibrate _device;
    private readonly CancellationTokenSource _cancellationToken = new CancellationTokenSource();
    private readonly DisposeSynchronizer _disposeSynchronizer = new DisposeSynchronizer();
    private readonly IControlCaptureStateService _controlCaptureStateService;
    /// <summary>
    /// Seeded with the device's current state, so new subscribers get a value at once;
    /// CalibrationState and IsCalibrationOk both derive from it.
    /// </summary>
    private readonly BehaviorSubject<HardwareDeviceCalibrationState> _calibrationState;
    private readonly IObservable<bool> _isCalibrationOk;
    private bool _isDisposed;

    public HardwareDeviceCalibrationModel(
        IHardwareDeviceCalibrate hardwareDevice,
        IControlCaptureStateService controlCaptureStateService,
        IPleaseWaitModel pleaseWaitModel)
    {
        _device = hardwareDevice ?? throw new ArgumentNullException(nameof(hardwareDevice));
        _controlCaptureStateService = controlCaptureStateService ?? throw new ArgumentNullException(nameof(controlCaptureStateService));
        // GetDeviceType is handed over as a delegate and is not called here.
        _hardwareDeviceCalibration = new HardwareDeviceCalibration(pleaseWaitModel, _device.CalibrationTaskFactory, GetDeviceType);
        _hardwareDeviceCalibration.CalibrationEnded += RaiseCalibrationEnded;
        _hardwareDeviceCalibration.CalibrationChanged += RaiseCalibrationChanged;
        _hardwareDeviceCalibration.RequestsToCalibrate += RaiseRequestsToCalibrate;

        var calState = HardwareDeviceCalibration.GetCalibrationState(_device);
        _calibrationState = new BehaviorSubject<HardwareDeviceCalibrationState>(calState);
        // Emits true only while the state equals Ok; every other state yields false.
        _isCalibrationOk = _calibrationState.Select(v => v == HardwareDeviceCalibrationState.Ok);
        // A single true value, so calibration is always reported as possible.
        CanCalibrate = Observable.Return(true).CastToNonBlocking();


        // Registers the subscription below with the dispose synchronizer, so Dispose can wait for
        // a running recompute to finish before the subject is disposed.
        _disposeSynchronizer.Add(out var calibrationStateSyncId, "Recompute calibration state");
        // WhenAnyValue also emits the current values at subscription, so the state is recomputed
        // once right away and then on every change of either property; the token lets Dispose end
        // the chain.
        _device.WhenAnyValue(v => v.CalibrationIsCleared, v => v.CalibrationRevision)
            .Subscribe(_ => _calibrationState.OnNext(HardwareDeviceCalibration.GetCalibrationState(_device)),
                _disposeSynchronizer, calibrationStateSyncId, _cancellationToken.Token);
    }

    /// <inheritdoc/>
    public event Action CalibrationChanged;

    /// <inheritdoc/>
    public event CalibrationEndedEventHandler CalibrationEnded;

    /// <inheritdoc/>
    public event RequestsToCalibrateEventHandler RequestsToCalibrate;

    /// <inheritdoc/>
    public INonBlockingObservable<HardwareDeviceCalibrationState> CalibrationState => _calibrationState.CastToNonBlocking();

    /// <inheritdoc/>
    public INonBlockingObservable<bool> CanCalibrate { get; }

    /// <inheritdoc/>
    public INonBlockingObservable<bool> IsCalibrationOk => _isCalibrationOk.CastToNonBlocking();

    public async Task<bool> TryCalibrateAsync(bool skipNotificationEvents = false,
        CancellationToken ct = default)
    {
        var result = await CalibrateAsync(skipNotificationEvents, ct);
        return result.Success;
    }

    public async Task<CalibrationResult> CalibrateAsync(bool skipNotificationEvents = false,
        CancellationToken ct = default)
    {
        Log.Collect.Info($"Trying to calibrate");
        // A linked source lets the calibration helper cancel its own run while still honouring
        // cancellation of the caller's token; it is disposed when the method exits.
        using var calibrationCts = CancellationTokenSource.CreateLinkedTokenSource(ct);

        try
        {
            var result = await _hardwareDeviceCalibration.DoCalibrateAsync(calibrationCts, skipNotificationEvents);
            // With skipNotificationEvents set, capture is not stopped and no events are raised;
            // the success handling and the state refresh below still happen.
            if (!skipNotificationEvents)
            {
                if (result.Result == CalibrationEndedResult.RecalibrationFailed)
                {
                    Log.Collect.Warn("Stopping capture, since user declined a required sensor plate calibration.");
                    // Only the RecalibrationFailed outcome stops capture; other failures just
                    // raise the events.
                    _controlCaptureStateService.StopCapture();
                }

                RaiseCalibrationEnded(result.Result, result.CalibrationResults);
                RaiseCalibrationChanged();
            }

            if (result.Success)
            {
                OnCalibrateSuccess(result.CalibrationResults);
            }
            else
            {
                OnCalibrateFailed(result.Result);
            }

            return result;
        }
        finally
        {
            if (!_calibrationState.IsDisposed)
            {
                // Runs on success, failure, exception and cancellation alike, so observers see the
                // device's state after every attempt; the IsDisposed check skips it once Dispose
                // has disposed the subject.
                _calibrationState.OnNext(HardwareDeviceCalibration.GetCalibrationState(_device));
            }
        }
    }

    private void OnCalibrateFailed(CalibrationEndedResult result)
    {
    }

    private void OnCalibrateSuccess(IReadOnlyCollection<ICalibrationResult> calibrationResults)
    {
    }

    private void RaiseCalibrationChanged()
    {
        CalibrationChanged?.Invoke();
    }

    private Task RaiseRequestsToCalibrate(RequestsToCalibrateEventHandlerArgs args)
    {
        // Returns a completed task when no handler is attached, so the helper can always await the
        // result; with several handlers only the last handler's task is returned.
        return RequestsToCalibrate?.Invoke(args) ?? Task.CompletedTask;
    }

    /// <summary>
    /// Matches the helper's CalibrationEnded signature, which carries no per-device results, so
    /// null is passed on.
    /// </summary>
    private void RaiseCalibrationEnded(CalibrationEndedResult result) => RaiseCalibrationEnded(result, null);

    private void RaiseCalibrationEnded(CalibrationEndedResult result,
        IReadOnlyList<ICalibrationResult>? results)
    {
        Log.Collect.Debug($"Raising event CalibrationEnded [result: {result}].");
        // Copying the delegate to a local keeps a concurrent unsubscribe from making it null
        // between the check and the call.
        var subscribers = CalibrationEnded;
        if (subscribers == null)
        {
            Log.Collect.Warn($"No event handlers.");
            return;
        }

        try
        {
            subscribers(new CalibrationEndedEventArgs(result, results));
        }
        catch (Exception ex)
        {
            // Handler exceptions are logged and swallowed, so a failing subscriber cannot abort
            // CalibrateAsync or the helper that raised the event.
            Log.Collect.Error(ex, $"Error in event handlers.");
        }
    }

    private string GetDeviceType()
    {
        switch (_device)
        {
            case MelraLin.Collect.Core.ForcePlate.IForcePlateDevice _:
                return "force plate";
            case MelraLin.Collect.Core.PressurePad.IPressurePadDevice _:
                return "pressure pad";
        }

        // Any device that is neither a force plate nor a pressure pad gets an empty string.
        return string.Empty;
    }

    public void Dispose()
    {
        // Repeated calls return here.
        if (_isDisposed)
        {
            return;
        }

        try
        {
            // Detaching first stops the helper from calling back into this object while it is
            // being torn down.
            _hardwareDeviceCalibration.CalibrationEnded -= RaiseCalibrationEnded;
            _hardwareDeviceCalibration.CalibrationChanged -= RaiseCalibrationChanged;
            _hardwareDeviceCalibration.RequestsToCalibrate -= RaiseRequestsToCalibrate;

            _cancellationToken.Cancel();

            // Waits for the registered recompute callback to finish, so it cannot call OnNext on
            // the subject disposed below; a false result is only logged, and disposal continues.
            var success = _disposeSynchronizer.Wait(null);
            if (!success)
            {
                Log.VM.Warn($"Timed out while waiting for RX chains to finish:\n{_disposeSynchronizer.GetErrorDescriptions()}");
            }

            _cancellationToken.Dispose();
            _disposeSynchronizer.Dispose();
            _calibrationState.Dispose();
        }
        finally
        {
            // Set even if a step above throws, so a failed disposal is not attempted again.
            _isDisposed = true;
        }
    }
}
