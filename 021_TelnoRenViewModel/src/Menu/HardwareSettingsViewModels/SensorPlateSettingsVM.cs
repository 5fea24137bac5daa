/*
 * View model for a sensor plate settings panel. In its constructor it combines reactive streams of
 * detected hardware devices, detected sensor plates, the available plate versions, the selected
 * version and validation errors, and turns them into a message and several visibility flags for
 * the view. UpdateState reacts to every combined change and sets those flags. Three commands let
 * the user keep or discard the automatically matched plate, or return to the approval prompt. The
 * commands and the stream pipelines write the same flag properties, so the panel shows whichever
 * wrote last. Dispose tears down the subscriptions, the property helpers and the injected
 * change-detector model.
 */
namespace TelnoRen.ViewModel.Menu.HardwareSettingsViewModels
{
    using DynamicData;
    using DynamicData.Binding;
    using MelraLin.Collect.Core.SensorPlate.Versions;
    using MelraLin.Collect.SensorPlate;
    using MelraLin.Utils.Rx;
    using MelraLin.WPF.VM;
    using ReactiveUI;
    using TelnoRen.Model.Interfaces;
    using TelnoRen.Services.Logging;
    using TelnoRen.ViewModel.Interfaces;
    using TelnoRen.ViewModel.Interfaces.Menu.HardwareSettings;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Windows.Input;

    /// <summary>
    /// Exposes bindable state through ReactiveUI: plain flags are raised with RaiseAndSetIfChanged,
    /// and derived flags are ObservableAsPropertyHelper values fed by the streams built in the
    /// constructor.
    /// </summary>
    public class SensorPlateSettingsVM : ReactiveObject, ISensorPlateSettingsVM, IDisposable
    {
        private readonly ReadOnlyObservableCollection<ISensorPlateDeviceVM> _sensorPlatDevicesListVm;
        private readonly ICommand _keepAutodetectedSensorPlateDeviceCommand;
        /// <summary>
        /// Collects the constructor's explicit subscriptions so that Dispose can end them together.
        /// </summary>
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private readonly SensorPlateChangeDetectorModel _sensorPlateChangeDetectorModel;

        private readonly ObservableAsPropertyHelper<string[]> _sensorPlateValidationErrorMessageProp;
        private readonly ObservableAsPropertyHelper<bool> _showNoSensorPlatesDetectedProp;
        private readonly ObservableAsPropertyHelper<bool> _showSensorPlateSelectionHasErrorProp;
        private readonly ObservableAsPropertyHelper<ISensorPlateVersionsVM> _sensorPlateVersions;
        /// <summary>
        /// Source behind SensorPlateVersions. It starts with the injected versions view model, and
        /// KeepAutodetectedSensorPlate pushes that same instance again after changing its
        /// selection.
        /// </summary>
        private readonly BehaviorSubject<ISensorPlateVersionsVM> _sensorPlateVersionsObs;

        /// <summary>
        /// Latest pair of the first detected device and its matching selectable version. Either
        /// part may be null. The detection subscription writes it, and KeepAutodetectedSensorPlate
        /// reads it when the user accepts the match.
        /// </summary>
        private (ISensorPlateDeviceVM DetectedDevice, ISensorPlateVersionSelectorVM DetectedSensorPlateVersion) _autoDetectedSensorPlateVersion;

        private bool _isDisposed;
        private bool _sensorPlateDeviceDetectedAskApproval;
        private string _multiplateMessage;
        private bool _sensorPlateChangeInProgress;
        private bool _showDevices;
        private bool _showMultiplateButtons;
        private bool _showSensorPlateHeading;
        private bool _useManualPlateSelector;
        private readonly ObservableAsPropertyHelper<bool> _showSelectDifferentSetupProp;

