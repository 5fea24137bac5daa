/*
 * Wraps a data device for display by turning its connection, enabled and calibration changes into
 * read-only properties that raise change notifications on the main-thread scheduler. Force plates
 * get a calibration model, which feeds the calibration state and the calibrate permission. Every
 * other device falls back to a single fixed Undefined state and a single false. Each stream logs
 * its errors and then stops, so its property keeps its last value. Derived classes supply the
 * device status and may set the name. Dispose releases the properties, the disposable group and
 * the calibration model once.
 */
#nullable enable

using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Collect;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Interaction.Enums;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Hardware;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using MotionCatalyst.Logging;

using Loc = TelnoRen.Model.Interfaces.Platform.Loc;
using TelnoRen.Utilities;
using ReactiveUI;

namespace TelnoRen.ViewModel;

public abstract class HardwareDeviceVM : ReactiveObject, IHardwareDeviceVM
{
    private readonly ISensorPlateDiagnosticBusinessLogic _diagnostics;
    private ICommand? _diagnosticsCommand;
    private bool _isDisposed;
    private string? _name;


	private readonly DisposableGroup _cds = new();
    private readonly IDataDeviceModel _dataDevice;
    private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _isConnectedProp;
    private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _isEnabledProp;
    private readonly ReactiveUI.ObservableAsPropertyHelper<string> _calibrationTextProp;
    private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _canCalibrate;
    /// <summary>
    /// Null unless the device is a force plate; every calibration-based property checks for null
    /// before using it.
    /// </summary>
    private readonly HardwareDeviceCalibrationModel? _hardwareDeviceCalibrationModel;
    private readonly ReactiveUI.ObservableAsPropertyHelper<ThreeState> _isCalibratedProp;
    /// <summary>
    /// Fixed at construction: true only for a pressure pad whose identifier the diagnostics logic
    /// reports as supported.
    /// </summary>
    private readonly bool _enableSensorEdgeDiagnostic;
    private readonly ReactiveUI.ObservableAsPropertyHelper<string[]> _errorMessagesProp;
    private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _hasErrorProp;

