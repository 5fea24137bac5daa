/*
 * Drives a debug settings view for simulated hardware: it toggles the simulated, take-based and
 * fake launch monitor systems in the settings, lets the user pick a simulated sensor plate
 * version, and adds or removes virtual force plates, pressure pads and Torbetro amps through the
 * simulated connectivity service. The constructor wires everything: DynamicData pipelines bind
 * service collections into read-only collections, ReactiveUI property helpers mirror service and
 * settings values, and commands call back into the service. Each sensor plate version the service
 * emits, and each change of the station count, rebuilds the per-device force plate and pressure
 * pad simulation view models. Dispose tears down those view models, the property helpers, the
 * constructor-built commands and the subscription group, once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model.Capture.BusinessLogic;
using TelnoRen.Model.Capture.Trigger;
using TelnoRen.Model.Collect;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Station;
using MelraLin.Utils.Extensions;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Settings.Hardware;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using Unit = System.Reactive.Unit;
using Length2d = MelraLin.MotionCatalyst.DomainModel.Types.Length2d;
using ISensorPlateVersionSelectorVM = TelnoRen.ViewModel.Interfaces.Settings.Hardware.ISensorPlateVersionSelectorVM;
using IHardwareSystemSimulatedConnectivityService = TelnoRen.Model.Interfaces.IHardwareSystemSimulatedConnectivityService;

namespace TelnoRen.ViewModel.Windows.DebugViewer
{
    public sealed class FakeHardwareSettingsDebugViewVM: ReactiveObject, IFakeHardwareSettingsDebugViewVM, IDisposable
    {
        #region Member Fields

        private readonly DevicesToCaptureModel _devicesToCaptureModel;
        private readonly IHardwareSystemSimulated _hardwareSystemSimulated;
        private readonly IHardwareSystemTakes _hardwareSystemTakes;
        private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _isDebugCamerasEnabled;
        private readonly LaunchMonitorSettings _launchMonitorSettings;
        private readonly ReactiveUI.ObservableAsPropertyHelper<Int32> _numDebugCamerasProp;
        private readonly ObservableAsPropertyHelper<ISensorPlateVersionSelectorVM> _selectedSensorPlateVersionProp;
        private readonly ObservableAsPropertyHelper<TestTakeInfo> _selectedTakeProp;
        private readonly ReadOnlyObservableCollection<ISensorPlateVersionSelectorVM> _sensorPlateVersions;
        private readonly ISettingsModel _settings;
        private readonly IStationModel _stationModel;
        private readonly ReadOnlyObservableCollection<TestTakeInfo> _takes;
        private readonly ManualTriggerModel manualTriggerModel;
        /// <summary>
        /// Owns the long-lived DynamicData and Rx subscriptions made in the constructor; disposing
        /// it ends every binding into the read-only collections below.
        /// </summary>
        private readonly DisposableGroup _subs = new DisposableGroup();
        /// <summary>
        /// Guards Dispose so a second call does nothing.
        /// </summary>
        private bool _isDisposed = false;
        /// <summary>
        /// Created lazily on first read of TriggerAndSendFakeShotCommand, so it stays null until
        /// the view binds to it.
        /// </summary>
        private ReactiveCommand<Unit, Unit> _triggerAndSendFakeShotCommand;
        /// <summary>
        /// Created lazily on first read of LoadCommand.
        /// </summary>
        private ReactiveCommand<Unit, Unit> _importFileCommand;

        #endregion Member Fields

        #region Simulated Devices Fields

        /// <summary>
        /// Mutable backing list that the rebuild methods clear and refill; the view only sees it
        /// through the read-only wrapper built in the constructor, which passes each change on.
        /// </summary>
        private readonly ObservableCollection<IForcePlateSimulationModeVM> _forcePlateSimulationVMsList =
            new ObservableCollection<IForcePlateSimulationModeVM>();

        private readonly ReadOnlyObservableCollection<IForcePlateSimulationModeVM> _forcePlateSimulationVMs;

        private readonly ObservableCollection<IPressurePadSimulationModeVM> _pressurePadSimulationVMsList =
            new ObservableCollection<IPressurePadSimulationModeVM>();

        private readonly ReadOnlyObservableCollection<IPressurePadSimulationModeVM> _pressurePadSimulationVMs;

        private readonly ReadOnlyObservableCollection<ForcePlateIdentifier> _virtualForcePlates;
        private readonly ReadOnlyObservableCollection<PressurePadIdentifier> _virtualPressurePads;
        /// <summary>
        /// Filled once in the constructor from a snapshot of the available sensor plate versions
        /// and never refreshed afterwards.
        /// </summary>
        private readonly ReadOnlyObservableCollection<VirtualForcePlateVersionVM> _availableVirtualForcePlateVersions;
        private readonly ReadOnlyObservableCollection<VirtualPressurePadVersionVM> _availableVirtualPressurePadVersions;
        private VirtualForcePlateVersionVM _selectedVirtualForcePlateVersion;
        private VirtualPressurePadVersionVM _selectedVirtualPressurePadVersion;
        private ReactiveCommand<Unit, Unit> _addVirtualForcePlateCommand;
        private ReactiveCommand<ForcePlateIdentifier, Unit> _removeVirtualForcePlateCommand;
        private ReactiveCommand<Unit, Unit> _addVirtualPressurePadCommand;
        private ReactiveCommand<PressurePadIdentifier, Unit> _removeVirtualPressurePadCommand;
        private readonly ReadOnlyObservableCollection<VirtualTorbetroAmpVM> _virtualTorbetroAmps;
        private readonly IReadOnlyList<SimulatedTorbetroNameplateVM> _availableTorbetroNameplates;
        private string _selectedTorbetroAmpModel;
        private SimulatedTorbetroNameplateVM _selectedTorbetroNameplate;
        private double? _torbetroAmpCustomWidthMm;
        private double? _torbetroAmpCustomHeightMm;
        private string _newTorbetroAmpSerial;
        private ReactiveCommand<Unit, Unit> _addVirtualTorbetroAmpCommand;
        private ReactiveCommand<VirtualTorbetroAmpVM, Unit> _removeVirtualTorbetroAmpCommand;
        /// <summary>
        /// Injected callback run by the reset command; this class only invokes it and does not know
        /// what it clears.
        /// </summary>
        private readonly Action _resetInventory;
        private ReactiveCommand<Unit, Unit> _resetSimInventoryCommand;

        #endregion

        /// <summary>
        /// Fixed list of model names offered for a new Torbetro amp; its first entry becomes the
        /// default selection in the constructor, so it must not be empty.
        /// </summary>
        public IReadOnlyList<string> AvailableTorbetroAmpModels { get; } = new List<string>
        {
            "AM6500", "AM6500-L", "AM6500-N", "AM6500-H", "AM6800", "AM6800-L", "AM6817", "AM6817X"
        };

        /// <summary>
        /// Every dependency is mandatory and checked before any pipeline is built, so a null
        /// argument throws ArgumentNullException without leaving half-made subscriptions behind.
        /// </summary>
        public FakeHardwareSettingsDebugViewVM(
            DevicesToCaptureModel devicesToCaptureModel,
            LaunchMonitorSettings launchMonitorSettings,
            ManualTriggerModel manualTriggerModel,
            ISettingsModel settings,
            IHardwareSystemTakes hardwareSystemTakes,
            IHardwareSystemSimulated hardwareSystemSimulated,
            IStationModel stationModel,
            Action resetInventory)
        {
            _devicesToCaptureModel = devicesToCaptureModel ?? throw new ArgumentNullException(nameof(devicesToCaptureModel));
            _resetInventory = resetInventory ?? throw new ArgumentNullException(nameof(resetInventory));
            _launchMonitorSettings =
                launchMonitorSettings ?? throw new ArgumentNullException(nameof(launchMonitorSettings));
            this.manualTriggerModel = manualTriggerModel ?? throw new ArgumentNullException(nameof(manualTriggerModel));
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _hardwareSystemTakes = hardwareSystemTakes ?? throw new ArgumentNullException(nameof(hardwareSystemTakes));
            _hardwareSystemSimulated =
                hardwareSystemSimulated ?? throw new ArgumentNullException(nameof(hardwareSystemSimulated));
            _stationModel = stationModel ?? throw new ArgumentNullException(nameof(stationModel));

            // Mirrors the service's take list into _takes; the subscription lives in _subs so the
            // bound collection stops changing after Dispose.
            _subs.Add(_hardwareSystemTakes.ConnectivityService.Takes
                .Connect()
                .Bind(out _takes)
                .Subscribe());

            // SelectedTake is read through this helper, which follows the service's SelectedTake
            // property; an error is logged and swallowed, after which the sequence completes and
            // the property keeps its last value.
            _selectedTakeProp = _hardwareSystemTakes.ConnectivityService
                .WhenAnyValue(v => v.SelectedTake)
                .Catch<TestTakeInfo, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when determining the value of the SelectedTake property");
                    return Observable.Empty<TestTakeInfo>();
                })
                .ToProperty(this, vm => vm.SelectedTake);

            // Ordinal comparison on FriendlyName, so case and character codes decide order; for
            // example "Zeta" sorts before "alpha" because 'Z' (90) is below 'a' (97).
            var sensorPlateVersionComparer = Comparer<ISensorPlateVersionSelectorVM>.Create((a, b) =>
                string.Compare(a.FriendlyName, b.FriendlyName, StringComparison.Ordinal));
            // Hides obsolete versions and those not available to the user, wraps each remaining
            // one in a selector view model, disposes a wrapper when its version leaves the source,
            // sorts by friendly name and binds the result for the view.
            _subs.Add(hardwareSystemSimulated.ConnectivityService.AvailableSensorPlateVersions
                .Connect()
                .Filter(v => !v.Obsolete && v.IsAvailableToUser)
                .Transform(v => new SensorPlateVersionSelectorVM(v) as ISensorPlateVersionSelectorVM)
                .DisposeMany()
                .Sort(sensorPlateVersionComparer)
                .Bind(out _sensorPlateVersions)
                .Subscribe());

            // Pairs each current sensor plate version with the latest snapshot of the bound
            // wrapper list and picks the first wrapper whose Equals accepts that version, giving
            // null when none matches, so SelectedSimulatedSensorPlateVersions can be null.
            _selectedSensorPlateVersionProp =
                hardwareSystemSimulated.ConnectivityService.SensorPlateVersion
                    .CombineLatest(_sensorPlateVersions.ToObservableChangeSet().ToCollection(),
                        (v, l) => l.FirstOrDefault(x => x.Equals(v)))
                    .Catch<ISensorPlateVersionSelectorVM, Exception>(e =>
                    {
                        Log.VM.Error(e, "Error when determining the value of the SelectedSimulatedSensorPlateVersions property");
                        return Observable.Empty<ISensorPlateVersionSelectorVM>();
                    })
                    .ToProperty(this, vm => vm.SelectedSimulatedSensorPlateVersions);

            // Follows the debug camera count in the general settings; as with the other helpers an
            // error is logged, the stream completes and the last value stays.
            _numDebugCamerasProp = settings.General.GetReactiveProperty(v => v.DebugCameras.NumCameras)
                .Catch<int, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when determining the value of the NumDebugCameras property");
                    return Observable.Empty<int>();
                })
                .ToProperty(this, vm => vm.NumDebugCameras);

            _isDebugCamerasEnabled = settings.General.GetReactiveProperty(v => v.DebugCameras.IsEnabled)
                .Catch<bool, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when determining the value of the IsDebugCamerasEnabled property");
                    return Observable.Empty<bool>();
                })
                .ToProperty(this, vm => vm.IsDebugCamerasEnabled);

            // Wrappers are created before the version subscription below, because that
            // subscription may emit at once and fill the backing lists.
            _forcePlateSimulationVMs = new ReadOnlyObservableCollection<IForcePlateSimulationModeVM>(_forcePlateSimulationVMsList);
            _pressurePadSimulationVMs = new ReadOnlyObservableCollection<IPressurePadSimulationModeVM>(_pressurePadSimulationVMsList);

            // Each version the service emits rebuilds both simulation lists from scratch,
            // disposing the previous view models first.
            _subs.Add(hardwareSystemSimulated.ConnectivityService.SensorPlateVersion
                .Subscribe(version =>
                {
                    RebuildForcePlateSimulationVMs(version, hardwareSystemSimulated.ConnectivityService);
                    RebuildPressurePadSimulationVMs(version, hardwareSystemSimulated.ConnectivityService);
                }));

            // Changes are moved to the main thread before Bind, so the bound collection that the
            // view observes is only altered there.
            _subs.Add(hardwareSystemSimulated.ConnectivityService.VirtualForcePlates
                .Connect()
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Bind(out _virtualForcePlates)
                .Subscribe());

            _subs.Add(hardwareSystemSimulated.ConnectivityService.VirtualPressurePads
                .Connect()
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Bind(out _virtualPressurePads)
                .Subscribe());

            // One entry per distinct force plate version, taken from the first sensor plate
            // version that carries it; if two sensor plate versions share a force plate version,
            // only one entry appears. Sorted by DisplayName; the default selection is the first
            // entry, or null when the list is empty.
            var availableForcePlateVersions = hardwareSystemSimulated.ConnectivityService.AvailableSensorPlateVersions.Items
                .Where(v => v.ForcePlate != null)
                .Select(v => v.ForcePlate!)
                .GroupBy(fp => fp.Version)
                .Select(g => new VirtualForcePlateVersionVM(g.First()))
                .OrderBy(vm => vm.DisplayName)
                .ToList();
            _availableVirtualForcePlateVersions = new ReadOnlyObservableCollection<VirtualForcePlateVersionVM>(
                new ObservableCollection<VirtualForcePlateVersionVM>(availableForcePlateVersions));
            _selectedVirtualForcePlateVersion = availableForcePlateVersions.FirstOrDefault();

            // Same reduction as for force plates: one entry per distinct pressure pad version,
            // sorted by DisplayName, with the first as default or null if none exists.
            var availablePressurePadVersions = hardwareSystemSimulated.ConnectivityService.AvailableSensorPlateVersions.Items
                .Where(v => v.PressurePad != null)
                .Select(v => v.PressurePad!)
                .GroupBy(pp => pp.Version)
                .Select(g => new VirtualPressurePadVersionVM(g.First()))
                .OrderBy(vm => vm.DisplayName)
                .ToList();
            _availableVirtualPressurePadVersions = new ReadOnlyObservableCollection<VirtualPressurePadVersionVM>(
                new ObservableCollection<VirtualPressurePadVersionVM>(availablePressurePadVersions));
            _selectedVirtualPressurePadVersion = availablePressurePadVersions.FirstOrDefault();

            // Reads the selection at execution time and does nothing when no force plate version
            // is selected.
            _addVirtualForcePlateCommand = ReactiveCommand.Create(() =>
            {
                var version = SelectedVirtualForcePlateVersion?.Version;
                if (version is null) return;
                hardwareSystemSimulated.ConnectivityService.AddVirtualForcePlate(version);
            });

            // The identifier comes from the command parameter, usually an item of
            // VirtualForcePlates bound in the view.
            _removeVirtualForcePlateCommand = ReactiveCommand.Create<ForcePlateIdentifier>(identifier =>
            {
                hardwareSystemSimulated.ConnectivityService.RemoveVirtualForcePlate(identifier);
            });

            // Reads the selection at execution time and does nothing when no pressure pad version
            // is selected.
            _addVirtualPressurePadCommand = ReactiveCommand.Create(() =>
            {
                var version = SelectedVirtualPressurePadVersion?.Version;
                if (version is null) return;
                hardwareSystemSimulated.ConnectivityService.AddVirtualPressurePad(version);
            });

            _removeVirtualPressurePadCommand = ReactiveCommand.Create<PressurePadIdentifier>(identifier =>
            {
                hardwareSystemSimulated.ConnectivityService.RemoveVirtualPressurePad(identifier);
            });

            // The default nameplate is the first preset whose IsEmpty is true; First throws
            // InvalidOperationException if Presets returns none, so the preset list must contain
            // one.
            _availableTorbetroNameplates = SimulatedTorbetroNameplateVM.Presets();
            _selectedTorbetroAmpModel = AvailableTorbetroAmpModels[0];
            _selectedTorbetroNameplate = _availableTorbetroNameplates.First(p => p.IsEmpty);
            // A serial is pre-filled so the add command can run without typing one.
            _newTorbetroAmpSerial = GenerateTorbetroAmpSerial();

            // Wraps each virtual Torbetro amp identifier in a view model on the main thread; the
            // remove command later hands that wrapper's Identifier back to the service.
            _subs.Add(hardwareSystemSimulated.ConnectivityService.VirtualTorbetroAmps
                .Connect()
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Transform(id => new VirtualTorbetroAmpVM(id))
                .Bind(out _virtualTorbetroAmps)
                .Subscribe());

            // Enables the add command only with a non-blank serial and, for a custom nameplate,
            // both dimensions; for example serial "S000042" with a custom nameplate, width 300 and
            // no height gives false.
            IObservable<bool> canAddTorbetroAmp = this
                .WhenAnyValue(
                    vm => vm.NewTorbetroAmpSerial,
                    vm => vm.SelectedTorbetroNameplate,
                    vm => vm.TorbetroAmpCustomWidthMm,
                    vm => vm.TorbetroAmpCustomHeightMm,
                    (serial, nameplate, w, h) =>
                    {
                        if (string.IsNullOrWhiteSpace(serial)) return false;
                        if (nameplate?.IsCustom == true && (!w.HasValue || !h.HasValue)) return false;
                        return true;
                    });

            // Builds the dimensions from the custom fields or the chosen preset, adds the amp with
            // the current serial and model, then replaces the serial.
            _addVirtualTorbetroAmpCommand = ReactiveCommand.Create(() =>
            {
                Length2d dimensions;

                if (SelectedTorbetroNameplate?.IsCustom == true)
                {
                    // These values are non-null because canAddTorbetroAmp blocks execution while
                    // either value is missing for a custom nameplate.
                    dimensions = Length2d.FromMillimeters(TorbetroAmpCustomWidthMm!.Value, TorbetroAmpCustomHeightMm!.Value);
                }
                else
                {
                    // Non-custom presets supply their own Dimensions; with no nameplate selected
                    // the amp is added with Length2d.Zero.
                    dimensions = SelectedTorbetroNameplate?.Dimensions ?? Length2d.Zero;
                }

                hardwareSystemSimulated.ConnectivityService.AddVirtualTorbetroAmp(
                    NewTorbetroAmpSerial,
                    SelectedTorbetroAmpModel,
                    dimensions);

                // Pre-generate the next serial for convenience.
                NewTorbetroAmpSerial = GenerateTorbetroAmpSerial();
            }, canAddTorbetroAmp);

            _removeVirtualTorbetroAmpCommand = ReactiveCommand.Create<VirtualTorbetroAmpVM>(vm =>
            {
                hardwareSystemSimulated.ConnectivityService.RemoveVirtualTorbetroAmp(vm.Identifier);
            });

            // Runs the injected reset callback first and logs only after it returns, so a throwing
            // callback leaves no log entry.
            _resetSimInventoryCommand = ReactiveCommand.Create(() =>
            {
                _resetInventory();
                Log.Collect.Info("Sim inventory reset via Debug Viewer");
            });
        }

        /// <summary>
        /// Draws a number from 0 to 999999 and zero-pads it to six digits after an "S"; for example
        /// 42 becomes "S000042" and 999999 becomes "S999999".
        /// </summary>
        private static string GenerateTorbetroAmpSerial()
        {
            var n = System.Random.Shared.Next(0, 1_000_000);
            return $"S{n:D6}";
        }

        #region Collections
        /// <summary>
        /// Sorted, filtered selector view models bound in the constructor; the list follows the
        /// service as versions come and go.
        /// </summary>
        public ReadOnlyObservableCollection<ISensorPlateVersionSelectorVM> AvailableSimulatedSensorPlateVersions =>
            _sensorPlateVersions;

        public ReadOnlyObservableCollection<IForcePlateSimulationModeVM> ForcePlateSimulationVMs => _forcePlateSimulationVMs;
        public ReadOnlyObservableCollection<IPressurePadSimulationModeVM> PressurePadSimulationVMs => _pressurePadSimulationVMs;

        public ReadOnlyObservableCollection<ForcePlateIdentifier> VirtualForcePlates => _virtualForcePlates;
        public ReadOnlyObservableCollection<PressurePadIdentifier> VirtualPressurePads => _virtualPressurePads;
        public ReadOnlyObservableCollection<VirtualForcePlateVersionVM> AvailableVirtualForcePlateVersions => _availableVirtualForcePlateVersions;
        public ReadOnlyObservableCollection<VirtualPressurePadVersionVM> AvailableVirtualPressurePadVersions => _availableVirtualPressurePadVersions;

        /// <summary>
        /// Read by the add force plate command when it executes, so changing it between executions
        /// changes which version is added.
        /// </summary>
        public VirtualForcePlateVersionVM SelectedVirtualForcePlateVersion
        {
            get => _selectedVirtualForcePlateVersion;
            set => this.RaiseAndSetIfChanged(ref _selectedVirtualForcePlateVersion, value);
        }

        public VirtualPressurePadVersionVM SelectedVirtualPressurePadVersion
        {
            get => _selectedVirtualPressurePadVersion;
            set => this.RaiseAndSetIfChanged(ref _selectedVirtualPressurePadVersion, value);
        }

        public ICommand AddVirtualForcePlateCommand => _addVirtualForcePlateCommand;
        public ICommand RemoveVirtualForcePlateCommand => _removeVirtualForcePlateCommand;
        public ICommand AddVirtualPressurePadCommand => _addVirtualPressurePadCommand;
        public ICommand RemoveVirtualPressurePadCommand => _removeVirtualPressurePadCommand;

        #region Torbetro AMP (Fam v2-backed Sim) Collections

        /// <summary>
        /// Passed unchanged to the service when a Torbetro amp is added; any string is accepted
        /// here.
        /// </summary>
        public string SelectedTorbetroAmpModel
        {
            get => _selectedTorbetroAmpModel;
            set => this.RaiseAndSetIfChanged(ref _selectedTorbetroAmpModel, value);
        }

        public IReadOnlyList<SimulatedTorbetroNameplateVM> AvailableTorbetroNameplates => _availableTorbetroNameplates;

        /// <summary>
        /// Change notification matters here: canAddTorbetroAmp watches this property through
        /// WhenAnyValue, and switching to a custom nameplate can disable the add command until both
        /// dimensions are set.
        /// </summary>
        public SimulatedTorbetroNameplateVM SelectedTorbetroNameplate
        {
            get => _selectedTorbetroNameplate;
            set => this.RaiseAndSetIfChanged(ref _selectedTorbetroNameplate, value);
        }

        /// <summary>
        /// Used only when the selected nameplate is custom; null blocks the add command in that
        /// case.
        /// </summary>
        public double? TorbetroAmpCustomWidthMm
        {
            get => _torbetroAmpCustomWidthMm;
            set => this.RaiseAndSetIfChanged(ref _torbetroAmpCustomWidthMm, value);
        }

        public double? TorbetroAmpCustomHeightMm
        {
            get => _torbetroAmpCustomHeightMm;
            set => this.RaiseAndSetIfChanged(ref _torbetroAmpCustomHeightMm, value);
        }

        /// <summary>
        /// Watched by canAddTorbetroAmp; clearing it or setting whitespace disables the add
        /// command, and a successful add overwrites it with a fresh serial.
        /// </summary>
        public string NewTorbetroAmpSerial
        {
            get => _newTorbetroAmpSerial;
            set => this.RaiseAndSetIfChanged(ref _newTorbetroAmpSerial, value);
        }

        public ReadOnlyObservableCollection<VirtualTorbetroAmpVM> VirtualTorbetroAmps => _virtualTorbetroAmps;

        public ICommand AddVirtualTorbetroAmpCommand => _addVirtualTorbetroAmpCommand;
        public ICommand RemoveVirtualTorbetroAmpCommand => _removeVirtualTorbetroAmpCommand;
        /// <summary>
        /// Exposed as the ReactiveCommand itself rather than ICommand, so callers can use its
        /// observable members.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ResetSimInventoryCommand => _resetSimInventoryCommand;

        #endregion

        #endregion Collections

        #region Main Debug Settings

        /// <summary>
        /// Reads the debug settings on every get and writes through UpdateAndSaveIfNeeded on set;
        /// there is no backing field in this class.
        /// </summary>
        public bool EnableSimulatedHardwareSystem
        {
            get => _settings.Debug.EnableSimulatedHardwareSystem;
            set => _settings.Debug.UpdateAndSaveIfNeeded(v => v.EnableSimulatedHardwareSystem, value);
        }

        public bool EnableSimulatedLaunchMonitors
        {
            get => _settings.Debug.UseFakeLaunchMonitorDevices;
            set => _settings.Debug.UpdateAndSaveIfNeeded(v => v.UseFakeLaunchMonitorDevices, value);
        }

        /// <summary>
        /// Built on first read and reused afterwards through the ??= assignment.
        /// </summary>
        public ICommand LoadCommand =>
            _importFileCommand ??= ReactiveCommand.Create(LoadFile);

        /// <summary>
        /// The view is expected to handle this by showing a file dialog and filling in the result
        /// before the handler returns.
        /// </summary>
        public event EventHandler<OpenFileBrowserDialogEventArgs> LoadFileDialogEvent;

        /// <summary>
        /// Raises the dialog event synchronously and reads the result right after, so a handler
        /// that fills it later is not seen. Without a subscriber nothing happens; a null file, such
        /// as a cancelled dialog, adds nothing; otherwise a normal-swing take named after the file
        /// is added to the service.
        /// </summary>
        private void LoadFile()
        {
            if (LoadFileDialogEvent == null) return;

            var fileBrowserDialogEventArgs = new OpenFileBrowserDialogEventArgs(new FileBrowserResult());
            LoadFileDialogEvent(this, fileBrowserDialogEventArgs);

            var file = fileBrowserDialogEventArgs.Result.File;
            if (file != null)
            {
                _hardwareSystemTakes.ConnectivityService.AddTake(new TestTakeInfo(null, file.Name, TestTakeSwingType.Normal, file));
            }
        }

        public bool EnableTakeBasedHardwareSystem
        {
            get => _settings.Debug.EnableTakeBasedHardwareSystem;
            set => _settings.Debug.UpdateAndSaveIfNeeded(v => v.EnableTakeBasedHardwareSystem, value);
        }

        /// <summary>
        /// The get goes through the property helper fed by the general settings, so after a set the
        /// new value shows only once the settings property emits it.
        /// </summary>
        public bool IsDebugCamerasEnabled
        {
            get => _isDebugCamerasEnabled.Value;
            set => _settings.General.UpdateAndSaveIfNeeded(v => v.DebugCameras.IsEnabled, value);
        }

        public int NumDebugCameras
        {
            get => _numDebugCamerasProp.Value;
            set => _settings.General.UpdateAndSaveIfNeeded(v => v.DebugCameras.NumCameras, value);
        }

        /// <summary>
        /// The setting is saved before the rebuilds because both rebuild methods read
        /// NumSimulatedStations back from the settings; the rebuilds use the currently matched
        /// selector, and a null selector empties both lists.
        /// </summary>
        public int NumSimulatedStations
        {
            get => _settings.Debug.NumSimulatedStations;
            set
            {
                _settings.Debug.UpdateAndSaveIfNeeded(v => v.NumSimulatedStations, value);

                RebuildForcePlateSimulationVMs(SelectedSimulatedSensorPlateVersions?.Version, _hardwareSystemSimulated.ConnectivityService);
                RebuildPressurePadSimulationVMs(SelectedSimulatedSensorPlateVersions?.Version, _hardwareSystemSimulated.ConnectivityService);
            }
        }

        /// <summary>
        /// The get reflects the service through the property helper; the set sends the chosen
        /// version number to the service, or 0 when the wrapper has no version, and forces the
        /// station's plate configuration source to Override. The value must not be null, since
        /// value.Version is read without a null check.
        /// </summary>
        public ISensorPlateVersionSelectorVM SelectedSimulatedSensorPlateVersions
        {
            get => _selectedSensorPlateVersionProp.Value;
            set
            {
                _hardwareSystemSimulated.ConnectivityService.SetSensorPlateVersion(value.Version?.Version ?? 0);

                // Only switches the source when it is not already Override, avoiding a redundant
                // set.
                if (_stationModel.PlateConfigurationSource.Latest() != ConfigurationSource.Override)
                {
                    _stationModel.SetPlateConfigurationSource(ConfigurationSource.Override);
                }
            }
        }

        /// <summary>
        /// Writes go straight to the service; the new value appears in the get once the service
        /// raises its SelectedTake change.
        /// </summary>
        public TestTakeInfo SelectedTake
        {
            get => _selectedTakeProp.Value;
            set => _hardwareSystemTakes.ConnectivityService.SelectedTake = value;
        }

        public ReadOnlyObservableCollection<TestTakeInfo> Takes => _takes;

        public ICommand TriggerAndSendFakeShotCommand =>
            _triggerAndSendFakeShotCommand ??= ReactiveCommand.Create(TriggerAndSendFakeShot);

        #endregion Main Debug Settings

        #region Methods
        /// <summary>
        /// Disposes and clears the previous pressure pad view models, then, if the version has a
        /// pressure pad, creates one per pad per station. Station counts of zero or below are
        /// treated as one. Device numbers run station by station: with 2 pads per station and 3
        /// stations, station index 1 pad 1 gets device number 1 * 2 + 1 = 3 and the label "Station
        /// 2 Pad 1"; with one station the label is just "Pad 1". Stations are numbered from 1 in
        /// labels, pads from 0.
        /// </summary>
        private void RebuildPressurePadSimulationVMs(ISensorPlateVersion? version,
            IHardwareSystemSimulatedConnectivityService connectivityService)
        {
            foreach (var d in _pressurePadSimulationVMsList.OfType<IDisposable>())
            {
                d.Dispose();
            }
            _pressurePadSimulationVMsList.Clear();

            var pressurePadVersion = version?.PressurePad;
            if (pressurePadVersion is null)
            {
                return;
            }

            var numStations = Math.Max(1, _settings.Debug.NumSimulatedStations);
            // The layout is chosen from the sensor plate version's number and decides how many
            // pads each station has.
            var layoutSetting = DeviceLayoutSettingFactory.Create(version!.Version);

            for (var stationNum = 0; stationNum < numStations; stationNum++)
            {
                for (var padNum = 0; padNum < layoutSetting.PressurePads.Count; padNum++)
                {
                    var deviceNum = stationNum * layoutSetting.PressurePads.Count + padNum;
                    // Settings are looked up by the global device number, so per-device simulation
                    // settings follow that numbering across stations.
                    var settings = _settings.Debug.GetSimulatedPressurePadSettings(deviceNum);
                    var label = numStations > 1 ? $"Station {stationNum + 1} Pad {padNum}" : $"Pad {padNum}";

                    _pressurePadSimulationVMsList.Add(new PressurePadSimulationModeVM(deviceNum, label, settings, connectivityService));
                }
            }
        }

        /// <summary>
        /// Mirrors the pressure pad rebuild for force plates: old view models are disposed, the
        /// list is cleared, and nothing is added when the version has no force plate. Each label
        /// also carries a generated device id, for example "Station 2 Plate 0 (id)" with several
        /// stations or "Plate 0 (id)" with one; device number is station index times plates per
        /// station plus plate index.
        /// </summary>
        private void RebuildForcePlateSimulationVMs(ISensorPlateVersion? version,
            IHardwareSystemSimulatedConnectivityService connectivityService)
        {
            foreach (var d in _forcePlateSimulationVMsList.OfType<IDisposable>())
            {
                d.Dispose();
            }
            _forcePlateSimulationVMsList.Clear();

            var forcePlateVersion = version?.ForcePlate;
            if (forcePlateVersion is null)
            {
                return;
            }

            var numStations = Math.Max(1, _settings.Debug.NumSimulatedStations);
            var layoutSetting = DeviceLayoutSettingFactory.Create(version!.Version);

            for (var stationNum = 0; stationNum < numStations; stationNum++)
            {
                for (var plateNum = 0; plateNum < layoutSetting.ForcePlates.Count; plateNum++)
                {
                    var deviceNum = stationNum * layoutSetting.ForcePlates.Count + plateNum;
                    var settings = _settings.Debug.GetSimulatedForcePlateSettings(deviceNum);
                    // The id comes from the version, the device type and the same global device
                    // number used for the settings lookup.
                    var deviceId = FakeDeviceIdGenerator.GenerateDeviceId(version, DeviceType.ForcePlate, deviceNum);
                    var label = numStations > 1
                        ? $"Station {stationNum + 1} Plate {plateNum} ({deviceId})"
                        : $"Plate {plateNum} ({deviceId})";

                    _forcePlateSimulationVMsList.Add(new ForcePlateSimulationModeVM(deviceNum, label, settings, connectivityService));
                }
            }
        }

        /// <summary>
        /// Disposes the simulation view models, the property helpers, the constructor-built
        /// commands and finally the subscription group. The flag is set in finally, so if any
        /// disposal throws, later calls still return early and the remaining items are not retried,
        /// while the exception still reaches the caller.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) return;

            try
            {
                foreach (var d in _forcePlateSimulationVMsList.OfType<IDisposable>())
                {
                    d.Dispose();
                }
                foreach (var d in _pressurePadSimulationVMsList.OfType<IDisposable>())
                {
                    d.Dispose();
                }

                _numDebugCamerasProp.Dispose();
                _selectedSensorPlateVersionProp.Dispose();
                _isDebugCamerasEnabled.Dispose();
                _selectedTakeProp.Dispose();
                _addVirtualForcePlateCommand.Dispose();
                _removeVirtualForcePlateCommand.Dispose();
                _addVirtualPressurePadCommand.Dispose();
                _removeVirtualPressurePadCommand.Dispose();
                _addVirtualTorbetroAmpCommand.Dispose();
                _removeVirtualTorbetroAmpCommand.Dispose();
                _resetSimInventoryCommand.Dispose();

                _subs.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        /// <summary>
        /// For every launch monitor whose receiver is a fake one, fires the manual trigger if
        /// needed and then awaits the fake shot, one receiver after another; with two fake
        /// receivers the manual trigger is executed twice. Failures from SendFakeShot are logged
        /// rather than thrown.
        /// </summary>
        private async void TriggerAndSendFakeShot()
        {
            foreach (var lm in _devicesToCaptureModel.LaunchMonitors.Items)
            {
                if (lm.Receiver is ILaunchMonitorReceiverFake receiver)
                {
                    TriggerManualCaptureIfNecessary();
                    try
                    {
                        await receiver.SendFakeShot();
                    }
                    catch (Exception e)
                    {
                        Log.VM.Error(e, "Failed to send fake shot");
                    }
                }
            }
        }

        /// <summary>
        /// When the launch monitor is not set up as the capture trigger, the manual trigger is
        /// executed so a capture still starts alongside the fake shot.
        /// </summary>
        private void TriggerManualCaptureIfNecessary()
        {
            if (!_launchMonitorSettings.UseAsTrigger)
            {
                manualTriggerModel.Execute();
            }
        }
        #endregion
    }
}