        public SensorPlateSettingsVM(
            IDetectedSensorPlateDevicesModel detectedSensorPlateDevicesModel,
            SensorPlateChangeDetectorModel sensorPlateChangeDetectorModel,
            ISensorPlateVersionsVM sensorPlateVersionsVM,
            ISensorPlateVersionModel sensorPlateVersionModel,
            ISensorPlateDevicesListVM sensorPlateDevicesListVM,
            ISchedulers schedulers)
        {
            if (sensorPlateVersionModel == null)
            {
                throw new ArgumentNullException(nameof(sensorPlateVersionModel));
            }

            if (sensorPlateDevicesListVM == null)
            {
                throw new ArgumentNullException(nameof(sensorPlateDevicesListVM));
            }

            if (schedulers == null)
            {
                throw new ArgumentNullException(nameof(schedulers));
            }

            // The detector model is stored because Dispose disposes it. This view model therefore
            // takes ownership of the injected instance.
            _sensorPlateChangeDetectorModel = sensorPlateChangeDetectorModel ?? throw new ArgumentNullException(nameof(sensorPlateChangeDetectorModel));

            _keepAutodetectedSensorPlateDeviceCommand = new DelegateCommand(KeepAutodetectedSensorPlate);
            DiscardAutodetectedSensorPlateDeviceCommand = new DelegateCommand(DiscardAutodetectedSensorPlate);
            AutodetectSensorPlateDeviceCommand = new DelegateCommand(AutodetectSensorPlate);

            _sensorPlateVersionsObs = new BehaviorSubject<ISensorPlateVersionsVM>(sensorPlateVersionsVM);
            // ToProperty subscribes to the BehaviorSubject at once, so SensorPlateVersions already
            // holds the injected view model when the versions stream below reads it.
            _sensorPlateVersions = _sensorPlateVersionsObs.ToProperty(this, vm => vm.SensorPlateVersions) ?? throw new ArgumentNullException(nameof(sensorPlateVersionsVM));

            // Mirrors the detector's change-in-progress flag into a bindable property.
            // DistinctUntilChanged drops repeated equal values before they reach the logging
            // setter.
            _subscriptions.Add(_sensorPlateChangeDetectorModel
                               .SensorPlateChangeInProgress
                               .DistinctUntilChanged()
                               .Subscribe(p => { SensorPlateChangeInProgress = p; }));

            // Binds the device list view models into _sensorPlatDevicesListVm on the UI
            // dispatcher, because WPF needs collection changes on that thread. This must run
            // before the WhenAnyValue below reads SensorPlateDevices.
            _subscriptions.Add(sensorPlateDevicesListVM.SensorPlateDevicesList
                                                       .Connect()
                                                       .ObserveOn(schedulers.UiDispatcher)
                                                       .Bind(out _sensorPlatDevicesListVm)
                                                       .Subscribe());

            // Snapshot stream of the device view model list. The empty seed gives CombineLatest a
            // value before the list first emits.
            var detectedDeviceVmObs = sensorPlateDevicesListVM.SensorPlateDevicesList
                                                              .Connect()
                                                              .ToCollection()
                                                              .StartWith(Enumerable.Empty<ISensorPlateDeviceVM>().ToList().AsReadOnly());

            // Reads the version list through the property set up above. The Where clause holds
            // back the mapping until at least one version exists.
            var versions = SensorPlateVersions.SensorPlateVersions
                                              .ToObservableChangeSet()
                                              .ToCollection()
                                              .Where(v => v.Any());

            // Pairs only the first detected device with the version whose Version equals the plate
            // version reported for it. With devices [A] and no equal version, the result is (A,
            // null); with no devices, FirstOrDefault gives (null, null). Publish/RefCount shares
            // one upstream subscription between the field writer below and the CombineLatest that
            // drives UpdateState.
            var detectedDeviceToVersionVmObs = detectedDeviceVmObs
                                               .CombineLatest(versions,
                                                    (detectedDevices, availableSensorPlateVersions) =>
                                                        detectedDevices
                                                            .Select(d => (d,
                                                                availableSensorPlateVersions.FirstOrDefault(v =>
                                                                    v.Version.Equals(d.DescAndDevices
                                                                        .SensorPlateVersionDetected))))
                                                            .ToList()
                                                            .FirstOrDefault())
                                               .StartWith(Enumerable.Empty<(ISensorPlateDeviceVM DetectedDevice, ISensorPlateVersionSelectorVM DetectedSensorPlateVersion)>())
                                               .Publish()
                                               .RefCount();

            _subscriptions.Add(detectedDeviceToVersionVmObs.Subscribe(v => { _autoDetectedSensorPlateVersion = v; }));

            // Shows the no-plates message only while no other mode is active: not changing plates,
            // not in manual selection, not showing devices and not awaiting approval. In that case
            // the message shows exactly when the device list is empty.
            _showNoSensorPlatesDetectedProp = this
                                              .WhenAnyValue(vm => vm.SensorPlateDevices,
                                                   vm => vm.SensorPlateChangeInProgress,
                                                   vm => vm.UseManualPlateSelector,
                                                   vm => vm.ShowDevices,
                                                   vm => vm.SensorPlateDeviceDetectedAskApproval,
                                                   (devices, sensorPlateChanging, useManualSelector, showDevices, askingApproval) =>
                                                   {
                                                       if (sensorPlateChanging || useManualSelector || showDevices || askingApproval)
                                                       {
                                                           return false;
                                                       }

                                                       var areEmpty = !devices.Any();

                                                       if (areEmpty)
                                                       {
                                                           // Side effect inside the projection: whenever the
                                                           // empty-list message is about to show, the heading
                                                           // is forced visible as well.
                                                           ShowSensorPlateHeading = true;
                                                       }

                                                       return areEmpty;
                                                   })
                                              .Catch<bool, Exception>((e) =>
                                              {
                                                  Log.VM.Error(e, "Error when determining whether to show the message about 'no sensor plates detected' to the user or not");

                                                  return Observable.Empty<bool>();
                                              })
                                              .ToProperty(this, vm => vm.ShowNoSensorPlatesDetected);

            // Validates the selected version against the detected plates each time either one
            // changes. This stream is not shared, so each of its three consumers below subscribes
            // to it and runs the validation separately.
            var sensorPlateValidationErrorMessageObs =
                sensorPlateVersionModel.SensorPlateVersion
                                       .CombineLatest(detectedSensorPlateDevicesModel.SensorPlateDevices,
                                            (sensorPlateVersion, detectedSensorPlates) =>
                                            {
                                                var sensorPlateValidationErrorMessages = SensorPlateSelectionBusinessLogic.ValidateSelectedSensorPlateAndDetectedSensorPlates(sensorPlateVersion, detectedSensorPlates.ToArray());

                                                return sensorPlateValidationErrorMessages;
                                            })
                        .Catch<string[], Exception>((e) =>
                                                    {
                                                        Log.VM.Error(e, "Error when retrieving sensor plate validation error messages");
                                                        return Observable.Empty<string[]>();
                                                    });

            // True only when validation errors exist, no approval prompt is open and the no-plates
            // message is hidden. For example, with one error message, a = false; if b and c are
            // both false, the result is true.
            _showSensorPlateSelectionHasErrorProp = sensorPlateValidationErrorMessageObs
                                                        .Select(v => !v.Any())
                                                        .CombineLatest(
                                                            this.WhenAnyValue(v => v.SensorPlateDeviceDetectedAskApproval),
                                                            this.WhenAnyValue(v => v.ShowNoSensorPlatesDetected),
                                                            (a, b, c) => !a && !b && !c)
                                                        .Catch<bool, Exception>((e) =>
                                                        {
                                                            Log.VM.Error(e, "Error when retrieving the value for the ShowSensorPlateSelectionValidError property");

                                                            return Observable.Empty<bool>();
                                                        })
                                                        .ToProperty(this, vm => vm.ShowSensorPlateSelectionValidError);

            _sensorPlateValidationErrorMessageProp = sensorPlateValidationErrorMessageObs
                                                     .ToProperty(this, vm => vm.SensorPlateValidationErrorMessages);

            // UpdateState runs only after all five sources have emitted at least once, and then
            // again on every later change of any of them.
            _subscriptions.Add(detectedSensorPlateDevicesModel
                               .Devices
                               .CombineLatest(
                                    detectedSensorPlateDevicesModel.SensorPlateDevices,
                                    detectedDeviceToVersionVmObs,
                                    sensorPlateVersionModel.SensorPlateVersion,
                                    sensorPlateValidationErrorMessageObs,
                                    (devices, sensorPlateDevices, detectedSensorPlateDevice, selectedSensorPlateVersion, errorMessages) =>
                                    {
                                        UpdateState(devices, sensorPlateDevices, detectedSensorPlateDevice, selectedSensorPlateVersion, errorMessages);
                                        return System.Reactive.Unit.Default;
                                    })
                               .Catch<Unit, NotFoundException>((e) =>
                                               {
                                                   Log.VM.Error(e, "Error when listening on detected sensor plates");
                                                   return Observable.Empty<Unit>();
                                               })
                               .Subscribe());

            // Offers a different setup only while the device list is visible and manual selection
            // is off.
            _showSelectDifferentSetupProp = this
                                            .WhenAnyValue(vm => vm.ShowDevices,
                                                 vm => vm.UseManualPlateSelector,
                                                 (showDevices, useManualPlateSelector) => showDevices && !useManualPlateSelector)
                                            .Catch<bool, Exception>((e) =>
                                            {
                                                Log.VM.Error(e, "Error when retrieving the value for the ShowSelectDifferentSetup property");

                                                return Observable.Empty<bool>();
                                            })
                                            .ToProperty(this, vm => vm.ShowSelectDifferentSetup);
        }