    protected HardwareDeviceVM(
        IDataDeviceModel dataDevice, 
        IControlCaptureStateService controlCaptureStateService, 
        IPleaseWaitModel pleaseWaitModel, 
        ISensorPlateDiagnosticBusinessLogic diagnostics,
        string? name = default!)
    {
        _dataDevice = dataDevice;
        // Only the diagnostics argument is checked here; the data device is used directly.
        _diagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));
        DataDevice = dataDevice;
        // A null name falls back to the device's type name.
        Name = name ?? dataDevice.DeviceTypeName;
                
		if (dataDevice is IForcePlateDevice forcePlateDevice)
		{
            this._hardwareDeviceCalibrationModel = new HardwareDeviceCalibrationModel(forcePlateDevice, controlCaptureStateService, pleaseWaitModel );
        }


        // Observe updates to device properties
        _isConnectedProp = _dataDevice
            .WhenAnyValue(v => v.IsConnected)
            .Catch((Exception e) =>
            {
                // Catch logs the error and swaps in an empty sequence, so this stream ends and
                // IsConnected keeps its last value; the other property streams below follow the
                // same pattern.
                Log.VM.Error(e, "Error when determining whether the hardware device is connected or not");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, vm => vm.IsConnected, scheduler: RxSchedulers.MainThreadScheduler);

        _isEnabledProp = _dataDevice
            .WhenAnyValue(v => v.IsEnabled)
            .Catch((Exception e) =>
            {
                Log.VM.Error(e, "Error when determining whether the hardware device is enabled or not");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, vm => vm.IsEnabled, scheduler: RxSchedulers.MainThreadScheduler);

        // Observe calibration state and effects
		var calibrationState =
            this._hardwareDeviceCalibrationModel?.CalibrationState 
            ?? Observable.Return(HardwareDeviceCalibrationState.Undefined).CastToNonBlocking();
        // Maps the state to a three-way result. OK gives Success, Undefined or CalibrationTooOld
        // gives Failure, and any other state, such as NotCalibrated, gives Warning. A device that
        // is not a force plate emits only Undefined, so it shows Failure.
        this._isCalibratedProp = calibrationState
            .Select(s => s switch
                    {
                        HardwareDeviceCalibrationState.OK => ThreeState.Success,
                        HardwareDeviceCalibrationState.Undefined or
                        HardwareDeviceCalibrationState.CalibrationTooOld => ThreeState.Failure,
                        _ => ThreeState.Warning
                    }
                )
            .Catch((Exception e) =>
            {
                Log.VM.Error(e, "Error when determining whether the hardware device is calibrated or not");
                return Observable.Empty<ThreeState>();
            })
            .ToProperty(this, vm => vm.IsCalibrated, scheduler: RxSchedulers.MainThreadScheduler);
        
		// A state with no entry in GetCalibrationText throws inside Select; Catch then ends the
		// stream and the text stays as it was.
		this._calibrationTextProp = calibrationState
			.Select(GetCalibrationText)
            .Catch((Exception e) =>
            {
                Log.VM.Error(e, "Error when determining the 'is calibrated' text");
                return Observable.Empty<string>();
            })
            .ToProperty(this, v => v.IsCalibratedText, scheduler: RxSchedulers.MainThreadScheduler);

        var canCalibrateObs = this._hardwareDeviceCalibrationModel?.CanCalibrate ?? Observable.Return(false).CastToNonBlocking();
        // The validation runs again each time the model emits, and only when the model reports
        // true. A device without the model always yields false.
        this._canCalibrate = canCalibrateObs            
            .Select(canCalibrate => canCalibrate && SensorPlateSelectionBusinessLogic.ValidateSinglePlateForCalibration(this._dataDevice))
            .Catch((Exception e) =>
            {
                Log.VM.Error(e, "Error when determining whether the hardware device can be calibrated or not");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, vm => vm.CanCalibrate, scheduler: RxSchedulers.MainThreadScheduler);

        if (this.DataDevice is IPressurePadDevice pressurePadHardware)
        {
            _enableSensorEdgeDiagnostic = _diagnostics.IsSensorPlateSupported(pressurePadHardware.Identifier);
        }
        else
        {
            _enableSensorEdgeDiagnostic = false;
        }

        // Only NotCalibrated and CalibrationTooOld produce a message, one each. Undefined and OK
        // give an empty array, so a device that is not a force plate never shows an error.
        var obsErrorMessages = calibrationState
            .Select((v)
                    => v switch
                       {
                           HardwareDeviceCalibrationState.NotCalibrated =>
                               new[] { "Not calibrated. Click 'Calibrate' and follow instructions." },
                           HardwareDeviceCalibrationState.CalibrationTooOld =>
                               new[] { "The calibration is too old. Click 'Calibrate' and follow instructions." },
                           _ => Array.Empty<string>()
                       })
            .Catch((Exception e) =>
            {
                Log.VM.Error(e, "Error when determining error messages");
                return Observable.Empty<string[]>();
            });

        // ErrorMessages and HasError each subscribe to this sequence on their own, so the state
        // mapping runs once for each of them.
        this._errorMessagesProp = obsErrorMessages
            .ToProperty(this, vm => vm.ErrorMessages, scheduler: RxSchedulers.MainThreadScheduler);

        this._hasErrorProp = obsErrorMessages
            .Select(v => v.Length > 0)
            .Catch((Exception e) =>
            {
                Log.VM.Error(e, "Error when determining whether there are any error messages or not");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, vm => vm.HasError, scheduler: RxSchedulers.MainThreadScheduler);
    }

    public bool CanConfigureSensorPlate => true;
    /// <summary>
    /// Created on first access and then reused. For a device that is not a pressure pad, the cast
    /// passes null to the diagnostics call.
    /// </summary>
    public ICommand DiagnosticsCommand => _diagnosticsCommand ??= ReactiveCommand.Create(() =>
    {
        _diagnostics.Diagnostics(this._dataDevice as IPressurePadDevice);
    });
    public bool EnableSensorEdgeDiagnostics => _enableSensorEdgeDiagnostic;
    public string[] ErrorMessages => _errorMessagesProp.Value;
    public bool HasError => _hasErrorProp.Value;
    public ThreeState IsCalibrated => _isCalibratedProp.Value;
    public string? IsCalibratedText => _calibrationTextProp.Value;



    private static string? GetCalibrationText(HardwareDeviceCalibrationState calibrationState)
    {
        // Undefined maps to an empty string rather than a localized one, and any state not listed
        // throws.
        var r = calibrationState switch
            {
                HardwareDeviceCalibrationState.Undefined => string.Empty,
                HardwareDeviceCalibrationState.OK => Loc.Service.GetString("Calibration.Status.OK"),
                HardwareDeviceCalibrationState.NotCalibrated => Loc.Service.GetString("Calibration.Status.NotCalibrated"),
                HardwareDeviceCalibrationState.CalibrationTooOld => Loc.Service.GetString("Calibration.Status.TooOld"),
                _ => throw new NotImplementedException("SensorPlateCalibrationState: " + calibrationState)
            };
        return r;
    }

    public bool IsConnected => _isConnectedProp.Value;
    /// <summary>
    /// Derived from IsConnected but raises no change notification of its own.
    /// </summary>
    public string? IsConnectedText => IsConnected ? "Connected" : "Not connected";

    /// <summary>
    /// The setter writes straight to the device; the getter changes only once the device reports
    /// the new value through the observed stream.
    /// </summary>
    public bool IsEnabled
    {
        get => _isEnabledProp.Value;
        set => _dataDevice.IsEnabled = value;
    }

    public string? Name
    {
        get => _name;
        // Raises a change notification only when the value actually differs.
        protected set => this.RaiseAndSetIfChanged(ref _name, value);
	}




    public bool CanCalibrate => _canCalibrate.Value;
    public IDataDeviceModel DataDevice { get; }

    public abstract IHardwareDeviceStatusVM DeviceStatus { get; }

    /// <summary>
    /// Virtual so derived classes can release their own resources, but overrides need to call this
    /// one to free the property helpers.
    /// </summary>
    public virtual void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // If any disposal throws, the remaining items in this block are skipped, but the finally
        // block still marks the object disposed.
        try
        {
            _hasErrorProp.Dispose();
            _errorMessagesProp.Dispose();
            _calibrationTextProp.Dispose();
            _isCalibratedProp.Dispose();

            _cds.Dispose();
            _isEnabledProp.Dispose();
            _isConnectedProp.Dispose();
            _canCalibrate.Dispose();

            _hardwareDeviceCalibrationModel?.Dispose();
        }
        finally
        {
            // Set in finally so that a repeat call returns early even after a failed disposal.
            _isDisposed = true;
        }
	}
}
