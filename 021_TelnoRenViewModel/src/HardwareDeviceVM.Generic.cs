/*
 * Wraps one data device model in a view model that exposes its connection, enable and calibration
 * state as reactive properties, plus commands to calibrate, configure and run diagnostics. The
 * constructor branches on DeviceType. Composite devices first subscribe to the pressure pad list,
 * and native force plates to the force plate list, for items with a matching Identifier, and each
 * builds a calibration model. Both then fall through into the shared pressure pad path, which
 * builds the calibration model if it is still missing and wires the property helpers. Calibration
 * state feeds IsCalibrated, its text and ErrorMessages. CreateCompositeDevice pairs this device,
 * taken as a pressure pad, with another view model's force plate.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.WPF.Enums;
using MelraLin.WpfFramework.VM;
using JetBrains.Annotations;
using ReactiveUI;
using TelnoRen.Model.Collect;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Menu;

namespace TelnoRen.ViewModel
{
    /// <summary>
    /// Wrapper to model data device
    /// </summary>
    public class HardwareDeviceVM<T> : HardwareDeviceVmBase, ICompositeHardwareDeviceVmFactory
    {
        /// <summary>
        /// Holds the device-list and calibration-state subscriptions; the
        /// ObservableAsPropertyHelper fields are disposed one by one in Dispose.
        /// </summary>
        private readonly CompositeDisposable _cds = new CompositeDisposable();

        private readonly CalibrationInput _calibrationInput;

        private readonly ObservableAsPropertyHelper<string> _calibrationTextProp;

        private readonly ObservableAsPropertyHelper<bool> _canCalibrate;

        private readonly IForcePlateDevicesModel _forcePlateDevicesModel;

        private readonly ObservableAsPropertyHelper<ThreeState> _isCalibratedProp;

        private readonly ObservableAsPropertyHelper<bool> _isConnectedProp;

        private readonly ObservableAsPropertyHelper<bool> _isEnabledProp;

        private readonly SensorPlateCalibrationModel _sensorPlateCalibrationModel;

        /// <summary>
        /// Opens the sensor plate configuration dialog for the given devices; it is passed on
        /// unchanged to composite view models.
        /// </summary>
        private readonly Action<IDataDeviceModel[]> _showSensorplateConfigurationDialogAction;

        private readonly IScheduler _scheduler;

        private readonly ISensorPlateVersionSelectorVM _selectedSensorPlate;

        private ICommand _calibrateCommand;

        private DelegateCommand _configureSensorPlateCommand;

        /// <summary>
        /// Replaced by SetChangedDevice whenever a device with a matching Identifier is added to or
        /// removed from the watched list, raising change notification each time.
        /// </summary>
        [NotNull]
        private IDataDeviceModel _dataDevice;

        private ICommand _diagnosticsCommand;

        private bool _isDisposed;

        private string _name;

        /// <summary>
        /// Initializes a new instance of the <see cref="HardwareDeviceVM{T}"/> class.
        /// </summary>
        /// <param name="dataDevice">Interface for either Force plate or PressurePad</param>
        /// <param name="identifier">Device ID</param>
        /// <param name="settings">Settings</param>
        /// <param name="pressurePadDevicesModel">List of PressurePad Devices</param>
        /// <param name="forcePlateDevicesModel">List of ForcePlate Devices</param>
        /// <param name="calibrationInput">Input model for calibration</param>
        /// <param name="selectedSensorPlate">Selected sensor plate version</param>
        public HardwareDeviceVM(
            [NotNull] IDataDeviceModel dataDevice,
            [NotNull] T identifier,
            [NotNull] ISettingsModel settings,
            [NotNull] IPressurePadDevicesModel pressurePadDevicesModel,
            [NotNull] IForcePlateDevicesModel forcePlateDevicesModel,
            [NotNull] IApplicationModel applicationModel,
            [NotNull] Action<IDataDeviceModel[]> showSensorplateConfigurationDialogAction,
            [NotNull] IScheduler scheduler,
            [NotNull] CalibrationInput calibrationInput,
            [NotNull] ISensorPlateVersionSelectorVM selectedSensorPlate)
            : base(applicationModel, settings, pressurePadDevicesModel)
        {
            this.DataDevice = dataDevice;
            this._showSensorplateConfigurationDialogAction = showSensorplateConfigurationDialogAction;
            this._forcePlateDevicesModel = forcePlateDevicesModel;
            this._scheduler = scheduler;
            this._calibrationInput = calibrationInput;
            this._selectedSensorPlate = selectedSensorPlate;
            this.Name = dataDevice.DeviceTypeName;

            // Any DeviceType other than the four handled cases throws ArgumentOutOfRangeException,
            // so the property helpers exist only for those four.
            switch (dataDevice.DeviceType)
            {
                case DeviceType.Composite:
                    // Only pressure pads whose Identifier equals identifier pass the filter; both
                    // an add and a remove make that item the new DataDevice. DisposeMany disposes
                    // items as they leave this filtered stream or when the subscription ends.
                    this._cds.Add(
                        pressurePadDevicesModel.Devices.Connect().ObserveOn(this._scheduler)
                            .Filter(s => s.Identifier.Equals(identifier))
                            .OnItemAdded(PressurePadChanged)
                            .OnItemRemoved(PressurePadChanged)
                            .DisposeMany()
                            .Subscribe());
                    // The cast throws InvalidCastException when the device does not implement
                    // IHardwareDeviceCalibrate.
                    this._sensorPlateCalibrationModel = new SensorPlateCalibrationModel(
                        (IHardwareDeviceCalibrate)dataDevice, settings.Hardware, this._calibrationInput);
                    // Jumps into the PressurePad block; since the calibration model is already
                    // set, its null check skips building a second one.
                    goto case DeviceType.PressurePad;

                case DeviceType.NativeForcePlate:
                    // Same as the composite branch but watching the force plate list, and without
                    // DisposeMany.
                    this._cds.Add(
                        forcePlateDevicesModel.Devices.Connect().ObserveOn(this._scheduler)
                                              .Filter(s => s.Identifier.Equals(identifier))
                                              .OnItemAdded(ForcePlateChanged)
                                              .OnItemRemoved(ForcePlateChanged)
                                              .Subscribe());
                    this._sensorPlateCalibrationModel = new SensorPlateCalibrationModel(
                            (IHardwareDeviceCalibrate)dataDevice, settings.Hardware, this._calibrationInput);
                    goto case DeviceType.PressurePad;

                // For ForcePlate and PressurePad, _sensorPlateCalibrationModel is assigned here
                // when none of the cases above has run first.
                case DeviceType.ForcePlate:
                case DeviceType.PressurePad:
                    // ForcePlate and PressurePad devices arrive here with no model yet; the other
                    // two types already have one.
                    if (this._sensorPlateCalibrationModel == null)
                    {
                        this._sensorPlateCalibrationModel = new SensorPlateCalibrationModel(
                            (IHardwareDeviceCalibrate)dataDevice, settings.Hardware, this._calibrationInput);
                    }

                    // These helpers observe the constructor's dataDevice; a DataDevice later set
                    // by SetChangedDevice is not re-observed.
                    this._isConnectedProp = dataDevice
                        .WhenAnyValue(v => v.IsConnected)
                        .ToProperty(this, vm => vm.IsConnected);
                    this._isEnabledProp = dataDevice
                        .WhenAnyValue(v => v.IsEnabled)
                        .ToProperty(this, vm => vm.IsEnabled);
                    // Ok maps to True; Unknown and TooOld map to False; any other state, such as
                    // NotAvailable, maps to Undefined.
                    this._isCalibratedProp = this._sensorPlateCalibrationModel.CalibrationState
                        .Select(
                            s =>
                                {
                                    switch (s)
                                    {
                                        case HardwareDeviceCalibrationState.Ok:
                                            return ThreeState.True;
                                        case HardwareDeviceCalibrationState.Unknown:
                                        case HardwareDeviceCalibrationState.TooOld:
                                            return ThreeState.False;
                                        default:
                                            return ThreeState.Undefined;
                                    }
                                })
                        .ToProperty(this, vm => vm.IsCalibrated);
                    // GetCalibrationText throws for a state outside its four cases.
                    this._calibrationTextProp = this._sensorPlateCalibrationModel.CalibrationState
                        .Select(GetCalibrationText)
                        .ToProperty(this, v => v.IsCalibratedText);
                    // Every emitted calibration state rebuilds ErrorMessages from scratch.
                    this._cds.Add(
                        this._sensorPlateCalibrationModel.CalibrationState.Subscribe(UpdateErrorMessages));
                    // SupportsCalibration is true only when the model reports it can calibrate and
                    // the selection check passes for the current DataDevice type and selected
                    // sensor plate; the check is re-evaluated on each CanCalibrate emission.
                    this._canCalibrate = this._sensorPlateCalibrationModel.CanCalibrate
                                            .Select(nativeCanCalibrate => nativeCanCalibrate && SensorPlateSelectionBusinessLogic.ValidateSinglePlateForCalibration(this.DataDevice.DeviceType, this._selectedSensorPlate))
                                            .ToProperty(this, vm => vm.SupportsCalibration);

                    // Seeds ErrorMessages with pad connection errors before any calibration state
                    // is known; Unknown adds no calibration message of its own.
                    this.UpdateErrorMessages(HardwareDeviceCalibrationState.Unknown);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public override ICommand CalibrateCommand => this._calibrateCommand ?? (this._calibrateCommand = new DelegateCommand(Calibrate));

        public override bool CanConfigureSensorPlate => true;

        public override ICommand ConfigureHardwareDeviceCommand => this._configureSensorPlateCommand ?? (this._configureSensorPlateCommand = new DelegateCommand(ConfigureHardwareDevice));

        public sealed override IDataDeviceModel DataDevice
        {
            get => this._dataDevice;
            protected set => this.RaiseAndSetIfChanged(ref this._dataDevice, value);
        }

        public override ObservableCollection<string> ErrorMessages { get; } = new ObservableCollection<string>();

        public override ICommand DiagnosticsCommand =>
            this._diagnosticsCommand ??
            (this._diagnosticsCommand = new DelegateCommand(
                 () =>
                     {
                         // Calls the base Diagnostics with a null argument.
                         this.Diagnostics(null);
                     }));

        public override bool EnableSensorEdgeDiagnostics =>
            DiagnosticsToolSensorEdge.IsSensorPlateSupported(this.Settings.Hardware.SensorPlateVersion);

        /// <inheritdoc />
        public override bool HasError => this.IsEnabled && this.ErrorMessages.Count > 0;

        public override ThreeState IsCalibrated => this._isCalibratedProp.Value;

        public override string IsCalibratedText => this._calibrationTextProp.Value;

        /// <summary>
        /// Unknown gives no text; Ok, NotAvailable and TooOld give fixed strings, and any other
        /// state throws NotImplementedException.
        /// </summary>
        private static string GetCalibrationText(HardwareDeviceCalibrationState calibrationState)
        {
            switch (calibrationState)
            {
                case HardwareDeviceCalibrationState.Unknown:
                    return string.Empty;

                case HardwareDeviceCalibrationState.Ok:
                    return "Calibration OK";

                case HardwareDeviceCalibrationState.NotAvailable:
                    return "Not calibrated";

                case HardwareDeviceCalibrationState.TooOld:
                    return "Calibration too old";

                default:
                    throw new NotImplementedException($"SensorPlateCalibrationState: {calibrationState}");
            }
        }

        /// <summary>
        /// Follows the device's IsConnected through _isConnectedProp.
        /// </summary>
        public override bool IsConnected => this._isConnectedProp.Value;

        public override string IsConnectedText => this.IsConnected ? "Connected" : "Not connected";

        /// <summary>
        /// The setter writes to DataDevice; the getter reflects it only once the device's IsEnabled
        /// change flows back through _isEnabledProp, which watches the constructor's device.
        /// </summary>
        public override bool IsEnabled
        {
            get => this._isEnabledProp.Value;
            set => this.DataDevice.IsEnabled = value;
        }

        public override string Name { get => this._name; protected set => this.RaiseAndSetIfChanged(ref this._name, value); }

        public override bool SupportsCalibration => this._canCalibrate.Value;

        /// <summary>
        /// Looks up the version entry for the sensor plate version number held in hardware settings
        /// and returns its Version.
        /// </summary>
        public override int DeviceVersion => MelraLin.Collect.Core.SensorPlate.Versions.SensorPlateVersions.GetFromVersionNumber(this.Settings.Hardware.SensorPlateVersion).Version;

        public void Dispose()
        {
            // A repeated call returns here; the flag is set in finally, so an exception from one
            // disposal still marks the instance disposed and a later call will not retry.
            if (this._isDisposed)
            {
                return;
            }

            try
            {
                base.Dispose();
                this._calibrationTextProp.Dispose();
                this._isCalibratedProp.Dispose();
                this._cds.Dispose();
                this._isEnabledProp.Dispose();
                this._isConnectedProp.Dispose();
            }
            finally
            {
                this._isDisposed = true;
            }
        }

        /// <summary>
        /// Serves as the fire-and-forget handler for CalibrateCommand; the command returns at the
        /// first await, before calibration finishes.
        /// </summary>
        private async void Calibrate()
        {
            await this._sensorPlateCalibrationModel.TryCalibrateAsync();
        }

        private void ConfigureHardwareDevice()
        {
            this._showSensorplateConfigurationDialogAction(new[] { this.DataDevice });
        }

        /// <summary>
        /// Rebuilds the list in order. NotAvailable or TooOld add their calibration message and
        /// then fall through to the pad check. Ok and Unknown go straight to it. For example,
        /// TooOld with one enabled but disconnected pad gives two messages.
        /// </summary>
        private void UpdateErrorMessages(HardwareDeviceCalibrationState calibrationState)
        {
            this.ErrorMessages.Clear();
            switch (calibrationState)
            {
                case HardwareDeviceCalibrationState.NotAvailable:
                    this.ErrorMessages.Add("Not calibrated. Click 'Calibrate' and follow instructions.");
                    goto case HardwareDeviceCalibrationState.Unknown;

                case HardwareDeviceCalibrationState.TooOld:
                    this.ErrorMessages.Add("The calibration is too old. Click 'Calibrate' and follow instructions.");
                    goto case HardwareDeviceCalibrationState.Unknown;

                case HardwareDeviceCalibrationState.Ok:
                case HardwareDeviceCalibrationState.Unknown:
                    // Checks every device in PressurePadDevicesModel, not only the one this view
                    // model wraps.
                    foreach (var device in this.PressurePadDevicesModel.Devices.Items)
                    {
                        if (device.IsEnabled && !device.IsConnected)
                        {
                            this.ErrorMessages.Add($"Stance sensor is not found. Check cabling and power and try to re-enable the sensor plate. PressurePad ID: {device.Identifier}");
                        }
                    }

                    // HasError is computed, so its change is raised here by hand after the list is
                    // rebuilt.
                    this.RaisePropertyChanged(nameof(this.HasError));
                    this.RaisePropertyChanged(nameof(this.ErrorMessages));
                    break;

                default:
                    // Any state other than the four listed throws NotImplementedException.
                    throw new NotImplementedException($"SensorPlateCalibrationState: {calibrationState}");
            }
        }

        private void PressurePadChanged(IPressurePadDevice device)
        {
            this.SetChangedDevice(device);
        }

        private void ForcePlateChanged(IForcePlateDevice device)
        {
            this.SetChangedDevice(device);
        }

        /// <summary>
        /// Runs for both additions and removals, so after a removal DataDevice still holds the
        /// removed device; Name is refreshed from whichever device was passed.
        /// </summary>
        private void SetChangedDevice(IDataDeviceModel device)
        {
            this.DataDevice = device;
            this.Name = this.DataDevice.DeviceTypeName;
        }

        /// <summary>
        /// This DataDevice must be a pressure pad and the other view model's DataDevice a force
        /// plate, or the casts throw InvalidCastException. All shared dependencies are handed to
        /// the new composite view model unchanged.
        /// </summary>
        public ICompositeHardwareDeviceVM CreateCompositeDevice(IHardwareDeviceVM forceplateDeviceVM, string compositeDeviceName, int compositeDeviceVersion)
        {
            var forcePlateDeviceVM = (IForcePlateDevice)forceplateDeviceVM.DataDevice;
            var pressurePadDeviceVM = (IPressurePadDevice)this.DataDevice;

            return new CompositeHardwareDeviceVM(pressurePadDeviceVM,
                                           forcePlateDeviceVM,
                                           pressurePadDeviceVM.Identifier,
                                           forcePlateDeviceVM.Identifier,
                                           this.Settings,
                                           this.PressurePadDevicesModel,
                                           this._forcePlateDevicesModel,
                                           this.ApplicationModel,
                                           this._showSensorplateConfigurationDialogAction,
                                           this._scheduler,
                                           this._calibrationInput,
                                           this._selectedSensorPlate,
                                           compositeDeviceName,
                                           compositeDeviceVersion);
        }
    }
}