        public bool ShowSelectDifferentSetup => _showSelectDifferentSetupProp.Value;

        public ICommand AutodetectSensorPlateDeviceCommand { get; }

        public ICommand DiscardAutodetectedSensorPlateDeviceCommand { get; }

        public ReadOnlyObservableCollection<ISensorPlateDeviceVM> SensorPlateDevices
        {
            get { return _sensorPlatDevicesListVm; }
        }

        public ICommand KeepAutodetectedSensorPlateDeviceCommand
        {
            get { return _keepAutodetectedSensorPlateDeviceCommand; }
        }

        public bool SensorPlateDeviceDetectedAskApproval
        {
            get { return _sensorPlateDeviceDetectedAskApproval; }
            private set { this.RaiseAndSetIfChanged(ref _sensorPlateDeviceDetectedAskApproval, value); }
        }

        public string MultiplateMessage
        {
            get { return _multiplateMessage; }
            private set { this.RaiseAndSetIfChanged(ref _multiplateMessage, value); }
        }

        /// <summary>
        /// Logs every assignment, including ones that do not change the value. UpdateState sets
        /// this to false on every run.
        /// </summary>
        public bool SensorPlateChangeInProgress
        {
            get { return _sensorPlateChangeInProgress; }
            private set
            {
                Log.VM.Info($"Sensor plate change in progress: {value}");
                this.RaiseAndSetIfChanged(ref _sensorPlateChangeInProgress, value);
            }
        }

