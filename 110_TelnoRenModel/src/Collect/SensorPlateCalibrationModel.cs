/*
 * Exposes calibration of one sensor plate device as observable state plus events.
 * TryCalibrateAsync hands the calibration run to SensorPlateCalibration, then raises the ended and
 * changed events unless told to skip them. Afterwards it republishes the device's calibration
 * state, even when the run throws. The state subject is also refreshed whenever the device reports
 * its calibration as cleared. IsCalibrationOk is derived from that same subject, so the two views
 * always change together.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Services.Logging;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;

namespace TelnoRen.Model.Collect
{
  public class SensorPlateCalibrationModel : ReactiveObject, IDeviceCalibrationModel, IDisposable
  {
    /// <summary>
    /// This object runs the calibration itself and receives this model's event raisers and
    /// device-type lookup as callbacks.
    /// </summary>
    private readonly SensorPlateCalibration _sensorPlateCalibration;
    private readonly IHardwareDeviceCalibrate _device;
    private readonly IControlCaptureStateService _controlCaptureStateService;
    /// <summary>
    /// Holds the current state and replays it to each new subscriber; its first value is read from
    /// the device during construction.
    /// </summary>
    private readonly BehaviorSubject<HardwareDeviceCalibrationState> _calibrationState;
    private readonly IObservable<bool> _isCalibrationOk;
    private readonly CompositeDisposable _cds;

    public event Action CalibrationChanged;
    public event CalibrationEndedEventHandler CalibrationEnded;


    public SensorPlateCalibrationModel(IHardwareDeviceCalibrate hardwareDevice,
      HardwareSettings hwSettings, IControlCaptureStateService controlCaptureStateService,
      IPleaseWaitModel pleaseWaitModel
    )
    {
      if (hardwareDevice == null) throw new ArgumentNullException("hardwareDevice");
      if (hwSettings == null) throw new ArgumentNullException("hwSettings");
      if (controlCaptureStateService == null) throw new ArgumentNullException("controlCaptureStateService");

      var sensorPlateVersion = SensorPlateVersions.GetFromVersionNumber(hwSettings.SensorPlateVersion);
      // The configured version number must describe at least a force plate or a pressure pad,
      // otherwise construction fails.
      if (sensorPlateVersion.ForcePlate == null && sensorPlateVersion.PressurePad == null)
        throw new ArgumentNullException("hwSettings",
          "SensorPlateVersion does not contain either a ForcePlate nor a PressurePad");

      _device = hardwareDevice;
      _controlCaptureStateService = controlCaptureStateService;

      _sensorPlateCalibration = new SensorPlateCalibration(
        pleaseWaitModel,
        _device.CalibrationTaskFactory,
        RaiseCalibrationEnded,
        RaiseCalibrationChanged,
        GetDeviceType);

      // initial calibration state
      var state = SensorPlateCalibration.GetCalibrationState(_device);

      _calibrationState = new BehaviorSubject<HardwareDeviceCalibrationState>(state);
      _isCalibrationOk = _calibrationState.Select(v => v == HardwareDeviceCalibrationState.Ready);

      // Calibration is always offered, since this stream only ever emits true.
      CanCalibrate = Observable.Return(true).CastToNonBlocking();

      _cds = new CompositeDisposable();
      // Only a change of CalibrationIsCleared to true triggers a refresh, not a change back to
      // false; the subscription lasts until Dispose.
      _cds.Add(_device.WhenAnyValue(v => v.CalibrationIsCleared)
        .Where(v => v)
        .Subscribe(c => _calibrationState.OnNext(SensorPlateCalibration.GetCalibrationState(_device))));
    }

    public INonBlockingObservable<HardwareDeviceCalibrationState> CalibrationState
    {
      get { return _calibrationState.CastToNonBlocking(); }
    }

    public INonBlockingObservable<bool> CanCalibrate { get; }

    public INonBlockingObservable<bool> IsCalibrationOk
    {
      get { return _isCalibrationOk.CastToNonBlocking(); }
    }

    public async Task<bool> TryCalibrateAsync(bool skipNotificationEvents = false, CancellationToken ct = default(CancellationToken))
    {
      Log.Collect.Info($"SensorPlateCalibrationModel.TryCalibrateAsync(): Trying to calibrate");
      // The linked source lets the calibration cancel its own run without touching the caller's
      // token, while cancellation by the caller still reaches it.
      using (var calibrationCts = CancellationTokenSource.CreateLinkedTokenSource(ct))
      {
        try
        {
          var calibrationResult =
            await _sensorPlateCalibration.DoCalibrateAsync(calibrationCts, skipNotificationEvents);

          // With skipNotificationEvents set, neither event is raised here and a declined
          // calibration does not stop capture.
          if (!skipNotificationEvents)
          {
            // StopCapture is called before the ended event's handlers run.
            if (calibrationResult.Result == CalibrationEndedResult.UserDeclined)
            {
              Log.Collect.Warn("SensorPlateCalibrationModel.TryCalibrateAsync(): Stopping capture, since user declined a required sensor plate calibration.");
              _controlCaptureStateService.StopCapture();
            }
            RaiseCalibrationEnded(calibrationResult.Result);
            RaiseCalibrationChanged();
          }

          if (calibrationResult.Success)
          {
            OnCalibrateSuccess(calibrationResult.CalibrationResults);
          }
          else
          {
            OnCalibrateFailed(calibrationResult.Result);
          }

          return calibrationResult.Success;
        }
        finally
        {
          // This runs even when calibration throws or is cancelled, so subscribers see the
          // device's actual state after every attempt.
          _calibrationState.OnNext(SensorPlateCalibration.GetCalibrationState(_device));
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

    /// <summary>
    /// Logs and returns when there are no subscribers; exceptions thrown by handlers are logged and
    /// not rethrown, so a failing handler cannot fail the calibration call.
    /// </summary>
    private void RaiseCalibrationEnded(CalibrationEndedResult result)
    {
      Log.Collect.Debug($"{nameof(SensorPlateCalibrationModel)}.{nameof(RaiseCalibrationEnded)}(): Raising event CalibrationEnded [result: {result}].");
      var handler = CalibrationEnded;
      if (handler == null)
      {
        Log.Collect.Warn($"{nameof(SensorPlateCalibrationModel)}.{nameof(RaiseCalibrationEnded)}(): No event handlers.");
        return;
      }

      try
      {
        handler(new CalibrationEndedEventArgs(result));
      }
      catch (Exception ex)
      {
        Log.Collect.Error(ex,
          $"{nameof(SensorPlateCalibrationModel)}.{nameof(RaiseCalibrationEnded)}(): Error in event handlers.");
      }
    }

    /// <summary>
    /// Gives a readable device kind to SensorPlateCalibration, or an empty string for null or any
    /// other device type; a device implementing both interfaces reports as a force plate because
    /// that case is checked first.
    /// </summary>
    private string GetDeviceType()
    {
      var device = _device;
      switch (device)
      {
        case null:
          break;
        case MelraLin.Collect.Core.ForcePlate.IForcePlateDevice _:
          return "force plate";
        case MelraLin.Collect.Core.PressurePad.IPressurePadDevice _:
          return "pressure pad";
      }

      return string.Empty;
    }

    public void Dispose()
    {
      // The cleared-calibration subscription is stopped before the subject it writes to is
      // disposed.
      _cds.Dispose();
      _calibrationState.Dispose();
    }
  }
}
