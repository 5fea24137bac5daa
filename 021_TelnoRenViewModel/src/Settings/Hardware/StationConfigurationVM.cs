/*
 * Builds the settings view model for station and sensor-plate hardware by subscribing to the
 * station model, the force-plate and pressure-pad device models and several child view models,
 * then copying their values into bindable properties on the UI scheduler. The constructor wires
 * the pipelines in a fixed order. Station tabs are bound first because the device-availability
 * pipeline, the child view models and the status aggregation all read _stationTabs. The device
 * list child is created before the commands and the calibration child that consume its
 * observables. Aggregate status and calibration staleness are recomputed in RefreshAggregateStatus
 * whenever station states, distribution results or tab staleness change. Dispose tears down the
 * commands, child view models, detected-device view models and the collected subscriptions in one
 * pass.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using ReactiveUI;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.Hardware;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

using MelraLin.MotionCatalyst.DomainModel;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;

namespace TelnoRen.ViewModel.Settings.Hardware;

/// <summary>
/// View model for managing sensor plate device layout configuration
/// </summary>
public sealed class StationConfigurationVM : ReactiveObject, IStationConfigurationVM, IDisposable
{
    private readonly IStationModel _stationModel;
    private readonly ISensorPlateConfigurationModel _sensorPlateConfigurationModel;
    private readonly IActiveSensorPlateLayoutModel _activeSensorPlateLayoutModel;
    private readonly IDeviceLayoutModel _deviceLayoutModel;
    private readonly ISensorPlateDevicesListVM _sensorPlateDevicesListVM;
    private readonly IForcePlateDevicesModel _forcePlateDevicesModel;
    private readonly IPressurePadDevicesModel _pressurePadDevicesModel;
    private readonly ISensorPlateDeviceVMFactory _sensorPlateDeviceVMFactory;
    private readonly SensorPlateDetectionFilterChain _detectionFilterChain;
    private readonly StationSettings _stationSettings;
    private readonly ICalibrationSnapshotStore _calibrationSnapshotStore;
    /// <summary>
    /// Collects the constructor's subscriptions, and the aggregate status command, through AddTo,
    /// so that Dispose can release them with a single call.
    /// </summary>
    private readonly DisposableGroup _subscriptions = new();

    /// <summary>
    /// Assigned by Bind in the station tab pipeline. It must exist before the availability
    /// pipeline, the child view models and RefreshAggregateStatus read it, which is why that
    /// pipeline is wired early in the constructor.
    /// </summary>
    private readonly ReadOnlyObservableCollection<IStationTabVM> _stationTabs;
    private bool _hasActiveStationDevices;

    // Commands
    private readonly ReactiveCommand<Unit, Unit> _addStationCommand;
    private readonly ReactiveCommand<Unit, Unit> _removeStationCommand;
    private readonly ReactiveCommand<Unit, Unit> _manageStationsCommand;
    private readonly ReactiveCommand<Unit, Unit> _configureSensorPlateCommand;
    private readonly ReactiveCommand<Unit, Unit> _diagnosticsSensorPlateCommand;
    private bool _canDiagnostics;

    // Properties
    private bool _isMultiStationLicensed;
    private bool _isMultiStationEnabled;
    private bool _isMultiStationUserEnabled;
    private IStationTabVM? _selectedStationTab;
    private StationSwitchMode _switchMode;
    private StationConfiguration _configuration;
    private bool _isDualHandednessMode;
    private bool _isAllStationsReady;
    private bool _needsRecalibration;
    private string? _lastSwitchReason;
    private bool _showCalibrationWarning;
    private CalibrationStaleness _activeCalibrationStaleness;

    // Single-station simplified header
    private int _stationCount;
    private bool _showStationChrome;
    /// <summary>
    /// Starts true to match IsMultiStationEnabled starting false. The IsMultiStationEnabled
    /// subscription then keeps the two values opposite.
    /// </summary>
    private bool _isSingleStationMode = true;
    private string _singleStationStatusText = string.Empty;

    // Baseline rendezvous state
    private bool _isBaselineInProgress;
    private string? _baselineStationName;
    /// <summary>
    /// True only while OnBaselineSwitchDialogResult writes a confirmed tab. The SelectedStationTab
    /// setter returns early while it is set.
    /// </summary>
    private bool _isSuppressingTabSwitch;

    // UI scheduler for all ObservableCollection mutations
    private readonly IScheduler _uiScheduler;
    // Child VMs
    private readonly StationDeviceListVM _deviceList;
    private readonly StationManagementVM _management;
    private readonly StationCalibrationVM _stationCalibration;
    /// <summary>
    /// Written only by EvaluateValidation, which clears it and refills it on each evaluation. The
    /// view sees it through the read-only wrapper below.
    /// </summary>
    private readonly ObservableCollection<string> _validationMessagesList = [];
    private readonly ReadOnlyObservableCollection<string> _validationMessages;
    private bool _isDisposed;
    private PlateValidationState _validationState;
    private string _calibrationStatusText = string.Empty;

    // Position Assignment UI state
    private bool _showLayoutPanel;
    private readonly ReactiveCommand<Unit, Unit> _toggleLayoutPanelCommand;

    // Setup Progress (primitive fields, child VM)
    private bool _showSetupProgress;
    private SetupStepState _setupStepVersion;
    private SetupStepState _setupStepDetect;
    private SetupStepState _setupStepAssign;
    private SetupStepState _setupStepCalibrate;
    private bool _isSensorPlateCalibrating;
    private string _setupGuidanceText = string.Empty;
    private string _setupCompletionMessage = string.Empty;

    // Sensor Plate Participation Toggle
    private bool _isSensorPlateParticipationEnabled = true;
    private bool _isSensorPlateParticipationDisabled;
    private readonly ReactiveCommand<Unit, Unit> _toggleSensorPlateParticipationCommand;

    // Disambiguation VMs (child VMs)
    private readonly PlateAssignmentVM _plateAssignment;
    private readonly SetupProgressVM _setupProgress;
    // Flat station/layout summary fields
    private string _sensorPlateVersionName = string.Empty;
    private string _physicalDeviceSummary = string.Empty;
    private bool _isSensorPlateCardExpanded = true;

    // Effective station count — provided-state-aware so Normal mode shows "1" regardless of actual station count
    private int _effectiveStationCount = 1;
    /// <summary>
    /// Empty unless multi-station mode is on with more than one station. It is recomputed together
    /// with EffectiveStationCount in UpdateEffectiveStationCount.
    /// </summary>
    private string _stationCountSuffix = string.Empty;

    private readonly IStatusAggregator _statusAggregator;
    /// <summary>
    /// Assigned near the end of the constructor. The aggregate status command reads it only when
    /// executed, which is after construction has finished.
    /// </summary>
    private StationStatusActionDispatcher _dispatcher = null!;
    /// <summary>
    /// Null until the distribution coordinator first emits. While it is null,
    /// RefreshAggregateStatus evaluates the raw station states without a confidence overlay.
    /// </summary>
    private PlateDistributionResult? _latestDistributionResult;
    /// <summary>
    /// Starts empty, so RefreshAggregateStatus clears all aggregate status properties until the
    /// first station states arrive.
    /// </summary>
    private IReadOnlyList<StationState> _latestStationStates = [];
    private StatusSeverity _aggregateStatusSeverity;
    private string _aggregateStatusText = string.Empty;
    private string _aggregateStatusDetail = string.Empty;
    private bool _hasActionableStatus;
    private string _aggregateStatusActionLabel = string.Empty;
    private ImmutableArray<StatusItem> _statusItems = ImmutableArray<StatusItem>.Empty;

    // Detected Devices card — populated from Collect primitive models with SensorPlateDeviceVM instances
    private bool _hasDetectedDevices;
    private string _detectedDevicesSummary = string.Empty;
    /// <summary>
    /// Owns the device view models it holds. Each rebuild and Dispose call Dispose on every entry
    /// before the list is cleared.
    /// </summary>
    private readonly ObservableCollection<ISensorPlateDeviceVM> _allDetectedDevicesList = [];
    private readonly ReadOnlyObservableCollection<ISensorPlateDeviceVM> _allDetectedDevices;
    private int _allDetectedDevicesCount;
    /// <summary>
    /// Cached hardware counts from the last detection pass, so OnCultureChanged can rebuild
    /// DetectedDevicesSummary in the new culture without waiting for a device emission.
    /// </summary>
    private int _lastDetectedFpCount;
    private int _lastDetectedPpCount;
    /// <summary>
    /// Only the final three parameters are optional. A null sensorPlateConfigurationModel skips
    /// applying the detected version. A null validationThrottleScheduler makes the 200 ms
    /// validation throttle run on the UI scheduler. A non-null stationTabObserver receives each
    /// change of SelectedStationTab.
    /// </summary>
    public StationConfigurationVM(
        IStationModel stationModel,
        IForcePlateDevicesModel forcePlateDevicesModel,
        IPressurePadDevicesModel pressurePadDevicesModel,
        IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel,
        ISensorPlateDevicesListVM sensorPlateDevicesListVM,
        ISensorPlateDeviceVMFactory sensorPlateDeviceVMFactory,
        SensorPlateDetectionFilterChain detectionFilterChain,
        StationSettings stationSettings,
        ICalibrationSnapshotStore calibrationSnapshotStore,
        IStatusAggregator statusAggregator,
        IPlateDistributionCoordinator plateDistributionCoordinator,
        IDeviceLayoutModel deviceLayoutModel,
        IMessageDialogService messageDialogService,
        IStationSelectors stationSelectors,
        ISportActivityModel sportActivityModel,
        IStationAssignmentReadinessModel stationAssignmentReadinessModel,
        IStationAssignmentService stationAssignmentService,
        ISchedulers schedulers,
        ISensorPlateConfigurationModel? sensorPlateConfigurationModel = null,
        IScheduler? validationThrottleScheduler = null,
        IObserver<IStationTabVM>? stationTabObserver = null)
    {
        // Only the required dependencies are checked here. The three trailing optional parameters
        // may be null.
        ArgumentNullException.ThrowIfNull(stationModel, nameof(stationModel));
        ArgumentNullException.ThrowIfNull(forcePlateDevicesModel, nameof(forcePlateDevicesModel));
        ArgumentNullException.ThrowIfNull(pressurePadDevicesModel, nameof(pressurePadDevicesModel));
        ArgumentNullException.ThrowIfNull(activeSensorPlateLayoutModel, nameof(activeSensorPlateLayoutModel));
        ArgumentNullException.ThrowIfNull(sensorPlateDevicesListVM, nameof(sensorPlateDevicesListVM));
        ArgumentNullException.ThrowIfNull(sensorPlateDeviceVMFactory, nameof(sensorPlateDeviceVMFactory));
        ArgumentNullException.ThrowIfNull(detectionFilterChain, nameof(detectionFilterChain));
        ArgumentNullException.ThrowIfNull(stationSettings, nameof(stationSettings));
        ArgumentNullException.ThrowIfNull(calibrationSnapshotStore, nameof(calibrationSnapshotStore));
        ArgumentNullException.ThrowIfNull(statusAggregator, nameof(statusAggregator));
        ArgumentNullException.ThrowIfNull(plateDistributionCoordinator, nameof(plateDistributionCoordinator));
        ArgumentNullException.ThrowIfNull(deviceLayoutModel, nameof(deviceLayoutModel));
        ArgumentNullException.ThrowIfNull(messageDialogService, nameof(messageDialogService));
        ArgumentNullException.ThrowIfNull(stationSelectors, nameof(stationSelectors));
        ArgumentNullException.ThrowIfNull(sportActivityModel, nameof(sportActivityModel));
        ArgumentNullException.ThrowIfNull(stationAssignmentReadinessModel, nameof(stationAssignmentReadinessModel));
        ArgumentNullException.ThrowIfNull(stationAssignmentService, nameof(stationAssignmentService));
        ArgumentNullException.ThrowIfNull(schedulers, nameof(schedulers));

        _statusAggregator = statusAggregator;

        // Stored even when null. ApplySwitchToAutoDetect reads it through null-conditional access,
        // and PlateAssignmentVM receives a null configuration state in that case.
        _sensorPlateConfigurationModel = sensorPlateConfigurationModel!;
        _stationModel = stationModel;
        _activeSensorPlateLayoutModel = activeSensorPlateLayoutModel;
        _deviceLayoutModel = deviceLayoutModel;
        _sensorPlateDevicesListVM = sensorPlateDevicesListVM;
        _forcePlateDevicesModel = forcePlateDevicesModel;
        _pressurePadDevicesModel = pressurePadDevicesModel;
        _sensorPlateDeviceVMFactory = sensorPlateDeviceVMFactory;
        _detectionFilterChain = detectionFilterChain;
        _stationSettings = stationSettings;
        _calibrationSnapshotStore = calibrationSnapshotStore;
        _validationMessages = new ReadOnlyObservableCollection<string>(_validationMessagesList);
        _allDetectedDevices = new ReadOnlyObservableCollection<ISensorPlateDeviceVM>(_allDetectedDevicesList);

        // Initialize fields from model
        _switchMode = stationModel.SwitchMode;
        _isMultiStationUserEnabled = stationModel.IsMultiStationUserEnabled;
        _configuration = stationModel.Configuration;
        // DualHandedness is the only configuration that turns on dual-handedness mode. Single, for
        // example, leaves it false.
        _isDualHandednessMode = _configuration == StationConfiguration.DualHandedness;

        // Store UI scheduler for ObservableCollection mutation safety
        _uiScheduler = schedulers.UiDispatcher;

        // The validation pipeline throttles on this scheduler, which falls back to the UI
        // scheduler when no separate one is supplied.
        var validationWindowScheduler = validationThrottleScheduler ?? _uiScheduler;

        // Track Multi-Station License changes
        stationModel.IsMultiStationLicensed
            .ObserveOn(_uiScheduler)
            .Subscribe(v =>
            {
                IsMultiStationLicensed = v;
                Log.VM.Trace($"Multi-station license: {v}");
            })
            .AddTo(_subscriptions);

        // Track current active station for preselection after tab-list refresh
        IStation? currentActiveStation = null;
        // Captured in a local variable that the tab-list subscription reads when it has to choose
        // a new selection. Both subscriptions observe on the UI scheduler, so they see a
        // consistent value.
        stationModel.ActiveStation
            .ObserveOn(_uiScheduler)
            .Subscribe(active => currentActiveStation = active)
            .AddTo(_subscriptions);


        // Station Tabs (Materialized collection from Model)
        stationModel.Stations
            .Connect()
            .Transform(station => (IStationTabVM)new StationTabVM(station, stationModel.PlateAssignmentsChanged, stationModel.StationStates, stationId => ConfigureDeviceForStation(stationId)))
            .ObserveOn(_uiScheduler)
            .Bind(out _stationTabs)
            .DisposeMany()
            .Subscribe(_ =>
            {
                // Repairs the selection after each list change. An empty list clears it. A missing
                // or removed selection moves to the active station's tab, falling back to the
                // first tab. Example: tabs A and B, B selected and then removed, active station A:
                // A becomes selected.
                if (_stationTabs.Count == 0)
                    SelectedStationTab = null;
                else if (SelectedStationTab == null || !_stationTabs.Contains(SelectedStationTab))
                    SelectedStationTab = (currentActiveStation is not null
                        ? _stationTabs.FirstOrDefault(t => t.StationId == currentActiveStation.Id)
                        : null) ?? _stationTabs[0];
            })
            .AddTo(_subscriptions);

        // Track Multi-Station Mode changes
        stationModel.IsMultiStationMode
            .ObserveOn(_uiScheduler)
            .Subscribe(v =>
            {
                IsMultiStationEnabled = v;
                Log.VM.Trace($"Multi-station mode: {v}");
            })
            .AddTo(_subscriptions);

        // Update IsActive on tabs when active station changes
        stationModel.ActiveStation
            .DistinctUntilChanged()
            .ObserveOn(_uiScheduler)
            .Subscribe(active =>
            {
                // Marks exactly the tab whose StationId equals the active station's Id. When there
                // is no active station, every tab is cleared.
                foreach (var tab in _stationTabs)
                    tab.IsActive = active is not null && tab.StationId == active.Id;
            })
            .AddTo(_subscriptions);

        stationModel.LastSwitchReason
            .ObserveOn(_uiScheduler)
            .Subscribe(reason => LastSwitchReason = reason)
            .AddTo(_subscriptions);

        // Shared selected-tab stream that is handed to the child view models. WhenAnyValue emits
        // the current value on subscription, so each consumer starts with the present selection.
        var selectedTabObs = this.WhenAnyValue(x => x.SelectedStationTab);

        // Push selected tab changes to the optional observer
        if (stationTabObserver is not null)
        {
            // A cleared selection is forwarded as null as well, because the null-forgiving
            // operator only silences the compiler.
            selectedTabObs
                .Subscribe(tab => stationTabObserver.OnNext(tab!))
                .AddTo(_subscriptions);
        }

        // Device availability — ForcePlates + PressurePads unified
        var devicesObs = System.Reactive.Linq.Observable.CombineLatest(
            forcePlateDevicesModel.Devices.Connect().ToCollection()
                .Select(devices => devices.Select(d => d.Identifier.ToStringId())),
            pressurePadDevicesModel.Devices.Connect().ToCollection()
                .Select(devices => devices.Select(d => d.Identifier.ToStringId())),
            stationModel.PlateAssignmentsChanged.StartWith(Unit.Default),
            (fp, pp, _) =>
            {
                // Collect all available (detected) device IDs from primitive hardware models
                var detected = new HashSet<string>(fp, StringComparer.OrdinalIgnoreCase);
                detected.UnionWith(pp);
                return detected;
            })
            .ObserveOn(_uiScheduler)
            .Select(detected =>
            {
                // Collect all assigned plate identifiers across all stations
                var assignedIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // Runs after ObserveOn, so the UI-bound tab collection is read on the UI
                // scheduler. Example: detected {fp1, fp2, pp1} with fp2 assigned to some station
                // gives unassigned {fp1, pp1}.
                foreach (var tab in _stationTabs)
                {
                    foreach (string id in tab.AssignedForcePlates) assignedIds.Add(id);
                    foreach (string id in tab.AssignedPressurePads) assignedIds.Add(id);
                }

                // Unassigned = detected plates minus those assigned to any station
                var unassigned = new HashSet<string>(detected, StringComparer.OrdinalIgnoreCase);
                unassigned.ExceptWith(assignedIds);
                return (IReadOnlySet<string>)unassigned;
            });

        // The device list child receives the tab collection and the availability stream. Its
        // computed flags are copied into this view model by the subscriptions that follow.
        _deviceList = new StationDeviceListVM(
            stationModel,
            forcePlateDevicesModel,
            pressurePadDevicesModel,
            sensorPlateDevicesListVM,
            sensorPlateDeviceVMFactory,
            detectionFilterChain,
            selectedTabObs,
            _stationTabs,
            stationModel.PlateAssignmentsChanged,
            devicesObs,
            activeSensorPlateLayoutModel,
            deviceLayoutModel,
            _uiScheduler,
            sportActivityModel.Sport);

        // Track computed state changes from child VM
        _deviceList.WhenAnyValue(x => x.HasActiveStationDevices)
            .ObserveOn(_uiScheduler)
            .Subscribe(v => HasActiveStationDevices = v)
            .AddTo(_subscriptions);

        _deviceList.WhenAnyValue(x => x.CanDiagnostics)
            .ObserveOn(_uiScheduler)
            .Subscribe(v => CanDiagnostics = v)
            .AddTo(_subscriptions);

        _deviceList.WhenAnyValue(x => x.IsAllStationsReady)
            .ObserveOn(_uiScheduler)
            .Subscribe(v => IsAllStationsReady = v)
            .AddTo(_subscriptions);

        // Baseline rendezvous forwards from child VM
        _deviceList.WhenAnyValue(x => x.IsBaselineInProgress)
            .ObserveOn(_uiScheduler)
            .Subscribe(v => IsBaselineInProgress = v)
            .AddTo(_subscriptions);

        _deviceList.WhenAnyValue(x => x.BaselineStationName)
            .ObserveOn(_uiScheduler)
            .Subscribe(v => BaselineStationName = v)
            .AddTo(_subscriptions);

        // Add and Remove are enabled only while IsDualHandednessMode is false, because the stream
        // maps each value to its negation.
        var isSingleStationModeObs = this.WhenAnyValue(x => x.IsDualHandednessMode, isDual => !isDual);

        _addStationCommand = ReactiveCommand.Create(() => { _stationModel.AddStation(); }, isSingleStationModeObs);
        // Removing without a selected tab does nothing. Otherwise the model removes the selected
        // station, and the tab pipeline then repairs the selection.
        _removeStationCommand = ReactiveCommand.Create(() =>
        {
            var tab = SelectedStationTab;
            if (tab == null) return;
            _stationModel.RemoveStation(tab.StationId);
        }, isSingleStationModeObs);

        _manageStationsCommand = ReactiveCommand.Create(() => ExecuteManageStations());

        // Besides the shared streams, the assignment child receives a resolver that looks up the
        // station matching _selectedStationTab at call time, the EnsureStationDeviceLayout
        // callback, and a callback that highlights a position in the device list.
        _plateAssignment = new PlateAssignmentVM(
            messageDialogService,
            stationModel, forcePlateDevicesModel, pressurePadDevicesModel,
            activeSensorPlateLayoutModel, deviceLayoutModel,
            stationSelectors, stationAssignmentReadinessModel, stationAssignmentService,
            schedulers,
            selectedTabObs,
            this.WhenAnyValue(x => x.IsDualHandednessMode),
            this.WhenAnyValue(x => x.IsSingleStationMode),
            sportActivityModel.Sport.Select(s => (SportEnum?)s),
            () => _stationModel.Stations.Items
                .FirstOrDefault(s => s.Id == _selectedStationTab?.StationId),
            EnsureStationDeviceLayout,
            positionIndex => _deviceList.SetHighlightedPosition(positionIndex),
            _stationTabs,
            sensorPlateConfigurationModel?.ConfigurationState);

        // True only when the active station has devices and the assignment child reports the
        // station as fully assigned. This stream gates the configure command and is also passed to
        // the calibration child.
        var allAssignedObs = System.Reactive.Linq.Observable.CombineLatest(
            this.WhenAnyValue(x => x.HasActiveStationDevices),
            _plateAssignment.WhenAnyValue(x => x.IsStationFullyAssigned),
            (hasDevices, fullyAssigned) => hasDevices && fullyAssigned);

        // The canExecute stream is moved onto the UI scheduler, because command enablement drives
        // bound controls.
        _configureSensorPlateCommand = ReactiveCommand.Create(
            () => ExecuteConfigureSensorPlate(),
            allAssignedObs.ObserveOn(_uiScheduler));

        _diagnosticsSensorPlateCommand = ReactiveCommand.Create(
            () => ExecuteDiagnosticsSensorPlate(),
            this.WhenAnyValue(x => x.CanDiagnostics).ObserveOn(_uiScheduler));


        _toggleLayoutPanelCommand = ReactiveCommand.Create(() => ExecuteToggleLayoutPanel());


        // Each command's errors are logged here. In ReactiveUI, an unobserved ThrownExceptions
        // stream would route the error to the global default exception handler instead.
        _addStationCommand.ThrownExceptions
            .Subscribe(ex => Log.VM.Error(ex, "AddStation command failed"))
            .AddTo(_subscriptions);

        _removeStationCommand.ThrownExceptions
            .Subscribe(ex => Log.VM.Error(ex, "RemoveStation command failed"))
            .AddTo(_subscriptions);

        _configureSensorPlateCommand.ThrownExceptions
            .Subscribe(ex => Log.VM.Error(ex, "ConfigureSensorPlate command failed"))
            .AddTo(_subscriptions);

        _diagnosticsSensorPlateCommand.ThrownExceptions
            .Subscribe(ex => Log.VM.Error(ex, "DiagnosticsSensorPlate command failed"))
            .AddTo(_subscriptions);

        _manageStationsCommand.ThrownExceptions
            .Subscribe(ex => Log.VM.Error(ex, "ManageStations command failed"))
            .AddTo(_subscriptions);

        _toggleLayoutPanelCommand.ThrownExceptions
            .Subscribe(ex => Log.VM.Error(ex, "ToggleLayoutPanel command failed"))
            .AddTo(_subscriptions);

        // Initialize child VM
        _stationCalibration = new StationCalibrationVM(
            stationModel,
            sensorPlateDevicesListVM,
            stationSettings,
            calibrationSnapshotStore,
            selectedTabObs,
            Observable.Return(_stationTabs),
            _deviceList.ActiveStationDevices,
            _deviceList.WhenAnyValue(x => x.CompositeDeviceVM),
            allAssignedObs,
            this.WhenAnyValue(x => x.CanDiagnostics),
            schedulers);

        // No ObserveOn is used here, so the value is copied on whichever scheduler the child
        // raises the change.
        _stationCalibration.WhenAnyValue(x => x.IsSensorPlateCalibrating)
            .Subscribe(v => IsSensorPlateCalibrating = v)
            .AddTo(_subscriptions);

        _management = new StationManagementVM(
            stationModel,
            deviceLayoutModel,
            activeSensorPlateLayoutModel,
            selectedTabObs,
            this.WhenAnyValue(x => x.HasActiveStationDevices));

        // Any assignment change raises NeedsRecalibration. Only RefreshAggregateStatus lowers it
        // again, once the worst staleness is back to Current.
        _stationModel.PlateAssignmentsChanged
            .ObserveOn(_uiScheduler)
            .Subscribe(_ =>
            {
                NeedsRecalibration = true;
                Log.VM.Info("Plate assignments changed — existing calibration may be stale");
            })
            .AddTo(_subscriptions);

        // Re-subscribe CalibrationStaleness watchers when tabs change
        _stationTabs.ToObservableChangeSet()
            .SubscribeOn(_uiScheduler)
            .ToCollection()
            .Select(tabs =>
                tabs.Count > 0
                    ? tabs.Select(t => ((StationTabVM)t).WhenAnyValue(x => x.CalibrationStaleness).Select(_ => Unit.Default)).Merge()
                    : Observable.Return(Unit.Default))
            .Switch()
            .ObserveOn(_uiScheduler)
            .Subscribe(_ => RefreshAggregateStatus())
            .AddTo(_subscriptions);

        // Keeps StationCount in step with the model and recomputes the effective count and suffix
        // after each change.
        stationModel.Stations
            .Connect()
            .ToCollection()
            .ObserveOn(_uiScheduler)
            .Subscribe(stations =>
            {
                StationCount = stations.Count;
                UpdateEffectiveStationCount();
            })
            .AddTo(_subscriptions);

        // Track multi-station mode for simplified Normal mode header
        this.WhenAnyValue(x => x.IsMultiStationEnabled)
            .Subscribe(multiEnabled =>
            {
                IsSingleStationMode = !multiEnabled;
                ShowStationChrome = multiEnabled;
                UpdateEffectiveStationCount();
            })
            .AddTo(_subscriptions);

        // Single-station status text
        var activeStationObs = this.WhenAnyValue(x => x.SelectedStationTab)
            .Select(tab => tab?.StationId)
            .Select(id => id is not null
                ? stationModel.StationStates.ForStation(id.Value)
                : Observable.Return<StationState?>(null))
            .Switch();

        activeStationObs
            .Select(state =>
                state is not null
                    ? state.Health.ToSingleStationStatusText()
                    : Loc.Service.GetString("Status.Station.NoDevices"))
            .DistinctUntilChanged()
            .ObserveOn(_uiScheduler)
            .Subscribe(text => SingleStationStatusText = text)
            .AddTo(_subscriptions);

        // Resolve the selected station, re-evaluated when station states or the live layout change
        var activeStationModel = this.WhenAnyValue(x => x.SelectedStationTab)
            .CombineLatest(stationModel.StationStates, (tab, _) => tab)
            .CombineLatest(
                _activeSensorPlateLayoutModel.SensorPlateVersionWithLayoutLive
                    .Select(_ => Unit.Default)
                    .StartWith(Unit.Default),
                (tab, _) => tab)
            .Select(tab => tab is not null
                ? stationModel.Stations.Items.FirstOrDefault(s => s.Id == tab.StationId)
                : null);

        // Station version — resolved layout for the selected station
        var versionWithLayoutForSelectedStation = activeStationModel
            .Select(station =>
                station is not null
                    ? deviceLayoutModel.GetVersionWithLayoutForStation(station)
                    : null);

        // Falls back to an empty name when there is no station, no version or no version name.
        versionWithLayoutForSelectedStation
            .Select(vwl => vwl?.Version?.Name ?? string.Empty)
            .DistinctUntilChanged()
            .ObserveOn(_uiScheduler)
            .Subscribe(name => SensorPlateVersionName = name)
            .AddTo(_subscriptions);

        versionWithLayoutForSelectedStation
            .Select(vwl => DeviceDisplayNameFormatter.GetCompositionSummary(vwl?.Version))
            .DistinctUntilChanged()
            .ObserveOn(_uiScheduler)
            .Subscribe(summary => PhysicalDeviceSummary = summary)
            .AddTo(_subscriptions);

        // Shared observable for the selected station's layout
        var layoutForSelectedStation = versionWithLayoutForSelectedStation
            .DistinctUntilChanged();

        // Validation state — derived from device availability and station assignment
        Observable.CombineLatest(
                this.WhenAnyValue(x => x.HasActiveStationDevices),
                layoutForSelectedStation,
                _deviceList.ActiveStationDevices
                    .ToObservableChangeSet()
                    .SubscribeOn(_uiScheduler)
                    .ToCollection()
                    .StartWith(Array.Empty<ISensorPlateDeviceVM>()),
                stationModel.SensorPlateParticipation
                    .DistinctUntilChanged(),
                (hasDevices, versionWithLayout, devices, participation) => (hasDevices, versionWithLayout, devices, participation))
            .Throttle(TimeSpan.FromMilliseconds(200), validationWindowScheduler)
            .ObserveOn(_uiScheduler)
            .Subscribe(x => EvaluateValidation(x.hasDevices, x.versionWithLayout, x.devices, x.participation))
            .AddTo(_subscriptions);

        // Rebuilds the whole Detected Devices list whenever either hardware model changes.
        // StartWith lets the list build as soon as one model has emitted.
        Observable.CombineLatest(
            forcePlateDevicesModel.Devices.Connect().ToCollection()
                .StartWith(Array.Empty<IForcePlateDevice>()),
            pressurePadDevicesModel.Devices.Connect().ToCollection()
                .StartWith(Array.Empty<IPressurePadDevice>()),
            (fp, pp) => (fp, pp))
            .ObserveOn(_uiScheduler)
            .Subscribe(x =>
            {
                // Old view models are disposed before the list is cleared, because the list owns
                // them.
                foreach (var vm in _allDetectedDevicesList) vm.Dispose();
                _allDetectedDevicesList.Clear();

                // Force plates and pressure pads are described together and run through the
                // detection filter chain, which may group or drop them before view models are
                // created.
                var hardwareDevices = x.fp.Cast<IDataDeviceModel>().Concat(x.pp).ToArray();
                var allDevices = hardwareDevices.Select(DeviceDescription.Create).ToArray();
                var filteredDevices = detectionFilterChain.Process(allDevices);

                // Multi-plate groups are split into their force plates and pressure pads so each
                // appears as its own card. Example: one group with 2 force plates and 1 pad, plus
                // one standalone device, yields 4 entries.
                var flattenedDevices = new List<ISensorPlateDevice>();
                foreach (var sp in filteredDevices)
                {
                    if (sp is SensorPlateDeviceMultiPlate mp)
                    {
                        flattenedDevices.AddRange(mp.ForcePlates);
                        foreach (var pad in mp.PressurePads)
                        {
                            flattenedDevices.Add(pad);
                        }
                    }
                    else
                    {
                        flattenedDevices.Add(sp);
                    }
                }

                // Matches a flattened device back to the raw hardware. Devices with no match are
                // skipped, so the card can show fewer entries than were described.
                SensorPlateDeviceWithHardwareDevices? UpstreamMatch(ISensorPlateDevice device)
                {
                    var upstream = DeviceDescription.MatchWithDevice(device, hardwareDevices);
                    return upstream;
                }

                foreach (var device in flattenedDevices)
                {
                    var maybe = UpstreamMatch(device);
                    if (maybe is not null)
                        _allDetectedDevicesList.Add(sensorPlateDeviceVMFactory.CreateSensorPlateDeviceVM(maybe));
                }

                HasDetectedDevices = _allDetectedDevicesList.Count > 0;
                AllDetectedDevicesCount = _allDetectedDevicesList.Count;

                // The summary uses the raw hardware counts, not the number of view models, so it
                // can differ from AllDetectedDevicesCount.
                var fpCount = x.fp.Count;
                var ppCount = x.pp.Count;
                _lastDetectedFpCount = fpCount;
                _lastDetectedPpCount = ppCount;
                DetectedDevicesSummary = BuildDetectedDevicesSummary(fpCount, ppCount);
            })
            .AddTo(_subscriptions);

        // Sync push-up state from model to VM properties
        stationModel.SensorPlateParticipation
            .ObserveOn(_uiScheduler)
            .Subscribe(p =>
            {
                IsSensorPlateParticipationEnabled = p == SensorPlateParticipation.Enabled;
                IsSensorPlateParticipationDisabled = p == SensorPlateParticipation.Disabled;
            })
            .AddTo(_subscriptions);

        // The new value is chosen only from the Enabled flag. Any current value other than Enabled
        // toggles to Enabled.
        _toggleSensorPlateParticipationCommand = ReactiveCommand.Create(() =>
        {
            var newValue = _isSensorPlateParticipationEnabled
                ? SensorPlateParticipation.Disabled
                : SensorPlateParticipation.Enabled;

            // Do NOT set VM properties directly — call the model setter, which
            // pushes back to the VM via the subscription above.
            _stationModel.SetSensorPlateParticipation(newValue);
        });

        // True while at least one force plate or pressure pad is present. DistinctUntilChanged
        // emits only on transitions between having and not having hardware.
        var hasDetectedHardwareObs = Observable.CombineLatest(
                forcePlateDevicesModel.Devices.Connect().ToCollection()
                    .StartWith(Array.Empty<IForcePlateDevice>()),
                pressurePadDevicesModel.Devices.Connect().ToCollection()
                    .StartWith(Array.Empty<IPressurePadDevice>()),
                (fp, pp) => fp.Count > 0 || pp.Count > 0)
            .DistinctUntilChanged();

        // The setup progress child combines layout, station, hardware presence, staleness,
        // selection and calibration state. Its step states and texts are mirrored below.
        _setupProgress = new SetupProgressVM(
            deviceLayoutModel, stationModel,
            hasDetectedHardwareObs, this.WhenAnyValue(x => x.ActiveCalibrationStaleness),
            selectedTabObs, this.WhenAnyValue(x => x.IsSensorPlateCalibrating),
            _uiScheduler);

        _setupProgress.WhenAnyValue(x => x.ShowSetupProgress)
            .ObserveOn(_uiScheduler)
            .Subscribe(v => ShowSetupProgress = v)
            .AddTo(_subscriptions);

        _setupProgress.WhenAnyValue(x => x.SetupStepVersion)
            .ObserveOn(_uiScheduler)
            .Subscribe(v => SetupStepVersion = v)
            .AddTo(_subscriptions);

        _setupProgress.WhenAnyValue(x => x.SetupStepDetect)
            .ObserveOn(_uiScheduler)
            .Subscribe(v => SetupStepDetect = v)
            .AddTo(_subscriptions);

        _setupProgress.WhenAnyValue(x => x.SetupStepAssign)
            .ObserveOn(_uiScheduler)
            .Subscribe(v => SetupStepAssign = v)
            .AddTo(_subscriptions);

        _setupProgress.WhenAnyValue(x => x.SetupStepCalibrate)
            .ObserveOn(_uiScheduler)
            .Subscribe(v => SetupStepCalibrate = v)
            .AddTo(_subscriptions);

        _setupProgress.WhenAnyValue(x => x.SetupGuidanceText)
            .ObserveOn(_uiScheduler)
            .Subscribe(v => SetupGuidanceText = v)
            .AddTo(_subscriptions);

        _setupProgress.WhenAnyValue(x => x.SetupCompletionMessage)
            .ObserveOn(_uiScheduler)
            .Subscribe(v => SetupCompletionMessage = v)
            .AddTo(_subscriptions);

        // Subscribe to PlateDistributionCoordinator for aggregate status
        plateDistributionCoordinator.DistributionState
            .ObserveOn(_uiScheduler)
            .Subscribe(result =>
            {
                _latestDistributionResult = result;
                RefreshAggregateStatus();
            })
            .AddTo(_subscriptions);

        // Station states are ignored while a station switch is in progress. Because CombineLatest
        // re-emits when switching turns false, the latest states are applied once the switch ends.
        // The 50 ms throttle collapses rapid bursts.
        stationModel.StationStates
            .CombineLatest(stationModel.IsSwitchingStationObs, (states, switching) => (states, switching))
            .Where(x => !x.switching)
            .Select(x => x.states)
            .Throttle(TimeSpan.FromMilliseconds(50), _uiScheduler)
            .ObserveOn(_uiScheduler)
            .Subscribe(states =>
            {
                _latestStationStates = states;
                RefreshAggregateStatus();
            })
            .AddTo(_subscriptions);

        // Maps each status action to a handler. Calibrate runs the calibration child's command,
        // configure targets a specific station, and several actions just expand the position and
        // sensor-plate cards.
        _dispatcher = new StationStatusActionDispatcher(
            () => _stationCalibration.CalibrateSensorPlateCommand?.Execute(null),
            stationId => ConfigureDeviceForStation(stationId),
            () => IsPositionAssignmentExpanded = true,
            () => IsSensorPlateCardExpanded = true,
            originStationId => ApplySwitchToAutoDetect(originStationId),
            () => { IsPositionAssignmentExpanded = true; IsSensorPlateCardExpanded = true; },
            () => { IsPositionAssignmentExpanded = true; IsSensorPlateCardExpanded = true; });

        // Acts on the highest-ranked status item only. Its station id falls back to the selected
        // tab, then to Guid.Empty, and an item without an action does nothing.
        var aggregateStatusActionCommand = ReactiveCommand.Create(
            () =>
            {
                var top = StatusItems.FirstOrDefault();
                if (top?.Action is null) return;
                var stationId = top.StationId ?? _selectedStationTab?.StationId ?? Guid.Empty;
                _dispatcher.Execute(top.Action.Value, stationId);
            });

        aggregateStatusActionCommand.ThrownExceptions
            .Subscribe(ex => Log.VM.Error(ex, "AggregateStatusAction command failed"))
            .AddTo(_subscriptions);

        // Added to the subscriptions so it is disposed together with them.
        aggregateStatusActionCommand.AddTo(_subscriptions);

        AggregateStatusActionCommand = aggregateStatusActionCommand;

        // Runs once up front so the aggregate properties start consistent. With no station states
        // yet, they are cleared.
        RefreshAggregateStatus();

        // Unsubscribed in Dispose, because the localization service would otherwise keep this
        // instance reachable.
        Loc.Service.CultureChanged += OnCultureChanged;
    }

    // Child VM references
    public ISetupProgressVM SetupProgress => _setupProgress;
    public IStationCalibrationVM StationCalibration => _stationCalibration;
    public IStationDeviceListVM DeviceList => _deviceList;
    public IPlateAssignmentVM PlateAssignment => _plateAssignment;
    public IStationManagementVM Management => _management;

    /// <summary>
    /// Switches the model to auto-detect and then applies the detected version. Guid.Empty is
    /// passed as null. A persistence failure is only logged, and the sensor-plate card is expanded
    /// regardless.
    /// </summary>
    private void ApplySwitchToAutoDetect(Guid originStationId)
    {
        _stationModel.SetPlateConfigurationSource(ConfigurationSource.AutoDetect);
        var clearResult = _sensorPlateConfigurationModel?.ApplyDetectedVersion(
            originStationId != Guid.Empty ? originStationId : (Guid?)null);
        if (clearResult is ApplyDetectedVersionResult.PersistenceFailed failed)
        {
            Log.VM.Error(failed.Cause, "Failed to persist detected sensor plate version");
        }
        IsSensorPlateCardExpanded = true;
    }

    /// <summary>
    /// Configures the plates assigned to one station. An unknown station, or one with no plates,
    /// falls back to the calibration child's configure command. No matching connected hardware, or
    /// an empty filter result, returns silently.
    /// </summary>
    private void ConfigureDeviceForStation(Guid stationId)
    {
        var station = _stationModel.Stations.Items.FirstOrDefault(s => s.Id == stationId);
        if (station is null)
        {
            _stationCalibration.ConfigureSensorPlateCommand?.Execute(null);
            return;
        }

        // Build plate identifier sets directly from station model
        var stationFpIds = new HashSet<string>(station.ForcePlateIdentifiers, StringComparer.OrdinalIgnoreCase);
        var stationPpIds = new HashSet<string>(station.PressurePadIdentifiers, StringComparer.OrdinalIgnoreCase);

        // A station that exists but has neither force plates nor pressure pads assigned takes the
        // same fallback as an unknown station.
        if (stationFpIds.Count == 0 && stationPpIds.Count == 0)
        {
            _stationCalibration.ConfigureSensorPlateCommand?.Execute(null);
            return;
        }

        // Build hardware devices matching the station's assigned plates
        var hardwareDevices = _forcePlateDevicesModel.Devices.Items
            .Where(fp => stationFpIds.Contains(fp.Identifier.ToStringId()))
            .Cast<IDataDeviceModel>()
            .Concat(_pressurePadDevicesModel.Devices.Items
                .Where(pp => stationPpIds.Contains(pp.Identifier.ToStringId()))
                .Cast<IDataDeviceModel>())
            .ToArray();

        // Assigned identifiers that are not currently connected are filtered out above. If none
        // remain, nothing is configured.
        if (hardwareDevices.Length == 0)
            return;

        // Convert to SensorPlateDevice model and create VM
        var allDevices = hardwareDevices.Select(DeviceDescription.Create).ToArray();
        var filteredDevices = _detectionFilterChain.Process(allDevices);
        // Only the first device produced by the filter chain is configured, even when the
        // station's hardware yields several.
        var sensorPlateDevice = filteredDevices.FirstOrDefault();

        if (sensorPlateDevice is null)
            return;

        // The version comes from a multi-plate group or a pressure pad that carries one. Any other
        // device type gets a null version.
        var sensorVersion = (sensorPlateDevice as SensorPlateDeviceMultiPlate)?.SensorPlateVersion
                           ?? (sensorPlateDevice as SensorPlateDevicePressurePadWithVersion)?.SensorPlateVersion;
        var match = new SensorPlateDeviceWithHardwareDevices(sensorPlateDevice, sensorVersion, hardwareDevices);

        // The view model exists only for this call and is disposed when the method returns.
        using var deviceVm = _sensorPlateDeviceVMFactory.CreateSensorPlateDeviceVM(match);

        try
        {
            deviceVm.ConfigureHardwareDeviceCommand?.Execute(null);
        }
        catch (Exception ex)
        {
            Log.VM.Warn(ex, $"Configuration failed for '{deviceVm.Name}'");
        }
    }

    public bool IsMultiStationLicensed
    {
        get => _isMultiStationLicensed;
        private set => this.RaiseAndSetIfChanged(ref _isMultiStationLicensed, value);
    }

    public bool IsMultiStationEnabled
    {
        get => _isMultiStationEnabled;
        private set => this.RaiseAndSetIfChanged(ref _isMultiStationEnabled, value);
    }

    public bool IsMultiStationUserEnabled
    {
        get => _isMultiStationUserEnabled;
        // Turning the user flag on switches to DualHandedness through the Configuration setter.
        // Turning it off applies Single through the Configuration setter as well.
        set
        {
            // Returning on an unchanged value keeps a repeated set from re-applying the
            // configuration to the model.
            if (_isMultiStationUserEnabled == value) return;
            this.RaiseAndSetIfChanged(ref _isMultiStationUserEnabled, value);
            if (value) Configuration = StationConfiguration.DualHandedness;
            else Configuration = StationConfiguration.Single;
        }
    }

    public ReadOnlyObservableCollection<IStationTabVM> StationTabs => _stationTabs;

    /// <summary>
    /// The model is updated before the field is set and change notifications are raised. SwitchMode
    /// is read back afterwards, because ApplyConfiguration may change the model's switch mode.
    /// Setting SwitchMode then calls SetSwitchMode with that same value.
    /// </summary>
    public StationConfiguration Configuration
    {
        get => _configuration;
        set
        {
            if (_configuration == value) return;
            _stationModel.ApplyConfiguration(value);
            this.RaiseAndSetIfChanged(ref _configuration, value);
            IsDualHandednessMode = value == StationConfiguration.DualHandedness;
            SwitchMode = _stationModel.SwitchMode;
        }
    }

    public bool IsDualHandednessMode
    {
        get => _isDualHandednessMode;
        private set => this.RaiseAndSetIfChanged(ref _isDualHandednessMode, value);
    }

    public IStationTabVM? SelectedStationTab
    {
        get => _selectedStationTab;
        set
        {
            if (_selectedStationTab == value) return;
            // Ignores writes while OnBaselineSwitchDialogResult is applying a confirmed tab, so a
            // re-entrant set during the change notification cannot reopen the dialog.
            if (_isSuppressingTabSwitch) return;

            // During a baseline run, a tab change is deferred to a confirmation dialog and the
            // current selection stays in place. Only an OK result applies the requested tab,
            // through OnBaselineSwitchDialogResult.
            if (_isBaselineInProgress && _selectedStationTab != null)
            {
                var stationName = _selectedStationTab.Name ?? "current station";
                var previousTab = _selectedStationTab;
                var requestedTab = value;

                // The callback captures both tabs, so the answer is applied to the switch that was
                // requested even if other events occur before the dialog closes.
                var callback = new GalaSoft.MvvmLight.Messaging.NotificationMessageAction<MessageBoxResult>(
                    string.Empty,
                    result => OnBaselineSwitchDialogResult(result, previousTab, requestedTab));

                Messenger.Default.Send(new TelnoRenQuestionDialogMessage(
                    "Baseline In Progress",
                    Loc.Service.GetFormattedString("Settings.Station.Baseline.SwitchWarning", stationName),
                    MessageBoxButton.OkCancel,
                    callback));
                return;
            }

            this.RaiseAndSetIfChanged(ref _selectedStationTab, value);
        }
    }

    public StationSwitchMode SwitchMode
    {
        get => _switchMode;
        set
        {
            if (_switchMode == value) return;
            // The field and its notification are updated before the model call, so bindings
            // reflect the new mode even while the model is applying it.
            this.RaiseAndSetIfChanged(ref _switchMode, value);
            _stationModel.SetSwitchMode(value);
        }
    }

    // Station count for UI binding
    public int StationCount
    {
        get => _stationCount;
        private set => this.RaiseAndSetIfChanged(ref _stationCount, value);
    }

    /// <summary>Provided-state-aware station count — always 1 in Normal mode, actual count in MultiStation mode.</summary>
    public int EffectiveStationCount
    {
        get => _effectiveStationCount;
        private set => this.RaiseAndSetIfChanged(ref _effectiveStationCount, value);
    }

    /// <summary>Station count suffix — empty unless in MultiStation mode with more than one station.</summary>
    public string StationCountSuffix
    {
        get => _stationCountSuffix;
        private set => this.RaiseAndSetIfChanged(ref _stationCountSuffix, value);
    }

    /// <summary>
    /// Example: multi-station on with 3 stations gives count 3 and a suffix formatted with 3.
    /// Multi-station off with 3 stations gives count 1 and an empty suffix. Multi-station on with 1
    /// station gives count 1 and no suffix.
    /// </summary>
    private void UpdateEffectiveStationCount()
    {
        EffectiveStationCount = IsMultiStationEnabled ? _stationCount : 1;
        StationCountSuffix = IsMultiStationEnabled && _stationCount > 1
            ? Loc.Service.GetFormattedString("Settings.SensorPlate.InstanceCount.Suffix", _stationCount)
            : string.Empty;
    }

    /// <summary>
    /// Rebuilds the text that depends on localization, using the cached hardware counts, because
    /// those texts are not refreshed until the next device emission.
    /// </summary>
    private void OnCultureChanged(object sender, CultureInfo e)
    {
        UpdateEffectiveStationCount();
        DetectedDevicesSummary = BuildDetectedDevicesSummary(_lastDetectedFpCount, _lastDetectedPpCount);
    }

    /// <summary>
    /// Example: (0,0) gives an empty string, (2,0) the "many force plates" text with 2, (0,1) the
    /// single pad text, and (1,1) falls through to the mixed text with the total 2.
    /// </summary>
    private string BuildDetectedDevicesSummary(int fpCount, int ppCount) =>
        (fpCount, ppCount) switch
        {
            (0, 0) => string.Empty,
            (1, 0) => Loc.Service.GetString("Settings.Station.DevicesSummary.ForcePlate.One"),
            (> 1, 0) => Loc.Service.GetFormattedString("Settings.Station.DevicesSummary.ForcePlate.Many", fpCount),
            (0, 1) => Loc.Service.GetString("Settings.Station.DevicesSummary.PressurePad.One"),
            (0, > 1) => Loc.Service.GetFormattedString("Settings.Station.DevicesSummary.PressurePad.Many", ppCount),
            _      => Loc.Service.GetFormattedString("Settings.Station.DevicesSummary.Mixed", fpCount + ppCount),
        };

    // Commands
    public ICommand AddStationCommand => _addStationCommand;
    public ICommand RemoveStationCommand => _removeStationCommand;
    public ICommand ManageStationsCommand => _manageStationsCommand;
    public ICommand ConfigureSensorPlateCommand => _configureSensorPlateCommand;
    /// <summary>
    /// Forwards the calibration child's command, so this property reflects whatever command
    /// instance that child exposes.
    /// </summary>
    public ICommand CalibrateSensorPlateCommand => _stationCalibration.CalibrateSensorPlateCommand;
    public ICommand DiagnosticsSensorPlateCommand => _diagnosticsSensorPlateCommand;

    public bool CanDiagnostics
    {
        get => _canDiagnostics;
        private set => this.RaiseAndSetIfChanged(ref _canDiagnostics, value);
    }

    // Computed flat properties
    public bool HasActiveStationDevices
    {
        get => _hasActiveStationDevices;
        private set => this.RaiseAndSetIfChanged(ref _hasActiveStationDevices, value);
    }
    /// <summary>
    /// The device list child owns this collection. This view model only exposes it and reads it in
    /// the configure and diagnostics commands.
    /// </summary>
    public ReadOnlyObservableCollection<ISensorPlateDeviceVM> ActiveStationSensorPlateDevices => _deviceList.ActiveStationDevices;

    // Detected Devices card
    public ReadOnlyObservableCollection<ISensorPlateDeviceVM> AllDetectedDevices => _allDetectedDevices;

    public int AllDetectedDevicesCount
    {
        get => _allDetectedDevicesCount;
        private set => this.RaiseAndSetIfChanged(ref _allDetectedDevicesCount, value);
    }

    public bool HasDetectedDevices
    {
        get => _hasDetectedDevices;
        private set => this.RaiseAndSetIfChanged(ref _hasDetectedDevices, value);
    }

    public string DetectedDevicesSummary
    {
        get => _detectedDevicesSummary;
        private set => this.RaiseAndSetIfChanged(ref _detectedDevicesSummary, value);
    }

    public bool IsAllStationsReady
    {
        get => _isAllStationsReady;
        private set => this.RaiseAndSetIfChanged(ref _isAllStationsReady, value);
    }

    /// <summary>True when plate assignments changed since last calibration.</summary>
    public bool NeedsRecalibration
    {
        get => _needsRecalibration;
        private set => this.RaiseAndSetIfChanged(ref _needsRecalibration, value);
    }

    /// <summary>Reason for last station switch, for UI display.</summary>
    public string? LastSwitchReason
    {
        get => _lastSwitchReason;
        private set => this.RaiseAndSetIfChanged(ref _lastSwitchReason, value);
    }

    /// <summary>User-visible calibration status text.</summary>
    public string CalibrationStatusText
    {
        get => _calibrationStatusText;
        private set => this.RaiseAndSetIfChanged(ref _calibrationStatusText, value);
    }

    /// <summary>True when any station has a staleness reason to warn about.</summary>
    public bool ShowCalibrationWarning
    {
        get => _showCalibrationWarning;
        private set => this.RaiseAndSetIfChanged(ref _showCalibrationWarning, value);
    }

    /// <summary>Worst-case staleness across all stations for header display.</summary>
    public CalibrationStaleness ActiveCalibrationStaleness
    {
        get => _activeCalibrationStaleness;
        private set => this.RaiseAndSetIfChanged(ref _activeCalibrationStaleness, value);
    }

    public PlateValidationState ValidationState
    {
        get => _validationState;
        private set => this.RaiseAndSetIfChanged(ref _validationState, value);
    }

    public ReadOnlyObservableCollection<string> ValidationMessages => _validationMessages;

    public bool ShowLayoutPanel
    {
        get => _showLayoutPanel;
        set => this.RaiseAndSetIfChanged(ref _showLayoutPanel, value);
    }

    public ICommand ToggleLayoutPanelCommand => _toggleLayoutPanelCommand;

    public bool ShowSetupProgress
    {
        get => _showSetupProgress;
        private set => this.RaiseAndSetIfChanged(ref _showSetupProgress, value);
    }

    public SetupStepState SetupStepVersion
    {
        get => _setupStepVersion;
        private set => this.RaiseAndSetIfChanged(ref _setupStepVersion, value);
    }

    public SetupStepState SetupStepDetect
    {
        get => _setupStepDetect;
        private set => this.RaiseAndSetIfChanged(ref _setupStepDetect, value);
    }

    public SetupStepState SetupStepAssign
    {
        get => _setupStepAssign;
        private set => this.RaiseAndSetIfChanged(ref _setupStepAssign, value);
    }

    public SetupStepState SetupStepCalibrate
    {
        get => _setupStepCalibrate;
        private set => this.RaiseAndSetIfChanged(ref _setupStepCalibrate, value);
    }

    public bool IsSensorPlateCalibrating
    {
        get => _isSensorPlateCalibrating;
        private set => this.RaiseAndSetIfChanged(ref _isSensorPlateCalibrating, value);
    }

    public string SetupGuidanceText
    {
        get => _setupGuidanceText;
        private set => this.RaiseAndSetIfChanged(ref _setupGuidanceText, value);
    }

    public string SetupCompletionMessage
    {
        get => _setupCompletionMessage;
        private set => this.RaiseAndSetIfChanged(ref _setupCompletionMessage, value);
    }

    public bool IsSensorPlateParticipationEnabled
    {
        get => _isSensorPlateParticipationEnabled;
        private set => this.RaiseAndSetIfChanged(ref _isSensorPlateParticipationEnabled, value);
    }

    public bool IsSensorPlateParticipationDisabled
    {
        get => _isSensorPlateParticipationDisabled;
        private set => this.RaiseAndSetIfChanged(ref _isSensorPlateParticipationDisabled, value);
    }

    public ICommand ToggleSensorPlateParticipationCommand => _toggleSensorPlateParticipationCommand;

    public bool IsSingleStationMode
    {
        get => _isSingleStationMode;
        private set => this.RaiseAndSetIfChanged(ref _isSingleStationMode, value);
    }

    public bool ShowStationChrome
    {
        get => _showStationChrome;
        private set => this.RaiseAndSetIfChanged(ref _showStationChrome, value);
    }

    public string SingleStationStatusText
    {
        get => _singleStationStatusText;
        private set => this.RaiseAndSetIfChanged(ref _singleStationStatusText, value);
    }
    // Flat station/layout summary
    public string SensorPlateVersionName
    {
        get => _sensorPlateVersionName;
        private set => this.RaiseAndSetIfChanged(ref _sensorPlateVersionName, value);
    }

    public string PhysicalDeviceSummary
    {
        get => _physicalDeviceSummary;
        private set => this.RaiseAndSetIfChanged(ref _physicalDeviceSummary, value);
    }

    public bool IsSensorPlateCardExpanded
    {
        get => _isSensorPlateCardExpanded;
        set => this.RaiseAndSetIfChanged(ref _isSensorPlateCardExpanded, value);
    }

    private bool _isPositionAssignmentExpanded;

    public bool IsPositionAssignmentExpanded
    {
        get => _isPositionAssignmentExpanded;
        set => this.RaiseAndSetIfChanged(ref _isPositionAssignmentExpanded, value);
    }

    public StatusSeverity AggregateStatusSeverity
    {
        get => _aggregateStatusSeverity;
        private set => this.RaiseAndSetIfChanged(ref _aggregateStatusSeverity, value);
    }

    public string AggregateStatusText
    {
        get => _aggregateStatusText;
        private set => this.RaiseAndSetIfChanged(ref _aggregateStatusText, value);
    }

    public string AggregateStatusDetail
    {
        get => _aggregateStatusDetail;
        private set => this.RaiseAndSetIfChanged(ref _aggregateStatusDetail, value);
    }

    public bool HasActionableStatus
    {
        get => _hasActionableStatus;
        private set => this.RaiseAndSetIfChanged(ref _hasActionableStatus, value);
    }

    public ICommand AggregateStatusActionCommand { get; }

    public string AggregateStatusActionLabel
    {
        get => _aggregateStatusActionLabel;
        private set => this.RaiseAndSetIfChanged(ref _aggregateStatusActionLabel, value);
    }

    public ImmutableArray<StatusItem> StatusItems
    {
        get => _statusItems;
        private set => this.RaiseAndSetIfChanged(ref _statusItems, value);
    }

    // Baseline state push-up
    public bool IsBaselineInProgress
    {
        get => _isBaselineInProgress;
        private set => this.RaiseAndSetIfChanged(ref _isBaselineInProgress, value);
    }

    public string? BaselineStationName
    {
        get => _baselineStationName;
        private set => this.RaiseAndSetIfChanged(ref _baselineStationName, value);
    }

    /// <summary>
    /// Runs from the dialog callback sent by the SelectedStationTab setter during a baseline run.
    /// </summary>
    private void OnBaselineSwitchDialogResult(MessageBoxResult result, IStationTabVM previousTab, IStationTabVM? requestedTab)
    {
        // The dialog is sent with OkCancel buttons, and only MessageBoxResult.OK applies the
        // switch. Any other result keeps the previous tab.
        if (result == MessageBoxResult.OK)
        {
            // Writing the field with RaiseAndSetIfChanged bypasses the setter's baseline check.
            // The flag is reset in finally, so an exception from a change handler cannot leave tab
            // switching blocked.
            _isSuppressingTabSwitch = true;
            try
            {
                this.RaiseAndSetIfChanged(ref _selectedStationTab, requestedTab, nameof(SelectedStationTab));
            }
            finally
            {
                _isSuppressingTabSwitch = false;
            }
        }
    }

    /// <summary>
    /// In dual-handedness mode, a confirmation dialog precedes the switch to Single, and only OK
    /// applies it. Otherwise the command switches straight to DualHandedness without asking.
    /// </summary>
    private void ExecuteManageStations()
    {
        if (IsDualHandednessMode)
        {
            var remove = new GalaSoft.MvvmLight.Messaging.NotificationMessageAction<MessageBoxResult>(
                string.Empty,
                result => { if (result == MessageBoxResult.OK) Configuration = StationConfiguration.Single; });

            Messenger.Default.Send(new TelnoRenQuestionDialogMessage(
                "Remove Station",
                "Remove the second station? Plates will be unassigned.",
                MessageBoxButton.OkCancel,
                remove));
        }
        else
        {
            Configuration = StationConfiguration.DualHandedness;
        }
    }

    /// <summary>
    /// Prefers the composite device view model and otherwise takes the first connected active
    /// device. If neither exists, the command does nothing, and a failure while configuring is only
    /// logged.
    /// </summary>
    private void ExecuteConfigureSensorPlate()
    {
        var device = _deviceList.CompositeDeviceVM
                     ?? ActiveStationSensorPlateDevices.FirstOrDefault(d => d.IsConnected);
        if (device is null) return;

        try
        {
            device.ConfigureHardwareDeviceCommand?.Execute(null);
        }
        catch (Exception ex)
        {
            Log.VM.Warn(ex, $"Configuration failed for '{device.Name}'");
        }
    }

    /// <summary>
    /// Picks the first device that has sensor-edge diagnostics enabled. If that device is
    /// disconnected, no other device is tried.
    /// </summary>
    private void ExecuteDiagnosticsSensorPlate()
    {
        var device = ActiveStationSensorPlateDevices.FirstOrDefault(d => d.EnableSensorEdgeDiagnostics);
        if (device is not null && device.IsConnected)
            device.DiagnosticsCommand?.Execute(null);
    }

    private void ExecuteToggleLayoutPanel()
    {
        ShowLayoutPanel = !ShowLayoutPanel;
    }

    /// <summary>
    /// Creates a new device layout from the selected station's version and stamps it with the tab's
    /// force-plate slots and the station's pressure-pad slots before saving it. The station's
    /// layout id is updated and stations are saved only when the id differs.
    /// </summary>
    private void EnsureStationDeviceLayout()
    {
        var tab = SelectedStationTab;
        if (tab is null) return;

        var station = _stationModel.Stations.Items.FirstOrDefault(s => s.Id == tab.StationId);
        var versionWithLayout = station is not null
            ? _deviceLayoutModel.GetVersionWithLayoutForStation(station)
            : null;
        // Without a resolved version there is nothing to build a layout from, so the active layout
        // is left unchanged.
        if (versionWithLayout?.Version is null)
        {
            Log.VM.Debug("Skipping layout creation: no sensor plate version available");
            return;
        }

        // These counts are used only in the log line at the end.
        var assignedForcePlates = tab.AssignedForcePlates.Count;
        var assignedPressurePads = tab.AssignedPressurePads.Count;

        _activeSensorPlateLayoutModel.CreateAndSetDeviceLayoutSettings(
            versionWithLayout.Version,
            null,
            true);

        // The layout is re-read after creation, so the stamping applies to the settings the layout
        // model now holds as latest.
        var settings = _activeSensorPlateLayoutModel.ActiveLayout.Latest();
        if (settings is not null)
        {
            var assignedSlots = new List<PlateSlotAssignment>(tab.ForcePlateSlots ?? Array.Empty<PlateSlotAssignment>());
            assignedSlots.AddRange(station?.PressurePadSlots ?? Array.Empty<PlateSlotAssignment>());
            DeviceLayoutSettingFactory.StampSlotIdentifiers(settings, assignedSlots, tab.Name);
            _activeSensorPlateLayoutModel.SetAndSaveDeviceLayoutSettings(settings, false);

            if (station is not null && station.DeviceLayoutId != settings.DeviceLayoutId)
            {
                station.DeviceLayoutId = settings.DeviceLayoutId;
                _stationModel.SaveStations();
            }
        }

        Log.VM.Info($"Ensured DeviceLayoutSetting for station '{tab.Name}' (FP={assignedForcePlates}, PP={assignedPressurePads})");
    }

    /// <summary>
    /// Checks run in a fixed order, and the first match wins: disabled participation, then no
    /// version, then no devices, then disconnected devices, then the version comparison. Each
    /// branch clears earlier messages first, so exactly one state and its messages are shown.
    /// </summary>
    private void EvaluateValidation(
        bool hasDevices,
        ISensorPlateVersionWithDeviceLayout? versionWithLayout,
        IReadOnlyCollection<ISensorPlateDeviceVM> devices,
        SensorPlateParticipation participation)
    {
        _validationMessagesList.Clear();

        if (participation == SensorPlateParticipation.Disabled)
        {
            ValidationState = PlateValidationState.Info;
            _validationMessagesList.Add(Loc.Service.GetString("Settings.Station.SensorPlatesDisabledForCapture"));
            return;
        }

        if (versionWithLayout?.Version is null)
        {
            ValidationState = PlateValidationState.Checking;
            _validationMessagesList.Add("Waiting for version selection…");
            return;
        }

        var versionName = versionWithLayout.Version.Name ?? "selected version";

        // Missing devices stay in the Checking state. The message distinguishes a station that has
        // assigned plates which are not connected from one with nothing assigned.
        if (!hasDevices || devices.Count == 0)
        {
            ValidationState = PlateValidationState.Checking;
            var hasAssignedPlates = SelectedStationTab?.AssignedForcePlates?.Count > 0
                                   || SelectedStationTab?.AssignedPressurePads?.Count > 0;
            _validationMessagesList.Add(hasAssignedPlates
                ? "⚠ Assigned plates are not connected"
                : "⚠ No sensor plate detected");
            return;
        }

        // Check connectivity first — disconnected hardware shows Checking (gray), not Error (red)
        var disconnectedDevices = devices.Where(d => !d.IsConnected).ToList();
        if (disconnectedDevices.Count > 0)
        {
            ValidationState = PlateValidationState.Checking;
            foreach (var d in disconnectedDevices)
                _validationMessagesList.Add($"⚠ {d.Name}: disconnected");
            return;
        }

        // Counts physical plates, so a multi-plate group counts as its force plates plus its pads.
        // Example: a group with 3 plates and one single device gives 4, shown as "4 plates". A
        // count of 1 drops the plural "s".
        var matchCount = devices.Sum(d =>
            d.DescAndDevices.SensorPlateDevice is SensorPlateDeviceMultiPlate mp
                ? mp.ForcePlates.Count + mp.PressurePads.Count
                : 1);

        // Only the first non-null detected version is compared. Other devices reporting different
        // versions do not affect the result.
        var detectedVersion = devices
            .Select(d => d.DescAndDevices.SensorPlateVersionDetected)
            .FirstOrDefault(v => v is not null);

        if (detectedVersion is not null && versionWithLayout.Version.Equals(detectedVersion))
        {
            ValidationState = PlateValidationState.Valid;
            _validationMessagesList.Add($"✓ {matchCount} plate{(matchCount != 1 ? "s" : "")} detected — matches {versionName}");
        }
        else if (detectedVersion is not null)
        {
            var detectedName = detectedVersion.Name ?? "unknown";
            ValidationState = PlateValidationState.Error;
            _validationMessagesList.Add(
                $"⚠ {matchCount} plate{(matchCount != 1 ? "s" : "")} detected ({detectedName}) — does not match {versionName}");
        }
        else
        {
            ValidationState = PlateValidationState.Valid;
            _validationMessagesList.Add($"✓ {matchCount} plate{(matchCount != 1 ? "s" : "")} detected");
        }
    }

    /// <summary>
    /// Takes the worst staleness from two sources, the latest station states and the tab view
    /// models, using the enum's ordering. Example: states worst Recommended and tabs worst
    /// Mandatory give Mandatory. With no states and no tabs, the result is Current.
    /// </summary>
    private void RefreshAggregateStatus()
    {
        // Compute worst-case calibration staleness across all stations
        var worst = _latestStationStates.Count > 0
            ? _latestStationStates.Max(s => s.CalibrationStaleness)
            : CalibrationStaleness.Current;
        var tabWorst = _stationTabs.Count > 0
            ? _stationTabs.Max(t => t.CalibrationStaleness)
            : CalibrationStaleness.Current;
        var finalWorst = worst > tabWorst ? worst : tabWorst;
        ActiveCalibrationStaleness = finalWorst;
        ShowCalibrationWarning = finalWorst != CalibrationStaleness.Current;
        CalibrationStatusText = finalWorst switch
        {
            CalibrationStaleness.Recommended => Loc.Service.GetString("Settings.Station.CalibrationStale"),
            CalibrationStaleness.Mandatory => Loc.Service.GetString("Settings.Station.CalibrationHardwareChanged"),
            _ => string.Empty,
        };
        // This is the only place NeedsRecalibration is lowered, and only when every source reports
        // Current.
        if (finalWorst == CalibrationStaleness.Current) NeedsRecalibration = false;

        // With no station states, the staleness values above are kept, but every aggregate status
        // property is cleared.
        if (_latestStationStates.Count == 0)
        {
            StatusItems = ImmutableArray<StatusItem>.Empty;
            AggregateStatusSeverity = default;
            AggregateStatusText = string.Empty;
            AggregateStatusDetail = string.Empty;
            HasActionableStatus = false;
            AggregateStatusActionLabel = string.Empty;
            return;
        }

        var stationItems = new List<(StatusItem item, string stationName)>();
        // Station names prefix messages only in multi-station mode with more than one state.
        // Otherwise the name is null, and FormatStatusItem leaves the text unprefixed.
        var isMultiStation = IsMultiStationEnabled && _latestStationStates.Count > 1;

        foreach (var rawState in _latestStationStates)
        {
            var state = rawState;
            // A with-expression copies the state with the distributed confidence, so the cached
            // _latestStationStates entries stay unchanged.
            if (_latestDistributionResult?.StationAssignments.TryGetValue(rawState.StationId, out var assignment) == true)
                state = rawState with { AssignmentConfidence = assignment.Confidence };

            foreach (var item in _statusAggregator.Evaluate(state))
            {
                stationItems.Add((item, isMultiStation ? rawState.Name : null!));
            }
        }

        // Re-sort globally by severity DESC + ID ASC
        stationItems.Sort((a, b) =>
        {
            if (b.item.Severity == a.item.Severity)
                return a.item.Id.CompareTo(b.item.Id);
            return b.item.Severity.CompareTo(a.item.Severity);
        });

        var sorted = stationItems.Select(s => s.item).ToList();
        // Wraps the new array as an ImmutableArray without copying it. The array is not referenced
        // anywhere else afterwards.
        StatusItems = ImmutableCollectionsMarshal.AsImmutableArray(sorted.ToArray());

        if (sorted.Count > 0)
        {
            var top = sorted[0];
            AggregateStatusSeverity = top.Severity;
            // Indexes stationItems, which is still in the same order as sorted, so the top item is
            // formatted together with its station name.
            AggregateStatusText = FormatStatusItem(stationItems[0]);
            var topDetail = Loc.Service.GetString(top.MessageKey + ".Detail");
            // The detail is used only when the lookup returns something other than the key text
            // itself. Otherwise the second-ranked item's formatted text is shown, or an empty
            // string when there is only one item.
            AggregateStatusDetail = topDetail is not null && topDetail != top.MessageKey + ".Detail"
                ? topDetail
                : (stationItems.Count > 1 ? FormatStatusItem(stationItems[1]) : string.Empty);
            HasActionableStatus = top.Action.HasValue && top.Action is not StatusActionType.None;
            // Configure, assign-plates, set-positions and auto-detect actions get their own
            // labels. Every other non-null action gets the view-plate-status label, and a null
            // action gets no label.
            AggregateStatusActionLabel = top.Action switch
            {
                StatusActionType.None => string.Empty,
                StatusActionType.ConfigureDevice => Loc.Service.GetString("Status.SensorPlates.Action.Configure"),
                StatusActionType.AssignPlates => Loc.Service.GetString("Status.SensorPlates.Action.AssignPlates"),
                StatusActionType.ConfigureStation => Loc.Service.GetString("Status.SensorPlates.Action.SetPositions"),
                StatusActionType.SwitchToAutoDetect => Loc.Service.GetString("Status.SensorPlates.Action.SwitchToAutoDetect"),
                StatusActionType.CalibrateDevice => Loc.Service.GetString("Status.SensorPlates.Action.ViewPlateStatus"),
                StatusActionType.ConfigurePosition => Loc.Service.GetString("Status.SensorPlates.Action.ViewPlateStatus"),
                StatusActionType.ViewLayout => Loc.Service.GetString("Status.SensorPlates.Action.ViewPlateStatus"),
                { } => Loc.Service.GetString("Status.SensorPlates.Action.ViewPlateStatus"),
                _ => string.Empty,
            };
        }
        else
        {
            AggregateStatusSeverity = default;
            AggregateStatusText = string.Empty;
            AggregateStatusDetail = string.Empty;
            HasActionableStatus = false;
            AggregateStatusActionLabel = string.Empty;
        }
    }

    /// <summary>
    /// Formats the item's message with its arguments, then wraps it with the station prefix text
    /// only when a station name is present.
    /// </summary>
    internal static string FormatStatusItem((StatusItem item, string stationName) stationItem)
    {
        var key = stationItem.item.MessageKey;
        var args = stationItem.item.MessageArgs.ToArray();
        var formatted = Loc.Service.GetFormattedString(key, args);
        return stationItem.stationName is not null
            ? Loc.Service.GetFormattedString("Status.SensorPlates.StationPrefixed", stationItem.stationName, formatted)
            : formatted;
    }

    /// <summary>
    /// Calling Dispose repeatedly is harmless because of the flag, which is set in finally, so a
    /// failure partway through still marks the instance disposed. The detected-device list is
    /// cleared on the UI scheduler because it is bound to the view.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            _addStationCommand.Dispose();
            _removeStationCommand.Dispose();
            _configureSensorPlateCommand.Dispose();
            _diagnosticsSensorPlateCommand.Dispose();
            _manageStationsCommand.Dispose();
            _toggleLayoutPanelCommand.Dispose();
            _toggleSensorPlateParticipationCommand.Dispose();

            // Dispose child VMs
            _deviceList.Dispose();
            _management.Dispose();
            _stationCalibration.Dispose();
            _plateAssignment.Dispose();
            _setupProgress.Dispose();

            foreach (var vm in _allDetectedDevicesList) vm.Dispose();
            Scheduler.Schedule(_uiScheduler, () => _allDetectedDevicesList.Clear());

            // The culture handler is removed before the subscriptions are disposed, so a culture
            // change at this point cannot rebuild text on a torn-down instance.
            Loc.Service.CultureChanged -= OnCultureChanged;
            _subscriptions.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