        public string[] SensorPlateValidationErrorMessages => _sensorPlateValidationErrorMessageProp.Value;

        public ISensorPlateVersionsVM SensorPlateVersions => _sensorPlateVersions.Value;

        public bool ShowDevices
        {
            get { return _showDevices; }
            private set { this.RaiseAndSetIfChanged(ref _showDevices, value); }
        }

        public bool ShowMultiplateButtons
        {
            get { return _showMultiplateButtons; }
            private set { this.RaiseAndSetIfChanged(ref _showMultiplateButtons, value); }
        }

        public bool ShowNoSensorPlatesDetected => _showNoSensorPlatesDetectedProp.Value;

        public bool ShowSensorPlateHeading
        {
            get { return _showSensorPlateHeading; }
            private set { this.RaiseAndSetIfChanged(ref _showSensorPlateHeading, value); }
        }

        public bool ShowSensorPlateSelectionValidError => _showSensorPlateSelectionHasErrorProp.Value;

        public bool UseManualPlateSelector
        {
            get { return _useManualPlateSelector; }
            private set { this.RaiseAndSetIfChanged(ref _useManualPlateSelector, value); }
        }

        /// <summary>
        /// Repeated calls return at once. Because _isDisposed is set in finally, a dispose step
        /// that throws is not retried on a later call.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            try
            {
                _sensorPlateVersionsObs.Dispose();
                _sensorPlateVersions.Dispose();
                _showSelectDifferentSetupProp.Dispose();
                _showNoSensorPlatesDetectedProp.Dispose();
                _sensorPlateChangeDetectorModel.Dispose();
                _subscriptions.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Returns the panel to the approval prompt: the heading shows, and the manual selector and
        /// device list are hidden.
        /// </summary>
        private void AutodetectSensorPlate()
        {
            SensorPlateDeviceDetectedAskApproval = true;
            ShowSensorPlateHeading = true;
            UseManualPlateSelector = false;
            ShowDevices = false;
        }

        /// <summary>
        /// Switches to manual selection. The device list is shown only when the current validation
        /// produced no messages.
        /// </summary>
        private void DiscardAutodetectedSensorPlate()
        {
            SensorPlateDeviceDetectedAskApproval = false;
            ShowSensorPlateHeading = true;
            UseManualPlateSelector = true;
            ShowDevices = !SensorPlateValidationErrorMessages.Any();
        }

        /// <summary>
        /// With a matched version, the version is selected on the shared versions view model and
        /// republished through the subject, and the heading and manual selector are hidden. Without
        /// a match, the panel falls back to manual selection. In both cases the prompt closes, and
        /// the device list appears only if there are no validation errors.
        /// </summary>
        private void KeepAutodetectedSensorPlate()
        {
            var (detectedDevice, detectedSensorPlateVersion) = _autoDetectedSensorPlateVersion;
            if (detectedSensorPlateVersion != null)
            {
                var sensorPlateVersionsVM = SensorPlateVersions;
                sensorPlateVersionsVM.SelectedSensorPlateVersion = detectedSensorPlateVersion;
                _sensorPlateVersionsObs.OnNext(sensorPlateVersionsVM);
                ShowSensorPlateHeading = false;
                UseManualPlateSelector = false;
            }
            else
            {
                ShowSensorPlateHeading = true;
                UseManualPlateSelector = true;
            }

            ShowDevices = !SensorPlateValidationErrorMessages.Any();
            SensorPlateDeviceDetectedAskApproval = false;
        }

        /// <summary>
        /// Receives the latest value of each combined stream and sets the message, the buttons and
        /// the visibility flags. The branch depends on the number of hardware devices, not on the
        /// number of sensor plates.
        /// </summary>
        private void UpdateState(
            IReadOnlyCollection<MelraLin.Collect.Core.IDataDeviceModel> devices,
            IReadOnlyCollection<SensorPlateDeviceWithHardwareDevices> detectedSensorPlateDevices,
            (ISensorPlateDeviceVM DetectedDevice, ISensorPlateVersionSelectorVM DetectedSensorPlateVersion) detectedDevice,
            ISensorPlateVersion selectedSensorPlateVersion,
            string[] sensorPlateValidationErrorMessages)
        {
            Log.VM.Debug($"Number of sensor plates: {detectedSensorPlateDevices.Count}, number of devices: {devices.Count}");
            try
            {
                // A count of 0 means nothing is attached, 1 to 3 are handled as a possible single
                // plate setup, and any higher count drops to manual selection.
                switch (devices.Count)
                {
                    case 0:
                        {
                            MultiplateMessage = "No sensor plate detected.";
                            ShowMultiplateButtons = false;
                            SensorPlateDeviceDetectedAskApproval = false;
                            ShowSensorPlateHeading = true;
                            UseManualPlateSelector = true;
                            break;
                        }

                    case 1:
                    case 2:
                    case 3:
                        {
                            // Chooses the message from the first detected device. If no version
                            // matched and the device reported no version, it could not be
                            // autodetected. If it reported a version that is missing from the
                            // available list, it is unsupported. If a version matched, the user is
                            // asked to confirm, and the multiplate buttons are shown.
                            if (detectedDevice.DetectedDevice != null)
                            {
                                if (detectedDevice.DetectedSensorPlateVersion == null)
                                {
                                    if (detectedDevice.DetectedDevice.DescAndDevices.SensorPlateVersionDetected == null)
                                    {
                                        MultiplateMessage =
                                            $"The detected sensor plate ({detectedDevice.DetectedDevice.Name}) could not be autodetected.";
                                    }
                                    else
                                    {
                                        MultiplateMessage =
                                            $"The detected sensor plate ({detectedDevice.DetectedDevice.Name}) is not supported by your license.";
                                    }

                                    ShowMultiplateButtons = false;
                                }
                                else
                                {
                                    MultiplateMessage =
                                        $"We have detected a {detectedDevice.DetectedDevice.Name} setup on your system, is this the sensor plate you would like to use?";
                                    ShowMultiplateButtons = true;
                                }
                            }
                            else
                            {
                                MultiplateMessage =
                                    "We are unable to auto-detect the sensor plate, please select it manually";
                                ShowMultiplateButtons = false;
                            }

                            // Counts as settled only when the matched version is also the one
                            // currently selected. For example, a detected plate whose version
                            // matches but is not selected still gives false, so the approval
                            // prompt opens.
                            var hasDetectedVersion = detectedDevice.DetectedSensorPlateVersion != null &&
                                                     detectedDevice.DetectedSensorPlateVersion.Version.Equals(selectedSensorPlateVersion);

                            // Only the presence of a first detected plate matters below; its
                            // contents are not read.
                            var sensorPlate = detectedSensorPlateDevices.FirstOrDefault();
                            ShowSensorPlateHeading = !hasDetectedVersion || sensorPlateValidationErrorMessages.Any();
                            SensorPlateDeviceDetectedAskApproval = !hasDetectedVersion;

                            // Reads SensorPlateDeviceDetectedAskApproval as set on the line above,
                            // so these assignments must stay in this order. For example, with
                            // hasDetectedVersion true, no errors and one plate, the approval
                            // prompt stays closed and ShowDevices is true.
                            ShowDevices = !SensorPlateDeviceDetectedAskApproval && sensorPlate != null && !
                                          sensorPlateValidationErrorMessages.Any();
                            // Depends on the ShowDevices value just computed, so it must follow
                            // that assignment.
                            UseManualPlateSelector = ShowDevices && !hasDetectedVersion;
                            break;
                        }

                    default:
                        {
                            MultiplateMessage =
                                "We are unable to auto-detect the sensor plate, please select it manually";
                            ShowMultiplateButtons = false;
                            UseManualPlateSelector = true;
                            SensorPlateDeviceDetectedAskApproval = false;
                            ShowSensorPlateHeading = true;
                            ShowDevices = true;
                            break;
                        }
                }
            }
            finally
            {
                // Clears the change-in-progress flag even if the branch logic throws, so the view
                // does not stay in the changing state.
                SensorPlateChangeInProgress = false;
            }
        }
    }
}
