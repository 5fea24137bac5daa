/*
 * Presents one sensor plate, made of pressure-pad and force-plate data devices, as a bindable view
 * model. The constructor sorts the sub-devices by type and wraps each calibratable one in a
 * calibration model. It then builds Rx pipelines that fold the per-device connected, enabled and
 * calibration states into read-only properties delivered on the main-thread scheduler. Zero-set
 * (baseline) state and actions go through a coordinator over the pressure pads. Layout entries are
 * rebuilt on the UI dispatcher whenever the active layout emits, and each rebuild is also pushed
 * out as a snapshot. Commands are created lazily, user confirmations go out as Messenger dialog
 * messages whose callbacks finish the work, and Dispose tears down the helpers, subscriptions and
 * subjects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model.Collect;
using TelnoRen.Model.Collect.SensorPlate;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Interaction.Enums;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using MelraLin.Utils.Extensions;

namespace TelnoRen.ViewModel
{
    /// <summary>
    /// Viewmodel for a sensor plate configuration.
    /// Will either represent a connected or disconnected sensor plate.
    /// </summary>
    public sealed class SensorPlateDeviceVM : ReactiveObject, ISensorPlateDeviceVM
    {
        /// <summary>
        /// Localized display strings, set by UpdateLocalizedStrings at construction and on every
        /// culture change. _notConnectedText is also overwritten with a "last seen" text after a
        /// disconnect.
        /// </summary>
        private string _calibrationOk;
        private string _calibrationTooOld;
        private string _notCalibrated;
        private string _calibrationWarningNotCalibrated;
        private string _calibrationWarningTooOld;
        private string _connectedText;
        private string _notConnectedText;
        /// <summary>
        /// One model for each data device that implements IHardwareDeviceCalibrate, in _dataDevices
        /// order. The calibration pipelines combine their states in this order.
        /// </summary>
        private readonly List<HardwareDeviceCalibrationModel> _calibrationModels;
        private readonly ObservableAsPropertyHelper<string> _calibrationTextProp;
        private readonly ObservableAsPropertyHelper<bool> _canCalibrateProp;
        /// <summary>
        /// Owns subscriptions and the zero-set coordinator, and is disposed in Dispose together
        /// with the property helpers.
        /// </summary>
        private readonly DisposableGroup _cds;
        /// <summary>
        /// Pressure pads followed by force plates. The connected and enabled flags are aggregated
        /// over exactly these devices.
        /// </summary>
        private readonly IDataDeviceModel[] _dataDevices;
        private readonly IDeviceLayoutModel _deviceLayoutModel;
        private readonly ISensorPlateDiagnosticBusinessLogic _diagnostics;
        private readonly ObservableAsPropertyHelper<bool> _enableSensorEdgeDiagnosticProp;
        private readonly ObservableAsPropertyHelper<Warning[]> _warningsProp;
        private readonly IReadOnlyCollection<IForcePlateDevice> _forcePlateDevices;
        private readonly ObservableAsPropertyHelper<bool> _hasWarningProp;
        private readonly ObservableAsPropertyHelper<ThreeState> _isCalibratedProp;
        private readonly ObservableAsPropertyHelper<string> _zeroSetStatusTextProp;
        private readonly ObservableAsPropertyHelper<bool> _zeroSetInProgressProp;
        private readonly ObservableAsPropertyHelper<double> _zeroSetProgressProp;
        private readonly ObservableAsPropertyHelper<string> _setBaselineButtonTextProp;
        private readonly ObservableAsPropertyHelper<bool> _canSetBaselineProp;
        private readonly SensorPlateZeroSetCoordinator _zeroSetCoordinator;
        private readonly IDeviceCalibrationAggregatorModel _calibrationAggregator;
        private readonly ObservableAsPropertyHelper<bool> _isConnectedProp;
        private readonly ObservableAsPropertyHelper<string> _isConnectedTextProp;
        private readonly ObservableAsPropertyHelper<bool> _isEnabledProp;
        /// <summary>
        /// Mutable backing list behind LayoutEntries. Only UpdateLayout changes it, and always on
        /// the UI dispatcher.
        /// </summary>
        private readonly ObservableCollection<IPlateLayoutEntryVM> _layoutEntriesSource = new();
        /// <summary>
        /// Seeded with an empty array, so a subscriber gets a value at once even before the first
        /// layout arrives. Each UpdateLayout then pushes a fresh array copy.
        /// </summary>
        private readonly BehaviorSubject<IReadOnlyCollection<IPlateLayoutEntryVM>> _layoutEntriesSnapshots = new(Array.Empty<IPlateLayoutEntryVM>());
        private readonly ReadOnlyCollection<IPressurePadDevice> _pressurePadDevices;
        private readonly Action<ISensorPlateDeviceVM> _showSensorplateConfigurationDialogAction;
        private ICommand _calibrateCommand;
        private ReactiveCommand<Unit, Unit> _configureSensorPlateCommand;
        private ICommand _diagnosticsCommand;
        private ICommand _setZeroSetBaselineCommand;
        private ICommand _clearZeroSetBaselineCommand;
        /// <summary>
        /// Starts false. CalibrateAsync sets it to true for the duration of a calibration and
        /// exposes it through IsCalibrating.
        /// </summary>
        private readonly BehaviorSubject<bool> _isCalibrating = new(false);
        private string _positionLabel = string.Empty;
        private bool _isDisposed;
        /// <summary>
        /// Stays default until the plate is first reported connected. The default check in the
        /// connection subscription relies on this, so no "last seen" text is shown for a plate that
        /// was never seen.
        /// </summary>
        private DateTimeOffset _lastSeenUtc;
        private string _name;
        private PositionKey _positionKey;
        /// <summary>
        /// Null until sportObservable emits, or forever if none was given. UpdateLayout reads it,
        /// so a layout built before the first sport value gets null.
        /// </summary>
        private SportEnum? _currentSport;

        /// <summary>
        /// The private setters raise change notifications, so bindings built with WhenAnyValue,
        /// such as IsConnectedText, re-evaluate when the culture changes.
        /// </summary>
        public string CalibrationOk
        {
            get => _calibrationOk;
            private set => this.RaiseAndSetIfChanged(ref _calibrationOk, value);
        }

        public string CalibrationTooOld
        {
            get => _calibrationTooOld;
            private set => this.RaiseAndSetIfChanged(ref _calibrationTooOld, value);
        }

        public string NotCalibrated
        {
            get => _notCalibrated;
            private set => this.RaiseAndSetIfChanged(ref _notCalibrated, value);
        }

        public string CalibrationWarningNotCalibrated
        {
            get => _calibrationWarningNotCalibrated;
            private set => this.RaiseAndSetIfChanged(ref _calibrationWarningNotCalibrated, value);
        }

        public string CalibrationWarningTooOld
        {
            get => _calibrationWarningTooOld;
            private set => this.RaiseAndSetIfChanged(ref _calibrationWarningTooOld, value);
        }

        public string ConnectedText
        {
            get => _connectedText;
            private set => this.RaiseAndSetIfChanged(ref _connectedText, value);
        }

        public string NotConnectedText
        {
            get => _notConnectedText;
            private set => this.RaiseAndSetIfChanged(ref _notConnectedText, value);
        }

        /// <summary>
        /// subDevices and activeSensorPlateLayoutModel are dereferenced without a check.
        /// schedulers, calibrationAggregator, diagnostics and deviceLayoutModel throw
        /// ArgumentNullException when null. sportObservable is optional.
        /// </summary>
        public SensorPlateDeviceVM(SensorPlateDeviceWithHardwareDevices descAndDevices, IHardwareDeviceVM[] subDevices,
            Action<ISensorPlateDeviceVM> showSensorplateConfigurationDialogAction,
            IControlCaptureStateService controlCaptureStateService,
            IPleaseWaitModel pleaseWaitModel,
            ISensorPlateDiagnosticBusinessLogic diagnostics,
            IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel,
            IDeviceLayoutModel deviceLayoutModel,
            ISchedulers schedulers,
            IDeviceCalibrationAggregatorModel calibrationAggregator,
            IObservable<SportEnum> sportObservable = null)
        {
            ArgumentNullException.ThrowIfNull(schedulers);
            _calibrationAggregator = calibrationAggregator ?? throw new ArgumentNullException(nameof(calibrationAggregator));

            // Must run before the pipelines below, because the calibration selectors read
            // CalibrationOk and the other strings at the moment a state emits. Those properties
            // only pick up new strings on their next emission, while IsConnectedText reacts at
            // once.
            UpdateLocalizedStrings();
            // Re-reads every localized string on each culture change. This also replaces any "last
            // seen" text in NotConnectedText with the plain not-connected string.
            Loc.Service.CultureChanged += (_, _) => UpdateLocalizedStrings();

            DescAndDevices = descAndDevices;
            _cds = new DisposableGroup();
            HardwareDevices = subDevices.ToList().AsReadOnly();
            // A lazy query that is enumerated twice, once per type filter. A sub-device whose data
            // device is neither a pressure pad nor a force plate lands in neither list.
            var dataDevices = subDevices.Select(v => v.DataDevice);
            _pressurePadDevices = dataDevices.OfType<IPressurePadDevice>().ToList().AsReadOnly();
            _forcePlateDevices = dataDevices.OfType<IForcePlateDevice>().ToList().AsReadOnly();
            _showSensorplateConfigurationDialogAction = showSensorplateConfigurationDialogAction;
            _diagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));
            _deviceLayoutModel = deviceLayoutModel ?? throw new ArgumentNullException(nameof(deviceLayoutModel));
            Name = DescAndDevices.GetName();
            // Reads _forcePlateDevices and _pressurePadDevices, so it must come after both are
            // assigned.
            DeviceIdentifierText = BuildDeviceIdentifierText();
            // A read-only wrapper over _layoutEntriesSource, so the view sees every Clear and
            // AddRange that UpdateLayout performs.
            LayoutEntries = new ReadOnlyObservableCollection<IPlateLayoutEntryVM>(_layoutEntriesSource);

            // Built from the pressure pads only. Force plates take no part in zero-set handling.
            _zeroSetCoordinator = new SensorPlateZeroSetCoordinator(_pressurePadDevices);
            _cds.Add(_zeroSetCoordinator);

            // Subscribe to sport observable to track current sport selection (generic - available for all plates)
            if (sportObservable != null)
            {
                // Only stores the sport and does not trigger a layout rebuild. A new sport affects
                // LayoutEntries only at the next ActiveLayout emission.
                _cds.Add(sportObservable
                    .ObserveOn(schedulers.UiDispatcher)
                    .Subscribe(sport =>
                    {
                        _currentSport = sport;
                    }));
            }


            // Each active-layout emission rebuilds the entries. The UI dispatcher is needed
            // because UpdateLayout mutates an ObservableCollection bound to the view.
            _cds.Add(activeSensorPlateLayoutModel
                .ActiveLayout
                .ObserveOn(schedulers.UiDispatcher)
                .Subscribe(UpdateLayout));

            // Collection expression: pressure pads first, then force plates.
            _dataDevices = [.. _pressurePadDevices.OfType<IDataDeviceModel>().Concat(_forcePlateDevices)];
            // Only devices that implement IHardwareDeviceCalibrate get a model. Each model's
            // consent request is answered by a dialog, and the end of a calibration is logged.
            _calibrationModels = _dataDevices.OfType<IHardwareDeviceCalibrate>().Select(v =>
            {
                var ret = new HardwareDeviceCalibrationModel(v, controlCaptureStateService, pleaseWaitModel);
                ret.RequestsToCalibrate += HardwareDevice_RequestsToCalibrate;
                ret.CalibrationEnded += HardwareDevice_CalibrationEnded;
                return ret;
            }).ToList();

            // CombineLatest emits only after every device has reported IsConnected once, and then
            // on each change. The plate counts as connected only when all devices are, so [true,
            // false] gives false.
            _isConnectedProp = Observable.CombineLatest(_dataDevices.Select(v => v.WhenAnyValue(x => x.IsConnected)),
                    v => v.All(c => c))
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when determining whether the sensor plate is connected or not");
                    return Observable.Empty<bool>();
                })
                .ToProperty(this, vm => vm.IsConnected, scheduler: RxSchedulers.MainThreadScheduler);

            // Recomputed when the flag or either text changes, so a later overwrite of
            // NotConnectedText shows up immediately.
            _isConnectedTextProp = this.WhenAnyValue(
                x => x.IsConnected,
                x => x.ConnectedText,
                x => x.NotConnectedText,
                (isConnected, connected, notConnected) => isConnected ? connected : notConnected)
                .ToProperty(this, vm => vm.IsConnectedText, scheduler: RxSchedulers.MainThreadScheduler);

            // Stores the time of the latest connect. On a disconnect after at least one connect,
            // it replaces NotConnectedText with the localized template, or the literal fallback
            // when the lookup returns null. For example, last seen at 14:05 local time gives
            // "Offline — last seen 14:05" (24-hour format).
            this.WhenAnyValue(x => x.IsConnected)
                .Subscribe(connected =>
                {
                    if (connected)
                    {
                        _lastSeenUtc = DateTimeOffset.UtcNow;
                    }
                    else if (_lastSeenUtc != default)
                    {
                        var template = Loc.Service.GetString("Settings.SensorPlates.OfflineLastSeen") ?? "Offline — last seen {0}";
                        NotConnectedText = string.Format(template, _lastSeenUtc.ToLocalTime().ToString("HH:mm"));
                    }
                })
                .AddTo(_cds);

            // Runs the setter, which enables every data device. It does not touch _isEnabledProp,
            // so calling it before that helper exists is fine.
            IsEnabled = true;
            // The same all-devices rule as IsConnected: one disabled device makes the whole plate
            // report disabled.
            _isEnabledProp = Observable.CombineLatest(_dataDevices.Select(v => v.WhenAnyValue(x => x.IsEnabled)),
                    v => v.All(c => c))
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when determining whether the sensor plate is enabled or not");
                    return Observable.Empty<bool>();
                })
                .ToProperty(this, vm => vm.IsEnabled, scheduler: RxSchedulers.MainThreadScheduler);


            // A cold pipeline that is subscribed twice, once by each ToProperty below. All states
            // OK gives Success. Otherwise any CalibrationTooOld gives Warning, and everything else
            // gives Failure. For example, [OK, CalibrationTooOld, NotCalibrated] gives Warning,
            // because the too-old check comes before the fallback.
            var calibrationStatus = Observable.CombineLatest(_calibrationModels.Select(v => v.CalibrationState),
                    v =>
                    {
                        if (v.All(o => o == HardwareDeviceCalibrationState.OK))
                        {
                            return (ThreeState.Success, CalibrationOk);
                        }
                        if (v.Any(o => o == HardwareDeviceCalibrationState.CalibrationTooOld))
                        {
                            return (ThreeState.Warning, CalibrationTooOld);
                        }
                        return (ThreeState.Failure, NotCalibrated);
                    });

            // Keeps only the ThreeState part of the status tuple.
            _isCalibratedProp = calibrationStatus
                .Select(v => v.Item1)
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when determining whether the sensor plate is calibrated or not");
                    return Observable.Empty<ThreeState>();
                })
                .ToProperty(this, vm => vm.IsCalibrated, scheduler: RxSchedulers.MainThreadScheduler);

            // Keeps only the text part of the status tuple. The text is taken from the localized
            // properties at emission time.
            _calibrationTextProp = calibrationStatus
                .Select(v => v.Item2)
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when determining the 'is calibrated' text");
                    return Observable.Empty<string>();
                })
                .ToProperty(this, vm => vm.IsCalibratedText, scheduler: RxSchedulers.MainThreadScheduler);


            // True as soon as any one calibration model reports that it can calibrate, unlike the
            // all-devices rule used for connection.
            var canCalibrateProp = Observable.CombineLatest(_calibrationModels.Select(v => v.CanCalibrate),
                canCalibrateList => canCalibrateList.Any(v => v))
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when determining whether the sensor plate can be calibrated or not");
                    return Observable.Empty<bool>();
                });
            _canCalibrateProp = canCalibrateProp
                .ToProperty(this, vm => vm.CanCalibrate, scheduler: RxSchedulers.MainThreadScheduler);

            // Evaluated once, during construction. The plate supports Sensor Edge diagnostics if
            // any of its pressure pads is supported, and the value never changes afterwards.
            _enableSensorEdgeDiagnosticProp = Observable.Return(_dataDevices.OfType<IPressurePadDevice>().Any(v => _diagnostics.IsSensorPlateSupported(v.Identifier)))
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when determining whether Sensor Edge diagnostics should be enabled or not");
                    return Observable.Empty<bool>();
                })
                .ToProperty(this, vm => vm.EnableSensorEdgeDiagnostics, scheduler: RxSchedulers.MainThreadScheduler);

            // Maps each device state to a warning text, drops OK and other states, and wraps each
            // text as a non-dismissable SensorPlateDevice warning. Distinct collapses two pads
            // that are both NotCalibrated into one warning only as far as Warning's equality
            // treats them as equal.
            var calibrationErrors = Observable.CombineLatest(_calibrationModels.Select(v => v.CalibrationState), v =>
                {
                    // Expect only one of each type of error, but doesn't matter.
                    return v.Select(x => x switch
                    {
                        HardwareDeviceCalibrationState.NotCalibrated => CalibrationWarningNotCalibrated,
                        HardwareDeviceCalibrationState.CalibrationTooOld => CalibrationWarningTooOld,
                        _ => null,
                    }).Where(x => x != null).Select(text => new Warning(text, WarningTypeEnum.SensorPlateDevice, false)).Distinct().ToArray();
                })
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when retrieving calibration error messages");
                    return Observable.Empty<Warning[]>();
                });

            // The description's warnings appear first. Each calibration emission is appended to
            // them, so the description warnings stay shown after calibration updates.
            var hasWarningsProp = calibrationErrors
                .StartWith(Array.Empty<Warning>())
                .Select(v => DescAndDevices.Warnings.Concat(v).ToArray());
            // Copies the array again, so the Warnings property gets its own instance.
            // hasWarningsProp is cold, so this and HasWarnings each run their own subscription.
            _warningsProp = hasWarningsProp
                .Select(v => v.ToArray())
                .ToProperty(this, vm => vm.Warnings, scheduler: RxSchedulers.MainThreadScheduler);
            // The description warnings alone are enough to make this true, even while every device
            // is calibrated.
            _hasWarningProp = hasWarningsProp.Select(v => v.Any())
                        .Catch((Exception e) =>
                        {
                            Log.VM.Error(e, "Error when determining whether there are any warnings");
                            return Observable.Empty<bool>();
                        })
                        .ToProperty(this, vm => vm.HasWarnings, scheduler: RxSchedulers.MainThreadScheduler);

            // On an error it shows a fixed status text instead of completing silently.
            _zeroSetStatusTextProp = _zeroSetCoordinator.StatusText
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when determining zero set status text");
                    return Observable.Return("Baseline: Status error");
                })
                .ToProperty(this, vm => vm.ZeroSetStatusText, scheduler: RxSchedulers.MainThreadScheduler);

            // These coordinator streams are passed straight through without a Catch.
            _zeroSetInProgressProp = _zeroSetCoordinator.ZeroSetInProgress
                .ToProperty(this, vm => vm.ZeroSetInProgress, scheduler: RxSchedulers.MainThreadScheduler);

            _zeroSetProgressProp = _zeroSetCoordinator.ZeroSetProgress
                .ToProperty(this, vm => vm.ZeroSetProgress, scheduler: RxSchedulers.MainThreadScheduler);

            _setBaselineButtonTextProp = _zeroSetCoordinator.SetBaselineButtonText
                .ToProperty(this, vm => vm.SetBaselineButtonText, scheduler: RxSchedulers.MainThreadScheduler);

            _canSetBaselineProp = _zeroSetCoordinator.CanSetBaseline
                .ToProperty(this, vm => vm.CanSetBaseline, scheduler: RxSchedulers.MainThreadScheduler);
        }

        /// <summary>
        /// Only logs the result. Calibration state changes reach the view through the
        /// CalibrationState pipelines.
        /// </summary>
        private void HardwareDevice_CalibrationEnded(CalibrationEndedEventArgs args)
        {
            Log.Model.Debug($"Calibration ended with result: {args.Result}");
        }

        /// <summary>
        /// Asks the user first. A decline is reported through DenyRequest with a reason; on consent
        /// the method returns without touching args.
        /// </summary>
        private async Task HardwareDevice_RequestsToCalibrate(RequestsToCalibrateEventHandlerArgs args)
        {
            var userConsent = await ShowRequestToZeroSetDialogAsync(args.ConsentType);
            if (!userConsent)
            {
                args.DenyRequest(new RequestToCalibrateDenied("Dialog requesting to calibrate sensor plate" , "User declined."));
            }
        }

        /// <summary>
        /// Turns the Messenger dialog into a task. The TaskCompletionSource is completed only by
        /// the callback, with true for OK or Yes, so the returned task stays pending until some
        /// dialog handler invokes it. An unknown consent type throws before any message is sent.
        /// </summary>
        private Task<bool> ShowRequestToZeroSetDialogAsync(ForcedCalibrationUserConsentType consentType)
        {
            var tcs = new TaskCompletionSource<bool>();
            Log.General.Debug("Showing dialog asking user to approve calibration of force plate.");
            var callback = new NotificationMessageAction<MessageBoxResult>(string.Empty, result => tcs.SetResult(result == MessageBoxResult.OK || result == MessageBoxResult.Yes));
            string title;
            string text;
            string[] buttons;
            switch (consentType)
            {
                case ForcedCalibrationUserConsentType.BeginForcedAfterAutoFailure:
                    title = Loc.Service.GetString("SensorPlate.Error.CalibrationFailed");
                    text = "Failed to calibrate the sensor plate. Please make sure nothing is on top of it, then retry.\n\nYou will not be able to use the sensor plate without calibrating it first.";
                    buttons = ["Yes, nothing is on the plate", "Use old calibration"];
                    break;
                case ForcedCalibrationUserConsentType.BeginForcedImmediately:
                    title = Loc.Service.GetString("SensorPlate.Status.Calibrating");
                    text = "In order to calibrate the sensor plate, please confirm there is nothing on top of the sensor plate.\n\nYou will not be able to use the sensor plate without calibrating it first.";
                    buttons = ["Yes, nothing is on the plate", "Do not calibrate"];
                    break;
                default:
                    throw new NotImplementedException($"{nameof(ForcedCalibrationUserConsentType)}: {consentType}");
            }

            // OKCancel, with the custom button labels listed above.
            var message = new TelnoRenQuestionDialogMessage(title, text, MessageBoxButton.OKCancel, callback, true, buttons);
            Messenger.Default.Send(message);
            return tcs.Task;
        }

        /// <inheritdoc />
        public ICommand CalibrateCommand => _calibrateCommand ??= ReactiveCommand.CreateFromTask(async () => { await CalibrateAsync(); });

        /// <inheritdoc />
        public bool CanCalibrate => _canCalibrateProp.Value;

        /// <inheritdoc />
        public bool CanConfigureSensorPlate => true;

        /// <inheritdoc />
        public ICommand ConfigureHardwareDeviceCommand =>
            _configureSensorPlateCommand ??= ReactiveCommand.Create(ConfigureHardwareDevice);
        /// <summary>
        /// Gets the sensor plate description, that controls how the sensor plate is recognized and displayed.
        /// </summary>
        public SensorPlateDeviceWithHardwareDevices DescAndDevices { get; }

        /// <inheritdoc />
        public ICommand DiagnosticsCommand => _diagnosticsCommand ??= ReactiveCommand.Create(() =>
        {
            // Runs diagnostics on the first pressure pad. A plate without pads passes null.
            _diagnostics.Diagnostics(_pressurePadDevices.FirstOrDefault());
        });

        /// <inheritdoc />
        public ICommand SetZeroSetBaselineCommand => _setZeroSetBaselineCommand ??= ReactiveCommand.Create(SetZeroSetBaseline);

        /// <inheritdoc />
        public ICommand ClearZeroSetBaselineCommand => _clearZeroSetBaselineCommand ??= ReactiveCommand.Create(ClearZeroSetBaseline);

        /// <summary>
        /// Gets the "zero set" ("baseline") status text.
        /// </summary>
        public string ZeroSetStatusText => _zeroSetStatusTextProp.Value;

        /// <summary>
        /// Gets whether a zero set is in progress or not.
        /// </summary>
        public bool ZeroSetInProgress => _zeroSetInProgressProp.Value;

        /// <summary>
        /// Gets the currently captured zero set progress, ranging from 0.0 to 1.0.
        /// </summary>
        public double ZeroSetProgress => _zeroSetProgressProp.Value;

        /// <summary>
        /// Gets the set baseline button text.
        /// </summary>
        public string SetBaselineButtonText => _setBaselineButtonTextProp.Value;

        /// <summary>
        /// Gets whether the baseline can be set or not.
        /// </summary>
        public bool CanSetBaseline => _canSetBaselineProp.Value;

        /// <summary>
        /// Gets whether the sensor edge diagnostics are enabled for this device.
        /// </summary>
        public bool EnableSensorEdgeDiagnostics => _enableSensorEdgeDiagnosticProp.Value;

        /// <summary>
        /// Gets the warnings associated with this device.
        /// </summary>
        public Warning[] Warnings => _warningsProp.Value;

        /// <summary>
        /// Gets whether there are any warnings or not.
        /// </summary>
        public bool HasWarnings => _hasWarningProp.Value;

        /// <inheritdoc />
        public ThreeState IsCalibrated => _isCalibratedProp.Value;

        /// <inheritdoc />
        public string IsCalibratedText => _calibrationTextProp.Value;

        /// <inheritdoc />
        public bool IsConnected => _isConnectedProp.Value;

        /// <inheritdoc />
        public string IsConnectedText => _isConnectedTextProp.Value;

        /// <summary>
        /// Gets or sets whether this sensor plate is enabled and will receive data from the device or not.
        /// </summary>
        public bool IsEnabled
        {
            // Reflects the combined device flags. After a set, it updates only once every device
            // has raised its change and the aggregate has been delivered on the main thread.
            get => _isEnabledProp.Value;
            set
            {
                // Writes the value to every data device. There is no local backing field; the
                // getter follows from the devices.
                foreach (var device in _dataDevices)
                {
                    device.IsEnabled = value;
                }
            }
        }

        public ReadOnlyObservableCollection<IPlateLayoutEntryVM> LayoutEntries { get; }

        /// <summary>
        /// Hides the subject, so consumers can subscribe but cannot push values or complete it.
        /// </summary>
        public IObservable<IReadOnlyCollection<IPlateLayoutEntryVM>> LayoutEntriesSnapshots => _layoutEntriesSnapshots.AsObservable();

        /// <inheritdoc />
        public double Rotation { get; private set; }

        public string Name
        {
            get => _name;
            private set => this.RaiseAndSetIfChanged(ref _name, value);
        }

        public string DeviceIdentifierText { get; }

        /// <summary>
        /// Emits true while CalibrateAsync runs and false again afterwards, even when the
        /// calibration throws.
        /// </summary>
        public IObservable<bool> IsCalibrating => _isCalibrating.AsObservable();

        /// <summary>
        /// Gets or sets the position label (e.g., "Front Left", "Front", "Back", "Center", etc.)
        /// This is used to identify the plate's position in the installation layout.
        /// </summary>
        public string PositionLabel
        {
            get => _positionLabel;
            set
            {
                this.RaiseAndSetIfChanged(ref _positionLabel, value);
                // Derives the key from the label every time the setter runs, so the key always
                // matches the current label.
                PositionKey = ResolvePositionKey(value);
            }
        }

        /// <inheritdoc />
        public PositionKey PositionKey
        {
            get => _positionKey;
            private set => this.RaiseAndSetIfChanged(ref _positionKey, value);
        }

        /// <summary>
        /// Trims and lowercases the label, then tries exact names before substring rules in a fixed
        /// order. For example, " Rear Left " becomes "rear left", matches no exact name and
        /// contains no "front", but contains "rear", so it gives Back. "Left Front" gives
        /// FrontLeft, and "center court" gives Unassigned because the substring rules have no
        /// center case.
        /// </summary>
        private static PositionKey ResolvePositionKey(string label)
        {
            if (string.IsNullOrEmpty(label))
            {
                return PositionKey.Unassigned;
            }

            var normalized = label.Trim().ToLowerInvariant();

            return normalized switch
            {
                "front left" => PositionKey.FrontLeft,
                "front right" => PositionKey.FrontRight,
                "front" => PositionKey.Front,
                "back" => PositionKey.Back,
                "center" or "centre" => PositionKey.Center,
                "pressure pad" => PositionKey.PressurePad,
                _ => normalized.Contains("front") && normalized.Contains("left") ? PositionKey.FrontLeft
                    : normalized.Contains("front") && normalized.Contains("right") ? PositionKey.FrontRight
                    : normalized.Contains("front") ? PositionKey.Front
                    : normalized.Contains("back") || normalized.Contains("rear") ? PositionKey.Back
                    : normalized.Contains("pressure") ? PositionKey.PressurePad
                    : PositionKey.Unassigned,
            };
        }

        public ReadOnlyCollection<IHardwareDeviceVM> HardwareDevices { get; }
        

        /// <inheritdoc />
        public void Dispose()
        {
            // A guard that makes repeated calls do nothing. The finally block sets the flag even
            // when a Dispose throws, so a failed teardown is not retried.
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _hasWarningProp.Dispose();
                _warningsProp.Dispose();
                _calibrationTextProp.Dispose();
                _isCalibratedProp.Dispose();
                _canCalibrateProp.Dispose();
                _cds.Dispose();
                _isEnabledProp.Dispose();
                _isConnectedProp.Dispose();
                _isConnectedTextProp.Dispose();
                _enableSensorEdgeDiagnosticProp.Dispose();
                _zeroSetCoordinator.Dispose();
                _zeroSetStatusTextProp.Dispose();
                _zeroSetInProgressProp.Dispose();
                _zeroSetProgressProp.Dispose();
                _setBaselineButtonTextProp.Dispose();
                _canSetBaselineProp.Dispose();
                // Detaches the consent handler before disposing each model.
                foreach (var v in _calibrationModels)
                {
                    v.RequestsToCalibrate -= HardwareDevice_RequestsToCalibrate;
                    v.Dispose();
                }

                // Completes both subjects, so subscribers receive OnCompleted instead of waiting
                // for further values.
                _layoutEntriesSnapshots.OnCompleted();
                _isCalibrating.OnCompleted();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Wraps the aggregator call in the _isCalibrating flag. The finally block resets the flag
        /// even when the call throws.
        /// </summary>
        private async Task CalibrateAsync()
        {
            _isCalibrating.OnNext(true);
            try
            {
                await _calibrationAggregator.TryCalibrateAsync(false, default);
            }
            finally
            {
                _isCalibrating.OnNext(false);
            }
        }
        private void ConfigureHardwareDevice()
        {
            _showSensorplateConfigurationDialogAction(this);
        }

        /// <summary>
        /// Rebuilds the entries only when both a layout and a detected plate version exist;
        /// otherwise the list is left empty. A DeviceLayoutNotFoundException also leaves it empty,
        /// because the entries are made before AddRange runs.
        /// </summary>
        private void UpdateLayout(DeviceLayoutSetting deviceLayout)
        {
            try
            {
                _layoutEntriesSource.Clear();
                if (deviceLayout != null && DescAndDevices.SensorPlateVersionDetected != null)
                {
                    _layoutEntriesSource.AddRange(LayoutEntriesFactory.MakeEntries(
                            DescAndDevices.SensorPlateVersionDetected,
                            deviceLayout,
                            _pressurePadDevices.Select(v => v.Identifier).ToList(),
                            _forcePlateDevices.Select(v => v.Identifier).ToList(),
                            _deviceLayoutModel,
                            null,
                            null,
                            null,
                            _currentSport));
                }
            }
            catch (DeviceLayoutNotFoundException)
            {
            }

            // Runs after the try, so every emission, including an empty or failed one, publishes
            // the current entries.
            _layoutEntriesSnapshots.OnNext(_layoutEntriesSource.ToArray());
        }

        /// <summary>
        /// Async void, so the command returns before saving finishes. Catching every exception here
        /// keeps a failure from escaping onto the synchronization context.
        /// </summary>
        private async void SetZeroSetBaseline()
        {
            try
            {
                await _zeroSetCoordinator.SetAndSaveZeroSetBaselineAsync("Zero set from sensorplate UI");
            }
            catch (Exception ex)
            {
                Log.VM.Error(ex, "Failed to set and save zero set baseline");
            }
        }

        /// <summary>
        /// When saved baseline files exist, the choice is deferred to a three-way dialog handled in
        /// ClearBaselineCallback. Otherwise the in-memory baseline is cleared and no files are
        /// deleted.
        /// </summary>
        private void ClearZeroSetBaseline()
        {
            try
            {
                // Ask the user whether saved files should be deleted as well
                if (_zeroSetCoordinator.HasSavedFiles())
                {
                    var callback = new NotificationMessageAction<MessageBoxResult>(string.Empty, ClearBaselineCallback);

                    var message = new TelnoRenQuestionDialogMessage(
                        "Clear Baseline",
                        "Do you want to delete the saved baseline files permanently?\n\n" +
                        "• Yes: Clear baseline and delete saved files\n" +
                        "• No: Clear baseline but keep saved files\n" +
                        "• Cancel: Keep current baseline",
                        MessageBoxButton.YesNoCancel,
                        callback);

                    Messenger.Default.Send(message);
                }
                else
                {
                    // No saved files exist, just clear silently
                    _zeroSetCoordinator.ClearZeroSetBaseline(false);
                }
            }
            catch (Exception ex)
            {
                Log.VM.Error(ex, "Failed to clear zero set baseline");
            }
        }

        /// <summary>
        /// Lists force plates first, then pressure pads, each by its formatted full name and joined
        /// with ", ". One plate and one pad give "&lt;plate name&gt;, &lt;pad name&gt;"; a plate
        /// with no devices gives an empty string.
        /// </summary>
        private string BuildDeviceIdentifierText()
        {
            var names = new List<string>();
            foreach (var device in _forcePlateDevices)
            {
                names.Add(MelraLin.Collect.Core.DeviceDisplayNameFormatter.GetFullName(device.Identifier));
            }

            foreach (var device in _pressurePadDevices)
            {
                names.Add(MelraLin.Collect.Core.DeviceDisplayNameFormatter.GetFullName(device.Identifier));
            }

            return string.Join(", ", names);
        }

        /// <summary>
        /// Each assignment raises a change notification, which drives IsConnectedText and any view
        /// bound to these strings.
        /// </summary>
        private void UpdateLocalizedStrings()
        {
            CalibrationOk = Loc.Service.GetString("Calibration.Status.OK");
            CalibrationTooOld = Loc.Service.GetString("Calibration.Status.TooOld");
            NotCalibrated = Loc.Service.GetString("Calibration.Status.NotCalibrated");
            CalibrationWarningNotCalibrated = Loc.Service.GetString("Calibration.Warning.NotCalibrated");
            CalibrationWarningTooOld = Loc.Service.GetString("Calibration.Warning.TooOld");
            ConnectedText = Loc.Service.GetString("Common.Status.Connected");
            NotConnectedText = Loc.Service.GetString("Common.Status.NotConnected");
        }

        /// <summary>
        /// Runs when the dialog answers. Yes deletes the saved files as well, No keeps them, and
        /// Cancel only logs. Errors are logged instead of propagating back into the dialog code.
        /// </summary>
        private void ClearBaselineCallback(MessageBoxResult result)
        {
            try
            {
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        _zeroSetCoordinator.ClearZeroSetBaseline(true);
                        break;
                    case MessageBoxResult.No:
                        _zeroSetCoordinator.ClearZeroSetBaseline(false);
                        break;
                    case MessageBoxResult.Cancel:
                        // User cancelled, do nothing
                        Log.VM.Info("Clear baseline operation cancelled by user");
                        break;
                    // Not offered by a YesNoCancel dialog; ignored so they do not reach the
                    // throwing default branch.
                    case MessageBoxResult.None:
                    case MessageBoxResult.OK:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(result), result, null);
                }
            }
            catch (Exception ex)
            {
                Log.VM.Error(ex, "Failed to process clear baseline callback");
            }
        }
    }
}
