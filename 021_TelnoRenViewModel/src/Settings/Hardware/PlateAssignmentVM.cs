/*
 * Backs the sensor plate assignment settings: it lists connected force plates and pressure pads,
 * works out which device fills each slot of the viewed station, and runs step-on detection to
 * assign them. The constructor wires every input stream (tab selection, single-station flag,
 * device lists, assignment changes, sport, configuration state) to two recompute passes,
 * AutoEliminateAvailableDevices and then RefreshPlateSlots, each observed on the UI dispatcher.
 * The first pass writes unambiguous bindings to the station model, and the second reads the model
 * back into the bindable slot, option and flag properties. Both scan commands share one
 * cancellation source and one busy subject, which gate the commands and feed the detection
 * overlay.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Windows.Input;
using DynamicData;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.Analysis.Helpers;
using TelnoRen.Model.Capture.BusinessLogic;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.Hardware;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Model.Station;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToMass;

namespace TelnoRen.ViewModel.Settings.Hardware;

/// <summary>
/// Must be disposed: the constructor attaches a handler to the Loc.Service culture event, which
/// keeps the instance reachable until Dispose detaches it.
/// </summary>
public sealed class PlateAssignmentVM : ReactiveObject, IPlateAssignmentVM, IDisposable
{
    private readonly IMessageDialogService _messageDialogService;
    private readonly IStationModel _stationModel;
    private readonly IForcePlateDevicesModel _forcePlateDevicesModel;
    private readonly IPressurePadDevicesModel _pressurePadDevicesModel;
    private readonly IActiveSensorPlateLayoutModel _activeSensorPlateLayoutModel;
    private readonly IDeviceLayoutModel _deviceLayoutModel;
    private readonly IStationSelectors _stationSelectors;
    private readonly IStationAssignmentReadinessModel _readinessModel;
    private readonly IStationAssignmentService _assignmentService;
    /// <summary>
    /// Fallback station when the selected tab matches no station; auto-elimination also reads the
    /// active station's slot list from it.
    /// </summary>
    private readonly Func<IStation?> _getActiveStation;
    /// <summary>
    /// Called after a committed scan, after pad-only detection finishes normally, and after each
    /// manual plate assignment.
    /// </summary>
    private readonly Action _ensureStationDeviceLayout;
    /// <summary>
    /// Takes the zero-based slot to highlight, or -1 to clear the highlight.
    /// </summary>
    private readonly Action<int> _setHighlightedPosition;
    private readonly ReadOnlyObservableCollection<IStationTabVM> _stationTabs;
    /// <summary>
    /// Mutable backing list of force plate identifiers not assigned to the viewed station; bindings
    /// see it only through the read-only AvailableForcePlates wrapper.
    /// </summary>
    private readonly ObservableCollection<string> _availableForcePlates = [];
    /// <summary>
    /// Holds the long-lived stream subscriptions; it is disposed last in Dispose.
    /// </summary>
    private readonly DisposableGroup _subscriptions = new(Array.Empty<IDisposable>());
    private readonly ISchedulers _schedulers;
    private readonly ReactiveCommand<Unit, Unit> _assignPlatesCommand;
    private readonly ReactiveCommand<Unit, Unit> _cancelAssignPlatesCommand;
    private readonly ReactiveCommand<Unit, Unit> _dismissWorkflowCommand;
    private readonly ReactiveCommand<Unit, Unit> _clearPlatesCommand;
    private readonly ReactiveCommand<string, Unit> _manualAssignPlateCommand;
    private readonly ReactiveCommand<string, Unit> _removePlateCommand;
    private readonly ObservableAsPropertyHelper<string> _disabledReasonTextProp;
    private readonly ObservableAsPropertyHelper<DetectionOverlayState> _detectionOverlayStateProp;
    private readonly ObservableAsPropertyHelper<StatusSeverity?> _mismatchSeverityProp;
    private readonly ObservableAsPropertyHelper<bool> _showPositionAssignmentSectionProp;
    private readonly ObservableAsPropertyHelper<bool> _showManualAssignmentDropdownsProp;
    private readonly ObservableAsPropertyHelper<string?> _manualAssignmentEmptyStateTextProp;
    private readonly ReactiveCommand<TelnoRen.Model.Interfaces.Station.PlateSlotAssignment, Unit> _assignToSlotCommand;
    private readonly ReactiveCommand<int, Unit> _startSlotDetectionCommand;
    private readonly ReactiveCommand<Unit, Unit> _assignPressurePadsCommand;
    private readonly ReactiveCommand<Unit, Unit> _cancelSlotDetectionCommand;
    /// <summary>
    /// Drives the per-slot detection sessions; its StateChanged event is mirrored into the Detect*
    /// properties.
    /// </summary>
    private readonly PlateAssignmentStateMachine _stateMachine = new();
    /// <summary>
    /// Sport of the viewed station, used for per-position labels; each new value rebuilds the
    /// slots.
    /// </summary>
    private SportEnum? _currentSport;
    private bool _isAssigningPlates;
    /// <summary>
    /// Source for the scan in progress. Both scan methods set it, and the cancel command and
    /// Dispose cancel it. It is null whenever no scan is running.
    /// </summary>
    private CancellationTokenSource? _assignPlatesCts;
    /// <summary>
    /// Busy flag as a stream: it starts false and is true for the length of a scan. It gates both
    /// scan commands and feeds the overlay state.
    /// </summary>
    private readonly BehaviorSubject<bool> _isAssigningSubject = new(false);
    private IReadOnlyList<TelnoRen.Model.Interfaces.Station.PlateSlotAssignment> _plateSlots = Array.Empty<TelnoRen.Model.Interfaces.Station.PlateSlotAssignment>();
    private bool _areAllSlotsFilled;
    private SlotDisplayMode _slotDisplayMode;
    private IReadOnlyList<SlotDeviceOption> _slotDeviceOptions = Array.Empty<SlotDeviceOption>();
    private IReadOnlyList<SlotDeviceOption> _pressurePadSlotOptions = Array.Empty<SlotDeviceOption>();
    private bool _excessPlatesDetected;
    private IReadOnlyList<StationSlotGroup> _allStationSlotGroups = Array.Empty<StationSlotGroup>();
    private IStationTabVM? _selectedTab;
    private bool _isSingleStationMode;
    private AssignDetectPhase _detectPhase;
    /// <summary>
    /// -1 means no slot is being detected.
    /// </summary>
    private int _detectPositionIndex = -1;
    private int _detectTotalPositions;
    private int _detectCompletedPositions;
    private bool _isStationFullyAssigned;
    private bool _isDisposed;

    /// <summary>
    /// Streams are observed on the UI dispatcher before they touch state. Subscriptions go into
    /// _subscriptions, while the ToProperty helpers and commands are kept in fields and disposed
    /// one by one.
    /// </summary>
    public PlateAssignmentVM(
        IMessageDialogService messageDialogService,
        IStationModel stationModel,
        IForcePlateDevicesModel forcePlateDevicesModel,
        IPressurePadDevicesModel pressurePadDevicesModel,
        IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel,
        IDeviceLayoutModel deviceLayoutModel,
        IStationSelectors stationSelectors,
        IStationAssignmentReadinessModel readinessModel,
        IStationAssignmentService assignmentService,
        ISchedulers schedulers,
        IObservable<IStationTabVM?> selectedStationTab,
        IObservable<bool> isDualHandednessMode,
        IObservable<bool> isSingleStationMode,
        IObservable<SportEnum?> sport,
        Func<IStation?> getActiveStation,
        Action ensureStationDeviceLayout,
        Action<int> setHighlightedPosition,
        ReadOnlyObservableCollection<IStationTabVM> stationTabs,
        // Optional sensor plate configuration state; drives MismatchSeverity.
        IObservable<SensorPlateConfigurationState>? configurationState = null)
    {
        // Every dependency is required except configurationState, which receives a default further
        // down.
        ArgumentNullException.ThrowIfNull(messageDialogService);
        ArgumentNullException.ThrowIfNull(stationModel);
        ArgumentNullException.ThrowIfNull(forcePlateDevicesModel);
        ArgumentNullException.ThrowIfNull(pressurePadDevicesModel);
        ArgumentNullException.ThrowIfNull(activeSensorPlateLayoutModel);
        ArgumentNullException.ThrowIfNull(deviceLayoutModel);
        ArgumentNullException.ThrowIfNull(stationSelectors);
        ArgumentNullException.ThrowIfNull(readinessModel);
        ArgumentNullException.ThrowIfNull(assignmentService);
        ArgumentNullException.ThrowIfNull(schedulers);
        ArgumentNullException.ThrowIfNull(selectedStationTab);
        ArgumentNullException.ThrowIfNull(isDualHandednessMode);
        ArgumentNullException.ThrowIfNull(isSingleStationMode);
        ArgumentNullException.ThrowIfNull(sport);
        ArgumentNullException.ThrowIfNull(getActiveStation);
        ArgumentNullException.ThrowIfNull(ensureStationDeviceLayout);
        ArgumentNullException.ThrowIfNull(setHighlightedPosition);
        ArgumentNullException.ThrowIfNull(stationTabs);

        _messageDialogService = messageDialogService;
        _stationModel = stationModel;
        _forcePlateDevicesModel = forcePlateDevicesModel;
        _pressurePadDevicesModel = pressurePadDevicesModel;
        _activeSensorPlateLayoutModel = activeSensorPlateLayoutModel;
        _deviceLayoutModel = deviceLayoutModel;
        _stationSelectors = stationSelectors;
        _readinessModel = readinessModel;
        _assignmentService = assignmentService;
        _getActiveStation = getActiveStation;
        _ensureStationDeviceLayout = ensureStationDeviceLayout;
        _setHighlightedPosition = setHighlightedPosition;
        _stationTabs = stationTabs;
        _schedulers = schedulers;
        AvailableForcePlates = new ReadOnlyObservableCollection<string>(_availableForcePlates);

        // Every subscription below observes on this scheduler before writing fields or properties.
        var uiScheduler = schedulers.UiDispatcher;

        // React to Single station mode flag
        isSingleStationMode
            .ObserveOn(uiScheduler)
            .SubCatchLog(v =>
            {
                // Stored before the passes run, because both of them read the flag.
                _isSingleStationMode = v;
                AutoEliminateAvailableDevices();
                RefreshPlateSlots();
            })
            .AddTo(_subscriptions);

        // React to selected station tab changes
        selectedStationTab
            .ObserveOn(uiScheduler)
            .SubCatchLog(tab =>
            {
                // Stored first, because both passes read _selectedTab to pick the station they
                // work on.
                _selectedTab = tab;
                AutoEliminateAvailableDevices();
                RefreshPlateSlots();
            })
            .AddTo(_subscriptions);

        // Map plate assignments + devices to available plates
        var plateStateChanged = stationModel.PlateAssignmentsChanged.StartWith(Unit.Default);

        // CombineLatest emits only after each source has emitted once. StartWith on the assignment
        // stream removes that wait, but the list stays empty until selectedStationTab produces its
        // first value. The assignment stream's value is dropped; it serves only as a trigger.
        forcePlateDevicesModel.Devices.Connect()
            .ToCollection()
            .CombineLatest(
                selectedStationTab,
                (devices, tab) => (devices, tab))
            .CombineLatest(
                plateStateChanged,
                (x, _) => x)
            .ObserveOn(uiScheduler)
            .SubCatchLog(x =>
            {
                // Rebuilt from scratch on every emission rather than patched, so removed devices
                // disappear.
                _availableForcePlates.Clear();

                // With no tab the station id is null, and it is passed to IsPlateAssigned as is.
                var tabStationId = x.tab?.StationId;

                foreach (var device in x.devices)
                {
                    var identifier = device.Identifier.ToStringId();

                    if (!stationModel.IsPlateAssigned(identifier, tabStationId))
                    {
                        _availableForcePlates.Add(identifier);
                    }
                }
                // Refreshed here so the slot options follow devices being connected and
                // disconnected.
                RefreshPlateSlots();
            })
            .AddTo(_subscriptions);

        // Observable: true when NOT busy scanning
        var notBusy = _isAssigningSubject.Select(busy => !busy);

        // Observable of StationAssignmentReadiness for the currently selected tab's station
        var readiness = selectedStationTab
            .Select(tab =>
                tab is not null
                    ? readinessModel.ForStation(tab.StationId).Select(r => r)
                    : Observable.Return<StationAssignmentReadiness?>(null))
            .Switch();

        // Assign plates is enabled when the station is ready and no scan is running
        var assignPlatesEnabled = readiness
            .CombineLatest(notBusy, (r, nb) => nb && (r?.CanStart ?? false));

        // Enabled only when the viewed station's readiness reports CanStart and no scan is
        // running. With no tab the readiness is null, so the button stays disabled. The Switch in
        // the readiness stream drops the previous station's stream when the tab changes.
        _assignPlatesCommand = ReactiveCommand.CreateFromTask(AssignPlatesAsync, assignPlatesEnabled.ObserveOn(uiScheduler));

        // Derived disabled reason text projected from readiness blockers
        _disabledReasonTextProp = readiness
            .Select(r => r is null || r.CanStart ? string.Empty : MapBlockersToText(r.Blockers))
            .ToProperty(this, vm => vm.DisabledReasonText);

        // Cancel / dismiss commands
        _cancelAssignPlatesCommand = ReactiveCommand.Create(() =>
        {
            // Cancels whichever scan owns the shared source. It does nothing when no scan runs,
            // because the field is null then.
            _assignPlatesCts?.Cancel();
        });

        // Does nothing without a selected tab. outputScheduler delivers the command's results on
        // the UI dispatcher.
        _dismissWorkflowCommand = ReactiveCommand.Create(() =>
        {
            if (_selectedTab is { } tab)
            {
                _assignmentService.DismissWorkflow(tab.StationId);
            }
        }, outputScheduler: uiScheduler);

        // ── Derived VM projection: DetectionOverlayState ──────────────────────────────

        var activeWorkflow = selectedStationTab
            .Select(tab => tab is null
                ? _assignmentService.WorkflowForStation(Guid.Empty)
                : _assignmentService.WorkflowForStation(tab.StationId))
            .Switch();

        // Recomputed on every workflow or busy change. With no tab, the workflow for Guid.Empty is
        // watched instead. The assign command is passed as the retry action, so retrying runs the
        // full scan again.
        _detectionOverlayStateProp = activeWorkflow
            .CombineLatest(
                _isAssigningSubject,
                (wf, busy) => ComputeOverlayState(wf, busy, _cancelAssignPlatesCommand, _assignPlatesCommand, _dismissWorkflowCommand))
            .ObserveOn(uiScheduler)
            .ToProperty(this, vm => vm.DetectionOverlayState);

        // Clears only the selected station's assignments; with no tab there is no effect.
        _clearPlatesCommand = ReactiveCommand.Create(() =>
        {
            if (_selectedTab is { } tab)
            {
                _stationModel.ClearStationDeviceAssignments(tab.StationId);
            }
        });

        // Missing tabs and empty identifiers are ignored. The plate is assigned with no layout
        // position, and a plate held by another station is moved; the result decides whether a
        // dialog appears. The layout update then runs whatever the result was.
        _manualAssignPlateCommand = ReactiveCommand.Create<string>(identifier =>
        {
            if (_selectedTab is not { } tab || string.IsNullOrEmpty(identifier))
            {
                return;
            }
            var result = _stationModel.AssignForcePlateToStationWithResult(tab.StationId, identifier, null, AssignmentConflictPolicy.MoveWithWarning);
            HandleManualAssignmentResult(result);
            _ensureStationDeviceLayout();
        });

        _removePlateCommand = ReactiveCommand.Create<string>(identifier =>
        {
            if (_selectedTab is not { } tab || string.IsNullOrEmpty(identifier))
            {
                return;
            }

            _stationModel.UnassignDeviceFromStation(tab.StationId, identifier);
        });

        // Routes on IsPressurePad to the pad or plate assignment, both carrying the slot's
        // LayoutPositionId. Both recompute passes then run directly rather than waiting for an
        // assignment-changed notification.
        _assignToSlotCommand = ReactiveCommand.Create<TelnoRen.Model.Interfaces.Station.PlateSlotAssignment>(assignment =>
        {
            if (_selectedTab is not { } tab)
            {
                return;
            }

            // Conflict policy is MoveIfNeeded for all manual per-slot assignments so a
            // device assigned elsewhere is redirected to this slot.
            AssignmentResult result;
            if (assignment.IsPressurePad)
            {
                result = _stationModel.AssignPressurePadToStationWithResult(
                    tab.StationId,
                    assignment.DeviceIdentifier,
                    assignment.LayoutPositionId,
                    AssignmentConflictPolicy.MoveWithWarning);
            }
            else
            {
                result = _stationModel.AssignForcePlateToStationWithResult(
                    tab.StationId,
                    assignment.DeviceIdentifier,
                    assignment.LayoutPositionId,
                    AssignmentConflictPolicy.MoveWithWarning);
            }
            HandleManualAssignmentResult(result);

            AutoEliminateAvailableDevices();
            RefreshPlateSlots();
        });

        // Listen for assignment changes (from service or device list changes)
        stationModel.PlateAssignmentsChanged
            .ObserveOn(uiScheduler)
            .SubCatchLog(_ =>
            {
                // Any assignment change reruns both passes on the UI dispatcher.
                AutoEliminateAvailableDevices();
                RefreshPlateSlots();
            })
            .AddTo(_subscriptions);

        // Also listen for active station changes directly from the model —
        // this ensures slots refresh even before the tab selection propagates
        stationModel.ActiveStation
            .ObserveOn(uiScheduler)
            .SubCatchLog(_ =>
            {
                AutoEliminateAvailableDevices();
                RefreshPlateSlots();
            })
            .AddTo(_subscriptions);

        // A station counts as fully assigned when no tab is viewed, when the status list has no
        // entry for it, or when its status says so. Example: statuses exist for stations A and B
        // and the viewed tab is station C, which gives true.
        stationSelectors.StationSetupStatuses
            .CombineLatest(selectedStationTab,
                (statuses, viewedTab) => viewedTab is null ||
                                         (statuses.FirstOrDefault(s => s.StationId == viewedTab.StationId)?.IsFullyAssigned ?? true))
            .ObserveOn(uiScheduler)
            .Subscribe(v => IsStationFullyAssigned = v)
            .AddTo(_subscriptions);

        // React to "assign pads" action
        _assignPressurePadsCommand = ReactiveCommand.CreateFromTask(
            AssignPressurePadsOnlyAsync,
            canExecute: notBusy.ObserveOn(uiScheduler));

        // Starts a local detection session at the given index. An empty PlateSlots list passes a
        // total of 1 rather than 0, so a session always has at least one position. Three slots
        // with index 1 start at position 1 of 3.
        _startSlotDetectionCommand = ReactiveCommand.Create<int>(positionIndex =>
        {
            var slotCount = PlateSlots.Count;
            _stateMachine.StartSession(positionIndex, slotCount > 0 ? slotCount : 1);
            SyncDetectPhaseFromStateMachine();
        });

        // Cancels the local session and copies the resulting phase to the properties at once.
        _cancelSlotDetectionCommand = ReactiveCommand.Create(() =>
        {
            _stateMachine.Cancel();
            SyncDetectPhaseFromStateMachine();
        });

        // Subscribe state machine events to VM properties
        _stateMachine.StateChanged += SyncDetectPhaseFromStateMachine;

        // Subscribe command exceptions to logging
        Observable.Merge(
                _assignPlatesCommand.ThrownExceptions,
                _cancelAssignPlatesCommand.ThrownExceptions,
                _dismissWorkflowCommand.ThrownExceptions,
                _clearPlatesCommand.ThrownExceptions,
                _manualAssignPlateCommand.ThrownExceptions,
                _removePlateCommand.ThrownExceptions,
                _assignToSlotCommand.ThrownExceptions,
                _assignPressurePadsCommand.ThrownExceptions,
                _startSlotDetectionCommand.ThrownExceptions,
                _cancelSlotDetectionCommand.ThrownExceptions)
            .Subscribe(ex => Log.VM.Error(ex, "Plate assignment command failed"))
            .AddTo(_subscriptions);

        // Sync sport from the viewed station
        sport.ObserveOn(uiScheduler)
            .Subscribe(s => { _currentSport = s; RefreshPlateSlots(); })
            .AddTo(_subscriptions);

        // Configuration state of the active sensor plate; treated as correct when none is supplied.
        var configState = configurationState ?? Observable.Return(SensorPlateConfigurationState.Stable);

        // Severity used to tint the mismatch badge; null when no badge tint applies.
        _mismatchSeverityProp = configState
            .Select(s => s switch
            {
                SensorPlateConfigurationState.MismatchDetected         => (StatusSeverity?)StatusSeverity.Error,
                SensorPlateConfigurationState.CleanResetRequired   => (StatusSeverity?)StatusSeverity.Warning,
                _                                              => null,
            })
            .ObserveOn(uiScheduler)
            .ToProperty(this, vm => vm.MismatchSeverity);

        // Reactive helpers for section visibility and the "no devices" empty state.
        // These update whenever hardware changes or the station
        // assigns/unassigns — no polling.

        var connectedDeviceCount = Observable.CombineLatest(
            forcePlateDevicesModel.Devices.CountChanged.StartWith(forcePlateDevicesModel.Devices.Count),
            pressurePadDevicesModel.Devices.CountChanged.StartWith(pressurePadDevicesModel.Devices.Count),
            (forcePlates, pressurePads) => forcePlates + pressurePads);

        // Both counts are seeded with StartWith(current count), so the combined count is known at
        // construction. Example: 0 plates and 1 pad give 1, so the value is true.
        var hasConnectedDevices = connectedDeviceCount.Select(count => count > 0);

        // The section shows when any device is connected or the station is already fully assigned.
        // A fully assigned station therefore keeps its section visible with no devices connected.
        _showPositionAssignmentSectionProp = Observable.CombineLatest(
                hasConnectedDevices,
                this.WhenAnyValue(vm => vm.IsStationFullyAssigned),
                (hasDevices, isAssigned) => hasDevices || isAssigned)
            .ObserveOn(uiScheduler)
            .ToProperty(this, vm => vm.ShowPositionAssignmentSection);

        // Needs the section visible and at least one force plate option; pressure pad options
        // don't count here.
        _showManualAssignmentDropdownsProp = this
            .WhenAnyValue(
                vm => vm.ShowPositionAssignmentSection,
                vm => vm.SlotDeviceOptions,
                (showSection, opts) => showSection && opts.Count > 0)
            .ObserveOn(uiScheduler)
            .ToProperty(this, vm => vm.ShowManualAssignmentDropdowns);

        // Empty-state copy is shown only when the manual dropdowns are hidden
        // and no devices are connected at all.
        _manualAssignmentEmptyStateTextProp = Observable.CombineLatest(
                this.WhenAnyValue(vm => vm.ShowManualAssignmentDropdowns),
                hasConnectedDevices,
                (showDropdowns, hasDevices) => showDropdowns || hasDevices
                    ? null
                    : Loc.Service.GetString("Settings.SensorPlates.PositionAssignment.NoDevicesEmptyState"))
            .ObserveOn(uiScheduler)
            .ToProperty(this, vm => vm.ManualAssignmentEmptyStateText);

        // The initial passes run directly, because the subscribed callbacks go through ObserveOn
        // and run later on the dispatcher.
        AutoEliminateAvailableDevices();

        RefreshPlateSlots();

        // Detached again in Dispose.
        Loc.Service.CultureChanged += OnCultureChanged;
    }

    private void OnCultureChanged(object? sender, System.Globalization.CultureInfo e)
    {
        // Option labels are localized strings built during refresh, so a culture switch rebuilds
        // them.
        RefreshPlateSlots();
    }

    public ICommand ClearPlatesCommand => _clearPlatesCommand;
    public string DisabledReasonText => _disabledReasonTextProp.Value;
    public DetectionOverlayState DetectionOverlayState => _detectionOverlayStateProp.Value;
    public StatusSeverity? MismatchSeverity => _mismatchSeverityProp.Value;
    public bool ShowPositionAssignmentSection => _showPositionAssignmentSectionProp.Value;
    public bool ShowManualAssignmentDropdowns => _showManualAssignmentDropdownsProp.Value;
    public string? ManualAssignmentEmptyStateText => _manualAssignmentEmptyStateTextProp.Value;

    /// <summary>
    /// Copies the state machine's phase, position and counts to the bindable properties. The copy
    /// always runs on the UI dispatcher, whether it was triggered by StateChanged or directly by a
    /// command.
    /// </summary>
    private void SyncDetectPhaseFromStateMachine()
    {
        if (_isDisposed) return;

        Scheduler.Schedule(_schedulers.UiDispatcher, () =>
        {
            // Checked again because Dispose can run between scheduling and execution.
            if (_isDisposed) return;
            DetectPhase = _stateMachine.CurrentPhase;
            DetectPositionIndex = _stateMachine.CurrentPositionIndex;
            DetectTotalPositions = _stateMachine.TotalPositions;
            DetectCompletedPositions = _stateMachine.CompletedPositions;

            // Highlight the slot while the state machine is Detecting.
            var highlightedIndex = _stateMachine.CurrentPhase == AssignDetectPhase.Detecting
                ? _stateMachine.CurrentPositionIndex
                : -1;
            _setHighlightedPosition(highlightedIndex);
        });
    }

    /// <summary>
    /// Mirrors _isAssigningSubject for binding; each scan method sets the two together.
    /// </summary>
    public bool IsAssigningPlates
    {
        get => _isAssigningPlates;
        private set => this.RaiseAndSetIfChanged(ref _isAssigningPlates, value);
    }

    public ICommand AssignPlatesCommand => _assignPlatesCommand;

    public ICommand CancelAssignPlatesCommand => _cancelAssignPlatesCommand;

    public ReadOnlyObservableCollection<string> AvailableForcePlates { get; }

    public ICommand ManualAssignPlateCommand => _manualAssignPlateCommand;

    public ICommand RemovePlateCommand => _removePlateCommand;

    /// <summary>
    /// Resolved slot index→device mapping for the active station's sensor plate version.
    /// Empty when no active station or no layout resolved.
    /// </summary>
    public IReadOnlyList<TelnoRen.Model.Interfaces.Station.PlateSlotAssignment> PlateSlots
    {
        get => _plateSlots;
        private set => this.RaiseAndSetIfChanged(ref _plateSlots, value);
    }

    /// <summary>
    /// True when all required force plate slots are filled.
    /// Drives the SensorPlatePage banner and Force Plates tile.
    /// </summary>
    public bool AreAllSlotsFilled
    {
        get => _areAllSlotsFilled;
        private set => this.RaiseAndSetIfChanged(ref _areAllSlotsFilled, value);
    }

    /// <summary>Determines the plate positions section body layout (radio vs dropdown).</summary>
    public SlotDisplayMode SlotDisplayMode
    {
        get => _slotDisplayMode;
        private set => this.RaiseAndSetIfChanged(ref _slotDisplayMode, value);
    }

    /// <summary>
    /// Dual-mount slot assignment command. Assigns the selected device to the specified slot.
    /// </summary>
    public ReactiveCommand<TelnoRen.Model.Interfaces.Station.PlateSlotAssignment, Unit> AssignToSlotCommand => _assignToSlotCommand;

    /// <summary>True when more force plates are connected than the sensor plate version requires.</summary>
    public bool ExcessPlatesDetected
    {
        get => _excessPlatesDetected;
        private set => this.RaiseAndSetIfChanged(ref _excessPlatesDetected, value);
    }

    /// <summary>Force plate slot position options.</summary>
    public IReadOnlyList<SlotDeviceOption> SlotDeviceOptions
    {
        get => _slotDeviceOptions;
        private set => this.RaiseAndSetIfChanged(ref _slotDeviceOptions, value);
    }

    /// <summary>Slot position options for pressure pad devices.</summary>
    public IReadOnlyList<SlotDeviceOption> PressurePadSlotOptions
    {
        get => _pressurePadSlotOptions;
        private set => this.RaiseAndSetIfChanged(ref _pressurePadSlotOptions, value);
    }

    /// <summary>
    /// Slot options for all stations, used by the UI to grey out
    /// devices already claimed by a station other than the one being edited.
    /// </summary>
    public IReadOnlyList<StationSlotGroup> AllStationSlotGroups
    {
        get => _allStationSlotGroups;
        private set => this.RaiseAndSetIfChanged(ref _allStationSlotGroups, value);
    }

    /// <summary>
    /// Current detection phase driving StationPlateConfigView content.
    /// Derived from the assignment state machine on every state transition.
    /// </summary>
    public AssignDetectPhase DetectPhase
    {
        get => _detectPhase;
        private set => this.RaiseAndSetIfChanged(ref _detectPhase, value);
    }

    /// <summary>
    /// Zero-based slot index currently being detected during the Detecting phase.
    /// </summary>
    public int DetectPositionIndex
    {
        get => _detectPositionIndex;
        private set => this.RaiseAndSetIfChanged(ref _detectPositionIndex, value);
    }

    /// <summary>Total plates expected for this station's layout version.</summary>
    public int DetectTotalPositions
    {
        get => _detectTotalPositions;
        private set => this.RaiseAndSetIfChanged(ref _detectTotalPositions, value);
    }

    /// <summary>Number of plates confirmed and assigned in the current session.</summary>
    public int DetectCompletedPositions
    {
        get => _detectCompletedPositions;
        private set => this.RaiseAndSetIfChanged(ref _detectCompletedPositions, value);
    }

    /// <summary>Triggers detection for pressure pads only.</summary>
    public ICommand AssignPressurePadsCommand => _assignPressurePadsCommand;

    /// <summary>
    /// Begin auto-detection for position at the supplied zero-based slot index.
    /// </summary>
    public ICommand StartSlotDetectionCommand => _startSlotDetectionCommand;

    /// <summary>Cancel the active detection session.</summary>
    public ICommand CancelSlotDetectionCommand => _cancelSlotDetectionCommand;

    public bool IsStationFullyAssigned
    {
        get => _isStationFullyAssigned;
        private set => this.RaiseAndSetIfChanged(ref _isStationFullyAssigned, value);
    }

    /// <summary>
    /// Runs the full step-on scan for the selected tab, or for the first tab when none is selected.
    /// Readiness is read again just before starting. The service workflow then runs with a
    /// cancellable token while its detecting position drives the slot highlight, and the result
    /// decides whether the layout is updated.
    /// </summary>
    private async Task AssignPlatesAsync()
    {
        // Re-entry guard: a second call while a scan is running returns at once.
        if (IsAssigningPlates)
        {
            return;
        }

        var tab = _selectedTab ?? _stationTabs?.FirstOrDefault();

        if (tab is null)
        {
            Log.VM.Warn("Cannot assign plates: no station available");
            return;
        }

        // re-read live readiness before entering the workflow. Between button
        // enable and click, unresolved/no-devices conditions can appear. This
        // prevents a stale invoke from silently no-op-ing in the service.
        var preReadiness = await _readinessModel.ForStation(tab.StationId).FirstAsync();
        if (!preReadiness.CanStart)
        {
            Log.VM.Warn($"Plate scan preconditions changed before execution (blockers={preReadiness.Blockers})");
            // No scan starts and the user sees a dialog; the button's enabled state catches up
            // through the readiness stream.
            _messageDialogService.ShowInfoDialog(
                Loc.Service.GetString("Settings.SensorPlate.Scan.PreconditionChanged.Title"),
                Loc.Service.GetString("Settings.SensorPlate.Scan.PreconditionChanged"));
            return;
        }

        // Disposed when the method exits, which is after the finally block below has cleared the
        // shared field, so the field no longer points at this source once it is disposed.
        using var cts = new CancellationTokenSource();
        _assignPlatesCts = cts;

        // Mirror the workflow's detecting position into the slot highlight.
        var wfSub = _assignmentService.WorkflowForStation(tab.StationId)
            .ObserveOn(_schedulers.UiDispatcher)
            .Subscribe(HighlightDetectingPosition);

        try
        {
            // Busy is raised only after the preconditions passed, so the early returns above leave
            // it false.
            _isAssigningSubject.OnNext(true);
            IsAssigningPlates = true;

            // Use the count-aware step-on assignment workflow.
            var result = await _assignmentService.AssignByStepOnAsync(tab.StationId, cts.Token);
            HandleAssignmentResult(result);
        }
        finally
        {
            // Runs on success, failure or cancellation. The highlight subscription ends, the
            // highlight clears and busy drops. After Dispose the subject is disposed and the
            // highlight callback is skipped, so only the field reset runs.
            wfSub.Dispose();
            if (!_isDisposed)
            {
                _setHighlightedPosition(-1);
            }
            _assignPlatesCts = null;
            if (!_isDisposed)
            {
                _isAssigningSubject.OnNext(false);
                IsAssigningPlates = false;
            }
        }
    }

    /// <summary>
    /// Only Committed changes anything, by ensuring the layout. Conflict and failure are logged,
    /// and any other result type falls through the switch without effect.
    /// </summary>
    private void HandleAssignmentResult(AssignmentWorkflowResult result)
    {
        switch (result)
        {
            case AssignmentWorkflowResult.Committed:
                _ensureStationDeviceLayout();
                break;
            case AssignmentWorkflowResult.WorkflowConflict conflict:
                Log.VM.Warn($"Assignment workflow conflict: another workflow is active for station {conflict.ActiveStationId}");
                break;
            case AssignmentWorkflowResult.Failed failed:
                Log.VM.Error(failed.Reason, "Plate assignment workflow failed");
                break;
            case AssignmentWorkflowResult.Cancelled:
                // No-op — user cancelled
                break;
        }
    }

    /// <summary>
    /// Detects pads for the selected or first tab without running the force plate workflow. It
    /// returns quietly when there is no tab, no version, or no pad definition in the version.
    /// Cancellation and the detection timeout are swallowed, and other exceptions leave through the
    /// command's ThrownExceptions.
    /// </summary>
    private async Task AssignPressurePadsOnlyAsync()
    {
        var tab = _selectedTab ?? _stationTabs?.FirstOrDefault();
        if (tab is null) return;

        var versionWithLayout = GetVersionWithLayoutForTab(tab);
        var pressurePadVersion = versionWithLayout?.Version?.PressurePad;

        if (pressurePadVersion is null)
        {
            return; // version has no pressure pads
        }

        // Pressure pad positions follow the version's force plate positions
        var fpCompletedCount = versionWithLayout!.Version.NumForcePlates;

        // Shares _assignPlatesCts with the full scan, so the same cancel command stops pad
        // detection.
        using var cts = new CancellationTokenSource();
        _assignPlatesCts = cts;

        try
        {
            _isAssigningSubject.OnNext(true);
            IsAssigningPlates = true;

            // Pad positions are numbered after the version's force plates. With two force plates,
            // the first pad session starts at position 2.
            await DetectPressurePadsAsync(tab, versionWithLayout!, fpCompletedCount, cts.Token);

            // Reached only when detection returns normally, so a cancel or a timeout skips the
            // layout update.
            _ensureStationDeviceLayout();
        }
        catch (OperationCanceledException)
        {
            // User cancelled — no-op
        }
        catch (TimeoutException)
        {
            Log.VM.Warn("PP detection timed out");
        }
        finally
        {
            _assignPlatesCts = null;
            if (!_isDisposed)
            {
                _isAssigningSubject.OnNext(false);
                IsAssigningPlates = false;
            }
        }
    }

    /// <summary>
    /// Finds which pad is stepped on, one at a time, until the version's pad count is reached or
    /// the candidates run out, then assigns all detected pads together. Each pad passes through the
    /// state machine as detected and then confirmed, so the Detect* properties follow progress. A
    /// cancel or timeout exception leaves before the commit loop, so an interrupted run assigns
    /// nothing. The sole-pad shortcut is the exception and assigns at once.
    /// </summary>
    private async Task DetectPressurePadsAsync(
        IStationTabVM tab,
        ISensorPlateVersionWithDeviceLayout versionWithLayout,
        int fpCompletedCount,
        CancellationToken cancellationToken)
    {
        var pressurePadVersion = versionWithLayout.Version?.PressurePad;
        if (pressurePadVersion is null) return;

        // A snapshot copy: pads are removed from it as they are detected, without touching the
        // device model.
        var candidatePads = _pressurePadDevicesModel.Devices.Items.ToList();
        if (candidatePads.Count == 0) return;

        // Cap at layout's expected PP count
        var maxPads = versionWithLayout.Version?.NumPressurePads ?? candidatePads.Count;
        if (maxPads == 0) return; // version has no pressure pads — guard against infinite loop

        Log.VM.Info($"Starting PP detection for {candidatePads.Count} candidate pressure pads (max {maxPads})");

        // Sole-pad shortcut: one pad, one slot — skip mass detection and auto-assign (mirrors FP elimination)
        if (candidatePads.Count == 1 && maxPads == 1)
        {
            var soleId = candidatePads[0].Identifier.ToStringId();
            _stationModel.AssignPressurePadToStation(tab.StationId, soleId);
            Log.VM.Info($"Auto-assigned sole pressure pad '{soleId}' to station '{tab.Name}' by elimination");
            return;
        }

        var detectedPadIds = new List<string>();

        // Example: NumForcePlates 2, three pads connected and a version needing 2 give totalPads 2
        // and totalPositions 4, with sessions at positions 2 and 3.
        var totalPads = Math.Min(candidatePads.Count, maxPads);
        var totalPositions = fpCompletedCount + totalPads;
        var ppPositionIndex = 0; // local counter for positions within this PP session

        // Example with three candidates and a cap of three: detection runs twice, and then one
        // detected pad with one candidate left triggers elimination for the third. With a cap of
        // two, the loop stops after two detections.
        while (candidatePads.Count > 0 && detectedPadIds.Count < maxPads)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Opens a new state machine session per pad, at the absolute position index.
            var sessionId = _stateMachine.StartSession(fpCompletedCount + ppPositionIndex, totalPositions);

            // Elimination needs at least one real detection first, so a sole candidate at the
            // start still goes through mass detection unless the one-pad, one-slot shortcut above
            // applied.
            if (ShouldAutoEliminateLastPad(detectedPadIds.Count, candidatePads.Count))
            {
                var remainingId = candidatePads[0].Identifier.ToStringId();
                detectedPadIds.Add(remainingId);
                _stateMachine.OnMassDetected(sessionId, remainingId);
                _stateMachine.ConfirmAssignment(sessionId);
                Log.VM.Info($"Auto-assigned last remaining pressure pad '{remainingId}' to station '{tab.Name}' ({detectedPadIds.Count}/{totalPads})");
                // The break is required. The eliminated pad is not removed from candidatePads, so
                // the loop would otherwise pass the same check again and add it a second time.
                break;
            }

            // Detection is called with a 20 kg load and a 500 ms argument. Replay(1) keeps the
            // latest hit, so a hit emitted while connecting still reaches the subscriber attached
            // just after.
            var connectable = PressurePadBusinessLogic.DetectMassLoadOnPads(
                candidatePads, pressurePadVersion,
                20.Kilograms(),
                TimeSpan.FromMilliseconds(500))
                .Replay(1);

            // Disposing the connection stops the detection stream once a pad is found or the wait
            // fails.
            using (connectable.Connect())
            {
                // Fails with TimeoutException after 30 seconds without a hit, and with a
                // cancellation exception when the token fires.
                var (detectedPad, _) = await connectable
                    .Timeout(TimeSpan.FromSeconds(30))
                    .FirstAsync()
                    .ToTask(cancellationToken);

                var detectedId = detectedPad.Identifier.ToStringId();
                detectedPadIds.Add(detectedId);
                // Removed so that the pad is not offered to later detections.
                candidatePads.Remove(detectedPad);

                // Enter confirming → delay → confirm (same pattern as FP)
                _stateMachine.OnMassDetected(sessionId, detectedId);
                // The state machine stays in its confirming step for 500 ms, and a cancel during
                // that wait aborts the whole run.
                await Task.Delay(500, cancellationToken);
                _stateMachine.ConfirmAssignment(sessionId);

                Log.VM.Info($"Detected pressure pad '{detectedId}' ({detectedPadIds.Count}/{totalPads}) for station '{tab.Name}'");
            }

            ppPositionIndex++;
        }

        // Commit all detected PP assignments
        foreach (var padId in detectedPadIds)
        {
            // Commits the pads in detection order, so the list order becomes the station's pad
            // order as far as the model keeps it.
            _stationModel.AssignPressurePadToStation(tab.StationId, padId);
        }

        Log.VM.Info($"PP detection complete: {detectedPadIds.Count} pressure pads assigned to station '{tab.Name}'");
    }

    /// <summary>
    /// Only MovedFromStation shows a dialog, with the former station's name filled into the
    /// localized format. Every other result is ignored here.
    /// </summary>
    private void HandleManualAssignmentResult(AssignmentResult result)
    {
        // Surface a "moved from station" notice when a device is redirected
        // from another station's slot to this one.
        if (result is AssignmentResult.MovedFromStation moved)
        {
            _messageDialogService.ShowInfoDialog(
                Loc.Service.GetString("Settings.SensorPlate.Assign.MovedFromStation.Title"),
                string.Format(Loc.Service.GetString("Settings.SensorPlate.Assign.MovedFromStation"), moved.FromStationName));
        }
    }

    /// <summary>
    /// Binds every unfilled slot whose only candidate device is unambiguous.
    /// Runs on every mode, tab, device and assignment change.
    /// </summary>
    internal void AutoEliminateAvailableDevices()
    {
        // With no tab nothing is bound.
        var tab = _selectedTab;
        if (tab is null) return;

        var stationId = tab.StationId;
        // With no matching station the version is null, and the station-level branch below is
        // taken.
        var station = _stationModel.Stations.Items.FirstOrDefault(s => s.Id == stationId);
        var versionWithLayout = station is not null
            ? _deviceLayoutModel.GetVersionWithLayoutForStation(station)
            : null;
        var version = versionWithLayout?.Version;
        var fpCount = _forcePlateDevicesModel.Devices.Count;

        // Per-position versions bind by layout position; other versions bind at station level.
        if (version is IMultiForceSensorPlateVersion multiVersion)
        {
            // The slot list is read from the active station, while the assignments below go to the
            // tab's station.
            var activeStation = _getActiveStation();
            var currentSlots = activeStation?.ForcePlateSlots ?? Array.Empty<TelnoRen.Model.Interfaces.Station.PlateSlotAssignment>();
            var hasUnmapped = currentSlots.Any(s => s.LayoutPositionId is null);

            // Bind decisive slots to their layout positions
            if (_isSingleStationMode && fpCount > multiVersion.ForcePlates.Count || hasUnmapped)
            {
                // The condition reads as either single-station mode with more plates connected
                // than positions, or any slot without a layout position, because && binds tighter
                // than ||. Example: single mode, 3 plates and 2 positions runs the binding; multi
                // mode with all slots mapped skips it.
                var options = BuildSlotDeviceOptions(multiVersion, activeStation);
                var decisiveOptions = DecisiveOptions(options);
                foreach (var option in decisiveOptions)
                {
                    // AvailableDeviceIds[0] is the single device that DecisiveOptions guarantees
                    // for each returned option.
                    _stationModel.AssignForcePlateToStation(stationId, option.AvailableDeviceIds[0], option.LayoutPositionId);
                }
            }
        }
        else
        {
            // Station-level binding happens only in multi-station mode with at least one plate
            // connected.
            if (!_isSingleStationMode && fpCount > 0)
            {
                // Multi-station mode: bind decisive station-level options
                var options = BuildStationDeviceOptions(version);
                var decisiveOptions = DecisiveOptions(options);
                foreach (var option in decisiveOptions)
                {
                    _stationModel.AssignForcePlateToStation(stationId, option.AvailableDeviceIds[0]);
                }
            }
        }

        // Auto-bind pressure pads: in multi-station mode whenever pads are connected,
        // in single-station mode only when more pads are connected than the layout requires.
        var ppCount = _pressurePadDevicesModel.Devices.Count;
        // Example: a version needing 1 pad with 2 connected is excess; a version needing 0 pads is
        // never excess.
        var ppThreshold = version?.NumPressurePads ?? 0;
        var ppExcess = ppThreshold > 0 && ppCount > ppThreshold;
        // In multi-station mode, any connected pad triggers binding; the single-station case below
        // needs excess pads.
        if (!_isSingleStationMode && ppCount > 0)
        {
            var ppOptions = BuildPressurePadSlotOptions(version);
            var ppDecisiveOptions = DecisiveOptions(ppOptions);
            foreach (var option in ppDecisiveOptions)
            {
                _stationModel.AssignPressurePadToStation(stationId, option.AvailableDeviceIds[0]);
            }
        }
        else if (_isSingleStationMode && ppExcess)
        {
            var ppOptions = BuildPressurePadSlotOptions(version);
            var ppDecisiveOptions = DecisiveOptions(ppOptions);
            foreach (var option in ppDecisiveOptions)
            {
                _stationModel.AssignPressurePadToStation(stationId, option.AvailableDeviceIds[0]);
            }
        }
    }

    /// <summary>
    /// Returns the unfilled options that offer exactly one device which no other
    /// unfilled option offers.
    /// </summary>
    internal static List<SlotDeviceOption> DecisiveOptions(IReadOnlyList<SlotDeviceOption> options)
    {
        // Filled options are ignored both as candidates and when counting competitors. Example:
        // unfilled A offers [p1], B offers [p1, p2] and C offers [p2]. A's p1 also appears in B
        // and C's p2 also appears in B, so nothing is decisive. Without B, both A and C are
        // returned.
        var unfilled = options.Where(o => o.SelectedDeviceId == null).ToList();
        var result = new List<SlotDeviceOption>();
        foreach (var opt in unfilled)
        {
            if (opt.AvailableDeviceIds.Count == 1)
            {
                var candidate = opt.AvailableDeviceIds[0];
                // The count includes opt itself, so 1 means no other unfilled option offers the
                // same device.
                if (unfilled.Count(o => o.AvailableDeviceIds.Contains(candidate)) == 1)
                {
                    result.Add(opt);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Reads the station and devices into the bindable properties along one of two paths,
    /// per-position versions or the station-level fallback. It then builds the pad options and the
    /// cross-station groups.
    /// </summary>
    private void RefreshPlateSlots()
    {
        // Prefer the selected tab's station; fall back to the active station.
        var station = _stationModel.Stations.Items
                          .FirstOrDefault(s => s.Id == _selectedTab?.StationId)
                      ?? _getActiveStation();
        // With no selected tab the Id comparison matches nothing and the active station is used.
        // With neither, the slots are empty and the version is null.
        PlateSlots = station?.ForcePlateSlots ?? Array.Empty<TelnoRen.Model.Interfaces.Station.PlateSlotAssignment>();
        var versionWithLayout = station is not null
            ? _deviceLayoutModel.GetVersionWithLayoutForStation(station)
            : null;
        var version = versionWithLayout?.Version;

        var connectedCount = _forcePlateDevicesModel.Devices.Count;
        MotionCatalyst.Logging.Log.VM.Debug(
            $"Refreshed plate slots for station {station?.Id.ToString() ?? "none"}: " +
            $"version {version?.Name ?? "unresolved"}, {connectedCount} force plates and {_pressurePadDevicesModel.Devices.Count} pressure pads connected");

        if (version is IMultiForceSensorPlateVersion multiVersion)
        {
            // Multi-FP version: N positions per handedness
            var requiredCount = multiVersion.ForcePlates.Count;
            // Filled when the number of slot assignments reaches the position count, regardless of
            // which positions they hold.
            AreAllSlotsFilled = PlateSlots.Count >= requiredCount;
            // After the override below, 2 positions give Dual, 3 or more give Multi, and 0 or 1
            // give None.
            SlotDisplayMode = requiredCount switch
            {
                2 => SlotDisplayMode.Dual,
                > 1 => SlotDisplayMode.Multi,
                _ => SlotDisplayMode.Single,
            };
            if (requiredCount <= 1) SlotDisplayMode = SlotDisplayMode.None;

            // Example: single mode with 3 plates connected and 2 positions gives true; in
            // multi-station mode this path always gives false.
            ExcessPlatesDetected = _isSingleStationMode && connectedCount > requiredCount;
            // Dropdown options are built only for 2 or more positions.
            SlotDeviceOptions = requiredCount >= 2 ? BuildSlotDeviceOptions(multiVersion, station) : Array.Empty<SlotDeviceOption>();
        }
        else
        {
            // Sole-pad / fallback path: station-level radio or dropdown selection. In single-station mode only shown if more devices are connected than the version requires.
            var numFP = version?.NumForcePlates ?? 1;
            // With no version the count defaults to 1, so any second plate counts as excess.
            var excess = connectedCount > numFP;

            // Multi-station mode shows station-level options whenever a plate is connected.
            if (!_isSingleStationMode && connectedCount > 0)
            {
                SlotDeviceOptions = BuildStationDeviceOptions(version);
                SlotDisplayMode = SlotDeviceOptions.Count >= 2
                    ? SlotDisplayMode.Dual : SlotDisplayMode.Single;
                AreAllSlotsFilled = SlotDeviceOptions.All(o => o.SelectedDeviceId != null);
                // Excess is judged across all tabs. Example: 1 plate per station, 2 tabs and 3
                // connected give true.
                ExcessPlatesDetected = connectedCount > numFP * _stationTabs.Count;
            }
            else if (_isSingleStationMode && excess)
            {
                // Single-station mode shows options only when there are more plates than the
                // version needs.
                SlotDeviceOptions = BuildStationDeviceOptions(version);
                SlotDisplayMode = SlotDeviceOptions.Count >= 2
                    ? SlotDisplayMode.Dual : SlotDisplayMode.Single;
                AreAllSlotsFilled = SlotDeviceOptions.All(o => o.SelectedDeviceId != null);
                ExcessPlatesDetected = true;
            }
            else
            {
                // With no options to show, the slots count as filled and the section body is
                // hidden.
                AreAllSlotsFilled = true;
                SlotDisplayMode = SlotDisplayMode.None;
                ExcessPlatesDetected = false;
                SlotDeviceOptions = Array.Empty<SlotDeviceOption>();
            }
        }

        // Pressure pad position options
        var connectedPPCount = _pressurePadDevicesModel.Devices.Count;
        var ppThreshold = version?.NumPressurePads ?? 0;
        var ppExcess = ppThreshold > 0 && connectedPPCount > ppThreshold;
        // Pad options appear in multi-station mode when any pad is connected, or in single-station
        // mode only when more pads are connected than the version needs.
        if (!_isSingleStationMode && connectedPPCount > 0 || _isSingleStationMode && ppExcess)
        {
            PressurePadSlotOptions = BuildPressurePadSlotOptions(version);
        }
        else
        {
            PressurePadSlotOptions = Array.Empty<SlotDeviceOption>();
        }

        // Pad options alone still need a body layout, so None is raised to Single.
        if (SlotDisplayMode == SlotDisplayMode.None && PressurePadSlotOptions.Count > 0)
        {
            SlotDisplayMode = SlotDisplayMode.Single;
        }

        // Refresh all-station slot groups for cross-station device locking.
        RefreshAllStationSlotGroups(version);
    }

    /// <summary>
    /// Builds one option per layout position of the version, in the version's order, with the
    /// station's committed device preselected.
    /// </summary>
    private List<SlotDeviceOption> BuildSlotDeviceOptions(IMultiForceSensorPlateVersion multiVersion, IStation? station)
    {
        var allConnectedIds = _forcePlateDevicesModel.Devices.Items
            .Select(d => d.Identifier.ToStringId())
            .ToList();

        // Index of slot assignments already committed to the current station, keyed by LayoutPositionId.
        var assignedDeviceIds = station?.ForcePlateSlots
                                    .Where(s => s.LayoutPositionId.HasValue)
                                    .ToDictionary(s => s.LayoutPositionId!.Value, s => s.DeviceIdentifier)
                                ?? new Dictionary<Guid, string>();

        // The ToDictionary above throws if two slots share a layout position id.
        var options = new List<SlotDeviceOption>();
        var slotCount = multiVersion.ForcePlates.Count;
        // Example: connected A, B and C, with position 0 holding A and position 1 holding B.
        // Position 0 offers A and C, and position 1 offers B and C, in device list order.
        for (int i = 0; i < slotCount; i++)
        {
            var descriptor = multiVersion.ForcePlates[i];
            // assignedId stays null for a position that has no device.
            assignedDeviceIds.TryGetValue(descriptor.LayoutDeviceId, out var assignedId);

            // For each slot, the user can choose any connected device EXCEPT those already assigned to other slots of this station.
            // The currently selected device (assignedId) always stays available — that's the user's own choice.
            var available = allConnectedIds
                .Where(id => id == assignedId || !assignedDeviceIds.ContainsValue(id))
                .ToList();

            // The label depends on the current sport, the index and the slot count.
            var displayLabel = GraphEntryTitleHelper.GetForcePlateName(_currentSport, i, slotCount);

            options.Add(new SlotDeviceOption(
                descriptor.LayoutDeviceId,
                displayLabel,
                assignedId,
                available,
                false));
        }
        return options;
    }

    /// <summary>
    /// Station-level position options for force plates when the version has no per-position layout.
    /// Options are labeled with localized force plate names.
    /// </summary>
    private List<SlotDeviceOption> BuildStationDeviceOptions(ISensorPlateVersion? version)
    {
        // Without a version one force plate option is built.
        var numFP = version?.NumForcePlates ?? 1;

        var allConnectedIds = _forcePlateDevicesModel.Devices.Items
            .Select(fp => fp.Identifier.ToStringId())
            .ToList();

        var stations = _stationModel.Stations.Items.ToList();
        var currentTab = _selectedTab;
        // Falls back to the first station, and returns no options when there is no station at all.
        var stationId = currentTab?.StationId ?? stations.FirstOrDefault()?.Id ?? Guid.Empty;
        if (stationId == Guid.Empty) return new List<SlotDeviceOption>();

        var currentIds = stations.FirstOrDefault(s => s.Id == stationId)?.ForcePlateIdentifiers
            ?? Array.Empty<string>();

        var options = new List<SlotDeviceOption>();
        for (int i = 0; i < numFP; i++)
        {
            // Preselection is positional: the i-th assigned identifier goes to the i-th option.
            // With 2 options and 1 identifier, the second option stays empty.
            var currentId = i < currentIds.Count ? currentIds[i] : null;
            var displayLabel = numFP == 1
                ? Loc.Service.GetString("Settings.Station.PlateAssignment.ForcePlateSingle")
                : Loc.Service.GetFormattedString("Settings.Station.PlateAssignment.ForcePlateNumbered", i + 1);

            // Every option offers every connected plate.
            var available = BuildDeviceOptionItems(allConnectedIds, stations, stationId, false);

            // Guid.Empty as the position, because these options have no per-position layout.
            options.Add(new SlotDeviceOption(Guid.Empty, displayLabel, currentId, available, false));
        }
        return options;
    }

    /// <summary>
    /// Same shape as the station-level plate options, but for pads; a version with no pads yields
    /// no options.
    /// </summary>
    private List<SlotDeviceOption> BuildPressurePadSlotOptions(ISensorPlateVersion? version)
    {
        var numPP = version?.NumPressurePads ?? 0;
        if (numPP == 0) return new List<SlotDeviceOption>();

        var allConnectedIds = _pressurePadDevicesModel.Devices.Items
            .Select(pp => pp.Identifier.ToStringId())
            .ToList();

        var stations = _stationModel.Stations.Items.ToList();
        var currentTab = _selectedTab;
        var stationId = currentTab?.StationId ?? stations.FirstOrDefault()?.Id ?? Guid.Empty;
        if (stationId == Guid.Empty) return new List<SlotDeviceOption>();

        var currentIds = stations.FirstOrDefault(s => s.Id == stationId)?.PressurePadIdentifiers
            ?? Array.Empty<string>();

        var options = new List<SlotDeviceOption>();
        for (int i = 0; i < numPP; i++)
        {
            var currentId = i < currentIds.Count ? currentIds[i] : null;
            var displayLabel = numPP == 1
                ? Loc.Service.GetString("Settings.Station.PlateAssignment.PressurePadSingle")
                : Loc.Service.GetFormattedString("Settings.Station.PlateAssignment.PressurePadNumbered", i + 1);

            var available = BuildDeviceOptionItems(allConnectedIds, stations, stationId, true);

            options.Add(new SlotDeviceOption(Guid.Empty, displayLabel, currentId, available, true));
        }
        return options;
    }

    /// <summary>
    /// Returns a new list holding every connected id, so each option gets its own list.
    /// </summary>
    private static List<string> BuildDeviceOptionItems(
        List<string> allConnectedIds,
        List<IStation> stations,
        Guid currentStationId,
        bool isPressurePad)
    {
        // All connected devices are always available — assigning to another station MOVES the device
        return allConnectedIds.ToList();
    }

    /// <summary>
    /// Builds one group per tab whose station exists, each with plate and pad options and a
    /// readiness flag. The slot counts come from the version passed in and apply to every tab.
    /// </summary>
    private void RefreshAllStationSlotGroups(ISensorPlateVersion? version)
    {
        // Only populate groups for non-single-station mode where cross-station locking applies
        if (_isSingleStationMode)
        {
            AllStationSlotGroups = Array.Empty<StationSlotGroup>();
            return;
        }

        var allConnectedIds = _forcePlateDevicesModel.Devices.Items
            .Select(fp => fp.Identifier.ToStringId())
            .ToList();

        var allConnectedPPIds = _pressurePadDevicesModel.Devices.Items
            .Select(pp => pp.Identifier.ToStringId())
            .ToList();

        // No devices of either kind means no groups.
        if (allConnectedIds.Count == 0 && allConnectedPPIds.Count == 0)
        {
            AllStationSlotGroups = Array.Empty<StationSlotGroup>();
            return;
        }

        var slotCount = version?.NumForcePlates ?? 1;
        var ppSlotCount = version?.NumPressurePads ?? 0;

        var stations = _stationModel.Stations.Items.ToList();
        var groups = new List<StationSlotGroup>();

        foreach (var tab in _stationTabs)
        {
            var stationId = tab.StationId;
            var station = stations.FirstOrDefault(s => s.Id == stationId);
            // Tabs whose station is missing from the model are skipped.
            if (station is null) continue;

            var currentIds = station.ForcePlateIdentifiers;

            // ── Force plate options ────────────────────────────────────────
            var fpOptions = new List<SlotDeviceOption>();
            for (int i = 0; i < slotCount; i++)
            {
                var currentId = i < currentIds.Count ? currentIds[i] : null;
                var displayLabel = slotCount == 1
                    ? Loc.Service.GetString("Settings.Station.PlateAssignment.ForcePlateSingle")
                    : Loc.Service.GetFormattedString("Settings.Station.PlateAssignment.ForcePlateNumbered", i + 1);

                var available = BuildDeviceOptionItems(allConnectedIds, stations, tab.StationId, false);

                fpOptions.Add(new SlotDeviceOption(Guid.Empty, displayLabel, currentId, available, false));
            }

            // ── Pressure pad options ───────────────────────────────────────
            //    Options carry IsPressurePad: true, with Guid.Empty LayoutPositionId.
            var ppOptions = new List<SlotDeviceOption>();
            // Pad options need both connected pads and a version that has pads.
            if (allConnectedPPIds.Count > 0 && ppSlotCount > 0)
            {
                var currentPPIds = station.PressurePadIdentifiers;
                for (int i = 0; i < ppSlotCount; i++)
                {
                    var currentId = i < currentPPIds.Count ? currentPPIds[i] : null;
                    var displayLabel = ppSlotCount == 1
                        ? Loc.Service.GetString("Settings.Station.PlateAssignment.PressurePadSingle")
                        : Loc.Service.GetFormattedString("Settings.Station.PlateAssignment.PressurePadNumbered", i + 1);

                    var available = BuildDeviceOptionItems(allConnectedPPIds, stations, tab.StationId, true);

                    ppOptions.Add(new SlotDeviceOption(Guid.Empty, displayLabel, currentId, available, true));
                }
            }

            // ── Per-station readiness flag ─────────────────────────────────
            var allFPAssigned = fpOptions.All(o => o.SelectedDeviceId != null);
            // All on an empty list is true, so a station with no pad options counts as
            // pad-complete. Example: 2 plates assigned and no pads connected give fully assigned.
            var allPPAssigned = ppOptions.All(o => o.SelectedDeviceId != null);
            var isFullyAssigned = allFPAssigned && allPPAssigned;

            groups.Add(new StationSlotGroup(tab.StationId, tab.Name, fpOptions, ppOptions, isFullyAssigned));
        }

        AllStationSlotGroups = groups;
    }

    /// <summary>
    /// Returns null when there is no tab or the tab's station is not in the model.
    /// </summary>
    private ISensorPlateVersionWithDeviceLayout? GetVersionWithLayoutForTab(IStationTabVM? tab)
    {
        if (tab is null) return null;
        var station = _stationModel.Stations.Items.FirstOrDefault(s => s.Id == tab.StationId);
        return station is not null
            ? _deviceLayoutModel.GetVersionWithLayoutForStation(station)
            : null;
    }

    /// <summary>
    /// True when at least one pressure pad has been detected and exactly one candidate remains,
    /// so the remaining pad can be assigned without detection.
    /// </summary>
    internal static bool ShouldAutoEliminateLastPad(int detectedCount, int unassignedCount)
    {
        // Examples: (1, 1) gives true; (0, 1) gives false because no pad has been detected yet;
        // (2, 2) gives false.
        return detectedCount >= 1 && unassignedCount == 1;
    }

    /// <summary>
    /// Null workflows and any state other than Detecting clear the highlight, and so does a
    /// negative index while Detecting.
    /// </summary>
    private void HighlightDetectingPosition(StationAssignmentWorkflow? w)
    {
        var highlightIndex = w is { State: StationAssignmentWorkflowState.Detecting,
                                    DetectingPositionIndex: >= 0 }
            ? w.DetectingPositionIndex
            : -1;
        _setHighlightedPosition(highlightIndex);
    }

    /// <summary>
    /// Maps assignment readiness blockers to a localized user-actionable disabled reason.
    /// </summary>
    private static string MapBlockersToText(AssignmentBlockers blockers)
    {
        // The checks run in a fixed order, and only the first blocker that is set is reported. For
        // example, NoConfiguredPlateVersion together with NoConnectedPlates shows only the first text.
        if (blockers.HasFlag(AssignmentBlockers.NoConfiguredPlateVersion))
            return Loc.Service.GetString("Settings.SensorPlate.Scan.Disabled.NoVersion");
        if (blockers.HasFlag(AssignmentBlockers.NoDeviceLayout))
            return Loc.Service.GetString("Settings.SensorPlate.Scan.Disabled.NoLayout");
        if (blockers.HasFlag(AssignmentBlockers.NoConnectedPlates))
            return Loc.Service.GetString("Settings.SensorPlate.Scan.Disabled.NoDevices");
        if (blockers.HasFlag(AssignmentBlockers.SensorPlateParticipationDisabled))
            return Loc.Service.GetString("Settings.SensorPlate.Scan.Disabled.Participation");
        if (blockers.HasFlag(AssignmentBlockers.Busy))
            return Loc.Service.GetString("Settings.SensorPlate.Scan.Disabled.Busy");
        if (blockers.HasFlag(AssignmentBlockers.StationNotFound))
            return Loc.Service.GetString("Settings.SensorPlate.Scan.Disabled.StationNotFound");
        // When no known flag is set, the text is empty.
        return string.Empty;
    }

    /// <summary>
    /// Derives the user-visible <see cref="DetectionOverlayState"/> from the active workflow state
    /// and assignment-busy flag. Called on every state change by the ToProperty pipeline.
    /// </summary>
    internal static DetectionOverlayState ComputeOverlayState(
        StationAssignmentWorkflow? workflow,
        bool isBusy,
        System.Windows.Input.ICommand cancelCommand,
        System.Windows.Input.ICommand? retryCommand = null,
        System.Windows.Input.ICommand? dismissCommand = null)
    {
        // A null workflow is treated as Idle. Idle combined with a running scan is shown as
        // WaitingForStepOn, covering the gap before the service reports Detecting.
        var phase = (workflow?.State ?? StationAssignmentWorkflowState.Idle) switch
        {
            StationAssignmentWorkflowState.Idle => isBusy ? DetectionOverlayPhase.WaitingForStepOn : DetectionOverlayPhase.Idle,
            StationAssignmentWorkflowState.Detecting => DetectionOverlayPhase.Detecting,
            StationAssignmentWorkflowState.TimedOut => DetectionOverlayPhase.TimedOut,
            StationAssignmentWorkflowState.Failed => DetectionOverlayPhase.Failed,
            StationAssignmentWorkflowState.Cancelled => DetectionOverlayPhase.Cancelled,
            StationAssignmentWorkflowState.Committing => DetectionOverlayPhase.Committing,
            StationAssignmentWorkflowState.Complete => DetectionOverlayPhase.Complete,
            _ => DetectionOverlayPhase.Idle,
        };

        // In-progress phases are Info, Failed and TimedOut are Warning, Cancelled is Error and
        // Complete is Ready.
        var severity = phase switch
        {
            DetectionOverlayPhase.Idle or DetectionOverlayPhase.WaitingForStepOn or DetectionOverlayPhase.Detecting or DetectionOverlayPhase.Committing
                => StatusSeverity.Info,
            DetectionOverlayPhase.Failed or DetectionOverlayPhase.TimedOut => StatusSeverity.Warning,
            DetectionOverlayPhase.Cancelled => StatusSeverity.Error,
            DetectionOverlayPhase.Complete => StatusSeverity.Ready,
            _ => StatusSeverity.Info,
        };

        // The spinner shows only while the service is detecting or committing.
        var showSpinner = phase is DetectionOverlayPhase.Detecting or DetectionOverlayPhase.Committing;
        // Actions are built up front and picked per phase below; a null command gives a null
        // action.
        var cancel = cancelCommand is not null
            ? new OverlayAction(Loc.Service.GetString("Settings.SensorPlate.Detection.Cancel"), cancelCommand, true, "CancelDetectionButton")
            : null;
        var retry = retryCommand is not null
            ? new OverlayAction(Loc.Service.GetString("Settings.SensorPlate.Detection.TryAgain"), retryCommand, true, "RetryDetectionButton")
            : null;
        var dismiss = dismissCommand is not null
            ? new OverlayAction(Loc.Service.GetString("Settings.SensorPlate.Detection.Dismiss"), dismissCommand, true, "DismissDetectionButton")
            : null;

        // Cancel is offered only while waiting or detecting. Failed and TimedOut offer retry and
        // dismiss, and the other phases carry no actions.
        var (headline, detail, a1, a2) = phase switch
        {
            DetectionOverlayPhase.Idle =>  (string.Empty, string.Empty, (OverlayAction?)null, (OverlayAction?)null),
            DetectionOverlayPhase.WaitingForStepOn => (Loc.Service.GetString("Settings.SensorPlate.Detection.WaitingForStepOn.Headline"), Loc.Service.GetString("Settings.SensorPlate.Detection.WaitingForStepOn.Detail"), cancel, (OverlayAction?)null),
            DetectionOverlayPhase.Detecting => (Loc.Service.GetString("Settings.SensorPlate.Detection.Detecting.Headline"), Loc.Service.GetString("Settings.SensorPlate.Detection.Detecting.Detail"), cancel, (OverlayAction?)null),
            DetectionOverlayPhase.Committing => (Loc.Service.GetString("Settings.SensorPlate.Detection.Committing.Headline"), Loc.Service.GetString("Settings.SensorPlate.Detection.Committing.Detail"), (OverlayAction?)null, (OverlayAction?)null),
            DetectionOverlayPhase.Failed => (Loc.Service.GetString("Settings.SensorPlate.Detection.Failed.Headline"), Loc.Service.GetString("Settings.SensorPlate.Detection.Failed.Detail"), retry, dismiss),
            DetectionOverlayPhase.TimedOut => (Loc.Service.GetString("Settings.SensorPlate.Detection.TimedOut.Headline"), Loc.Service.GetString("Settings.SensorPlate.Detection.TimedOut.Detail"), retry, dismiss),
            DetectionOverlayPhase.Cancelled => (Loc.Service.GetString("Settings.SensorPlate.Detection.Cancelled.Headline"), string.Empty, (OverlayAction?)null, (OverlayAction?)null),
            DetectionOverlayPhase.Complete => (Loc.Service.GetString("Settings.SensorPlate.Detection.Complete.Headline"), string.Empty, (OverlayAction?)null, (OverlayAction?)null),
            _ =>  (string.Empty, string.Empty, (OverlayAction?)null, (OverlayAction?)null),
        };

        return new DetectionOverlayState(phase, severity, headline, detail, a1, a2, showSpinner, null, null);
    }

    /// <summary>
    /// Guarded by _isDisposed, which makes repeat calls do nothing. The flag is set first so that
    /// scheduled syncs and the finally blocks of running scans skip their UI work. Event handlers
    /// are detached before the state machine is disposed.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;
        _isDisposed = true;

        Loc.Service.CultureChanged -= OnCultureChanged;
        _stateMachine.StateChanged -= SyncDetectPhaseFromStateMachine;
        _stateMachine.Dispose();

        _disabledReasonTextProp.Dispose();
        _detectionOverlayStateProp.Dispose();
        _mismatchSeverityProp.Dispose();
        _showPositionAssignmentSectionProp.Dispose();
        _showManualAssignmentDropdownsProp.Dispose();
        _manualAssignmentEmptyStateTextProp.Dispose();

        _assignPlatesCommand.Dispose();
        _cancelAssignPlatesCommand.Dispose();
        _dismissWorkflowCommand.Dispose();
        _clearPlatesCommand.Dispose();
        _manualAssignPlateCommand.Dispose();
        _removePlateCommand.Dispose();
        _assignToSlotCommand.Dispose();
        _assignPressurePadsCommand.Dispose();
        _startSlotDetectionCommand.Dispose();
        _cancelSlotDetectionCommand.Dispose();

        // Stops any scan still in progress. Its finally block runs later, sees _isDisposed, and
        // leaves the disposed subject alone.
        _assignPlatesCts?.Cancel();
        _assignPlatesCts?.Dispose();
        _isAssigningSubject.Dispose();
        // The long-lived stream subscriptions end last.
        _subscriptions.Dispose();
    }
}
