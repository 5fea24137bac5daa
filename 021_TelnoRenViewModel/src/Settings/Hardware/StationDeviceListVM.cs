/*
 * Turns the selected station tab, the connected force plate and pressure pad lists,
 * assignment-change signals and the set of unassigned device IDs into three outputs for the
 * Settings device pane: an ordered list of per-device view models, one layout adapter, and the
 * entries of a layout diagram. The constructor builds every reactive pipeline, observes each on
 * the UI scheduler and keeps them in one disposable group. Pipelines share cached state: the
 * selected version and tab, the sport, and the last slot assignments, which are replayed when the
 * layout's entries change. Per-device trackers are replaced after each rebuild. Disposal defers
 * the device drain to the UI scheduler or to the end of a running rebuild.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using ReactiveUI;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.Interaction.Enums;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Settings.Hardware;

/// <summary>
/// Owns the active station device list and layout diagram for the Settings device pane.
/// Responds reactively to station, device and assignment changes.
/// </summary>
public sealed class StationDeviceListVM : ReactiveObject, IStationDeviceListVM
{
    /// <summary>
    /// Holds every subscription made in the constructor; disposed once, in Dispose.
    /// </summary>
    private readonly DisposableGroup _subscriptions = new(Array.Empty<IDisposable>());
    private readonly IStationModel _stationModel;
    private readonly IScheduler _uiScheduler;
    private readonly IPressurePadDevicesModel _pressurePadDevicesModel;
    private readonly IForcePlateDevicesModel _forcePlateDevicesModel;
    /// <summary>
    /// Mutable backing list, rebuilt in place by the rebuild pipeline; consumers only see the
    /// read-only wrapper built over it in the constructor.
    /// </summary>
    private readonly ObservableCollection<ISensorPlateDeviceVM> _activeStationDevicesList = new();
    /// <summary>
    /// Backing list for diagram entries; cleared and refilled on every diagram rebuild.
    /// </summary>
    private readonly ObservableCollection<IPlateLayoutEntryVM> _diagramEntriesList = new();
    private readonly ReadOnlyObservableCollection<ISensorPlateDeviceVM> _activeStationDevices;
    private readonly ReadOnlyObservableCollection<IPlateLayoutEntryVM> _diagramEntries;
    /// <summary>
    /// Assigning a new subscription to this SerialDisposable disposes the previous one, so each
    /// rebuild watches only the current device view models.
    /// </summary>
    private readonly SerialDisposable _baselineTracker = new();
    /// <summary>
    /// Same replacement rule as the baseline tracker, for the per-device calibration subscriptions.
    /// </summary>
    private readonly SerialDisposable _calibrationRefreshTracker = new();
    private bool _hasActiveStationDevices;
    private bool _stationHasAssignedDevices;
    private bool _isStationPartiallyAssigned;
    private string _partialAssignmentWarningText = string.Empty;
    private bool _canDiagnostics;
    private bool _isAllStationsReady;
    private bool _isBaselineInProgress;
    private string? _baselineStationName;
    private ISensorPlateDeviceVM? _layout;
    private ISensorPlateDeviceVM? _compositeDeviceVM;
    private double _diagramRotation;
    private bool _hasDiagramEntries;
    private bool _shouldShowLayoutDiagram;
    /// <summary>
    /// Version of the selected station, set by its own pipeline and read by the device rebuild to
    /// get the expected plate and pad counts.
    /// </summary>
    private ISensorPlateVersion? _currentVersion;
    private IStationTabVM? _currentTab;
    /// <summary>
    /// Null until the optional sport stream emits; passed as is to the diagram entry factory.
    /// </summary>
    private SportEnum? _currentSport;
    /// <summary>
    /// Latest set from the unassigned-devices stream; any non-empty set suppresses the
    /// assigned-elsewhere message.
    /// </summary>
    private IReadOnlySet<string> _unassignedDeviceIds = new HashSet<string>();
    /// <summary>
    /// Index into the diagram entry list in its current order; -1 means no entry is highlighted. It
    /// survives diagram rebuilds.
    /// </summary>
    private int _highlightedPositionIndex = -1;
    /// <summary>
    /// Set once by Dispose; the rebuild callback and EndRebuild check it so that work queued before
    /// disposal is skipped or finishes with a drain.
    /// </summary>
    private volatile bool _isDisposed;
    /// <summary>
    /// True only while the rebuild callback body runs; DrainActiveStationDevices returns early
    /// while it is set.
    /// </summary>
    private bool _rebuildInProgress;
    /// <summary>
    /// Makes the drain run at most once, whether it comes from the scheduled call or from
    /// EndRebuild.
    /// </summary>
    private bool _activeStationDevicesDrained;
    /// <summary>
    /// Last slot list passed to either public refresh method; replayed when the layout adapter
    /// publishes new non-empty entries.
    /// </summary>
    private IReadOnlyList<PlateSlotAssignment>? _lastKnownSlotAssignments;
    private string? _assignedElsewhereMessage;
    private readonly ReadOnlyObservableCollection<IStationTabVM> _stationTabs;

    /// <summary>
    /// All arguments except sportObservable are required. The injected observables are combined
    /// here, and none of the pipelines check disposal except the device rebuild.
    /// </summary>
    public StationDeviceListVM(
        IStationModel stationModel,
        IForcePlateDevicesModel forcePlateDevicesModel,
        IPressurePadDevicesModel pressurePadDevicesModel,
        ISensorPlateDevicesListVM sensorPlateDevicesListVM,
        ISensorPlateDeviceVMFactory sensorPlateDeviceVMFactory,
        SensorPlateDetectionFilterChain detectionFilterChain,
        IObservable<IStationTabVM?> selectedStationTab,
        ReadOnlyObservableCollection<IStationTabVM> stationTabs,
        IObservable<Unit> plateAssignmentsChanged,
        IObservable<IReadOnlySet<string>> unassignedDeviceIds,
        IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel,
        IDeviceLayoutModel deviceLayoutModel,
        IScheduler uiScheduler,
        IObservable<SportEnum>? sportObservable = null)
    {
        ArgumentNullException.ThrowIfNull(stationModel);
        ArgumentNullException.ThrowIfNull(forcePlateDevicesModel);
        ArgumentNullException.ThrowIfNull(pressurePadDevicesModel);
        ArgumentNullException.ThrowIfNull(sensorPlateDevicesListVM);
        ArgumentNullException.ThrowIfNull(sensorPlateDeviceVMFactory);
        ArgumentNullException.ThrowIfNull(detectionFilterChain);
        ArgumentNullException.ThrowIfNull(selectedStationTab);
        ArgumentNullException.ThrowIfNull(stationTabs);
        ArgumentNullException.ThrowIfNull(plateAssignmentsChanged);
        ArgumentNullException.ThrowIfNull(unassignedDeviceIds);
        ArgumentNullException.ThrowIfNull(activeSensorPlateLayoutModel);
        ArgumentNullException.ThrowIfNull(deviceLayoutModel);
        ArgumentNullException.ThrowIfNull(uiScheduler);

        _stationModel = stationModel;
        _activeStationDevices = new ReadOnlyObservableCollection<ISensorPlateDeviceVM>(_activeStationDevicesList);
        _diagramEntries = new ReadOnlyObservableCollection<IPlateLayoutEntryVM>(_diagramEntriesList);
        _pressurePadDevicesModel = pressurePadDevicesModel;
        _forcePlateDevicesModel = forcePlateDevicesModel;
        _stationTabs = stationTabs;
        _uiScheduler = uiScheduler;

        // Only stores the sport; it reaches the diagram on the next diagram rebuild, since this
        // stream does not trigger one.
        if (sportObservable != null)
        {
            sportObservable.ObserveOn(uiScheduler)
                .Subscribe(sport => _currentSport = sport)
                .AddTo(_subscriptions);
        }

        // Track the version of the most recently selected station for accurate expected-count comparison.
        selectedStationTab
            .CombineLatest(
                stationModel.StationStates,
                (tab, _) => tab)
            .Select(tab => tab is null ? null :
                stationModel.Stations.Items.FirstOrDefault(s => s.Id == tab.StationId))
            .Select(station => station is null ? null : deviceLayoutModel.GetVersionWithLayoutForStation(station))
            .ObserveOn(uiScheduler)
            .Subscribe(vwl => _currentVersion = vwl?.Version)
            .AddTo(_subscriptions);

        // Track the actively selected station tab for propagating calibration results.
        selectedStationTab
            .ObserveOn(uiScheduler)
            .Subscribe(tab => _currentTab = tab)
            .AddTo(_subscriptions);

        // plateAssignmentsChanged ensures the rebuild runs even when CombineLatest already has a cached value.
        var fpObservable = forcePlateDevicesModel.Devices.Connect()
            .ToCollection()
            .StartWith(Array.Empty<IForcePlateDevice>());
        // Both device streams start with an empty collection so CombineLatest can emit before
        // either device model reports, e.g. when a tab is selected before any hardware is found.
        var ppObservable = pressurePadDevicesModel.Devices.Connect()
            .ToCollection()
            .StartWith(Array.Empty<IPressurePadDevice>());
        // Starts with an empty set for the same reason, so the rebuild is not blocked waiting for
        // the first unassigned set.
        var unassignedIdsObservable = unassignedDeviceIds.StartWith(new HashSet<string>());
        // Main device rebuild: runs on any change to either device list, the selected tab, the
        // assignment signal or the unassigned set, and rebuilds the layout adapter, the active
        // device list, labels, warnings and trackers in that order.
        fpObservable.CombineLatest(ppObservable, selectedStationTab, (fp, pp, tab) => (fp, pp, tab))
            .CombineLatest(plateAssignmentsChanged.StartWith(Unit.Default), (x, _) => x)
            .CombineLatest(unassignedIdsObservable, (x, unassigned) => (x.fp, x.pp, x.tab, unassigned))
            .ObserveOn(uiScheduler)
            .Subscribe(x =>
            {
                // Emissions already queued on the UI scheduler can arrive after Dispose; they are
                // dropped here.
                if (_isDisposed)
                {
                    return;
                }

                // The scope clears the rebuild flag when the callback exits, by return or by
                // exception. If Dispose ran meanwhile, the scope end performs the drain that the
                // scheduled call skipped.
                using var _ = BeginRebuild();

                // Dispose previous adapters before replacing — prevents per-device property
                // subscription leak on re-selection (e.g., IsCalibrated propagation, IsConnected updates).
                foreach (var d in _activeStationDevicesList)
                {
                    d.Dispose();
                }

                _activeStationDevicesList.Clear();
                // Stored before the list is rebuilt because RefreshAssignedElsewhereMessage reads
                // it at the end of this callback.
                _unassignedDeviceIds = x.unassigned;

                // With no tab the list stays empty and the layout is released. The trackers,
                // labels and message are not recomputed on this path.
                if (x.tab is null)
                {
                    IsStationPartiallyAssigned = false;
                    CanDiagnostics = false;
                    // The layout adapter is owned here, so it is disposed before the property is
                    // cleared. CompositeDeviceVM points at the same instance.
                    _layout?.Dispose();
                    Layout = null;
                    CompositeDeviceVM = null;
                    return;
                }

                // Refresh snapshot before reading AssignedForcePlates/PressurePads.
                x.tab.RefreshAssignedPlates();

                // Case-insensitive sets, so identifier strings match the device models' string IDs
                // whatever their casing.
                var assignedPlates = x.tab.AssignedForcePlates.ToHashSet(StringComparer.OrdinalIgnoreCase);
                var assignedPads = x.tab.AssignedPressurePads.ToHashSet(StringComparer.OrdinalIgnoreCase);
                var hasAssignedDevices = assignedPlates.Count > 0 || assignedPads.Count > 0;

                // Connected devices assigned to this tab, force plates first and then pressure
                // pads. Assigned devices that are not connected do not appear here.
                var stagedHardware = x.fp
                    .Where(fp => assignedPlates.Contains(fp.Identifier.ToStringId()))
                    .Cast<IDataDeviceModel>()
                    .Concat(x.pp.Where(pp => assignedPads.Contains(pp.Identifier.ToStringId())).Cast<IDataDeviceModel>())
                    .ToArray();

                // Build Layout adapter from the primary device of the detection filter chain.
                var oldLayout = _layout;
                ISensorPlateDeviceVM? newLayoutAdapter = null;
                if (hasAssignedDevices)
                {
                    // The whole staged set goes through the filter chain. The first result is the
                    // primary device, and it is mapped back to a description; if any step yields
                    // null, Layout becomes null.
                    var unfilteredRaw = stagedHardware.Select(DeviceDescription.Create).ToArray();
                    var unfilteredPrimary = detectionFilterChain.Process(unfilteredRaw).FirstOrDefault();
                    if (unfilteredPrimary is not null)
                    {
                        var unfilteredDesc = DeviceDescription.MatchWithDevice(unfilteredPrimary, stagedHardware);
                        if (unfilteredDesc is not null)
                        {
                            newLayoutAdapter = sensorPlateDeviceVMFactory.CreateSensorPlateDeviceVM(unfilteredDesc);
                        }
                    }
                }
                // Layout and CompositeDeviceVM are set to the same adapter instance.
                Layout = newLayoutAdapter;
                CompositeDeviceVM = newLayoutAdapter;
                // The old adapter is disposed only after the new one is published, and only if it
                // is a different instance, so a reused adapter is never disposed.
                if (oldLayout is not null && !ReferenceEquals(oldLayout, newLayoutAdapter))
                {
                    oldLayout.Dispose();
                }

                // Build active devices list for diagnostics from the filtered chain output,
                // so _activeStationDevices reflects the chain's best view of connected devices.
                if (hasAssignedDevices)
                {
                    // The chain runs a second time for the device list, independent of the layout
                    // result.
                    var rawDevices = stagedHardware.Select(DeviceDescription.Create).ToArray();
                    var filteredDevicesList = detectionFilterChain.Process(rawDevices);
                    var itemsToProcess = new List<ISensorPlateDevice>();
                    foreach (var device in filteredDevicesList)
                    {
                        // Multi-plate results are flattened into their force plates and then their
                        // pressure pads, so each physical device gets its own view model.
                        if (device is SensorPlateDeviceMultiPlate multi)
                        {
                            itemsToProcess.AddRange(multi.ForcePlates);
                            foreach (var pp in multi.PressurePads)
                            {
                                itemsToProcess.Add(pp);
                            }
                        }
                        else
                        {
                            itemsToProcess.Add(device);
                        }
                    }
                    foreach (var device in itemsToProcess)
                    {
                        // Filter output that cannot be matched back to staged hardware gets no
                        // view model.
                        var desc = DeviceDescription.MatchWithDevice(device, stagedHardware);
                        if (desc is not null)
                        {
                            _activeStationDevicesList.Add(sensorPlateDeviceVMFactory.CreateSensorPlateDeviceVM(desc));
                        }
                    }
                }

                // Sort so plates lead in position order, pressure pads trail in position order.
                SortActiveDevices();

                // Update position labels from authoritative StationSlot data
                if (hasAssignedDevices)
                {
                    // Slots are the tab's force plate slots plus the station's pressure pad slots;
                    // if the station is not found, only the tab's slots are used.
                    var station = _stationModel.Stations.Items.FirstOrDefault(s => s.Id == x.tab.StationId);
                    var slots = (x.tab.ForcePlateSlots ?? Array.Empty<PlateSlotAssignment>())
                        .Concat(station?.PressurePadSlots ?? Array.Empty<PlateSlotAssignment>())
                        .ToList();
                    // Also records these slots as the last known assignments and re-sorts the
                    // list, since labels are a sort key.
                    RefreshDevicePositionLabels(slots);
                }

                // UPDATE-007a: partial-assignment warning signal.
                // Fires when the station has SOME assigned hardware but not enough to cover the version's
                // expected plate count.
                var expectedPlates = _currentVersion?.NumForcePlates ?? 1;
                // With no version known, one force plate and no pressure pads are expected.
                var expectedPads = _currentVersion?.NumPressurePads ?? 0;
                // Only stations with some assignment can be partial. Example: the version expects
                // 2 plates and 1 pad, and 1 plate and no pad are assigned, so the result is true.
                // When expectedPads is 0, pads are ignored.
                var partiallyAssigned = hasAssignedDevices && !(assignedPlates.Count >= expectedPlates && (expectedPads == 0 || assignedPads.Count >= expectedPads));

                IsStationPartiallyAssigned = partiallyAssigned;
                if (partiallyAssigned)
                {
                    // Continuing the example: shortPlates = 1, shortPads = 1, totalMissing = 2,
                    // giving the formatted message with 2. Whenever the station is partial,
                    // totalMissing is at least 1.
                    var shortPlates = Math.Max(0, expectedPlates - assignedPlates.Count);
                    var shortPads = Math.Max(0, expectedPads - assignedPads.Count);
                    var totalMissing = shortPlates + shortPads;
                    PartialAssignmentWarningText = totalMissing == 1
                        ? Loc.Service.GetString("Settings.Station.PartialAssignment.Warning.Singular")
                        : Loc.Service.GetFormattedString("Settings.Station.PartialAssignment.Warning", totalMissing);
                }
                else
                {
                    PartialAssignmentWarningText = string.Empty;
                }

                // CanDiagnostics is true when any active device supports sensor edge diagnostics.
                CanDiagnostics = _activeStationDevicesList.Any(d => d.EnableSensorEdgeDiagnostics);

                // Runs after the list and the unassigned set are final, because both feed the
                // suppression check.
                RefreshAssignedElsewhereMessage(forcePlateDevicesModel);
                // Both trackers are rebuilt after the list is final, so they subscribe to the new
                // view models and drop those of the old ones.
                RebuildBaselineTracker();
                RebuildCalibrationRefreshTracker(stationTabs, uiScheduler);

                // Refresh readiness for all tabs so they reflect current device state (e.g. undetected devices).
                foreach (var tab in stationTabs)
                {
                    // Every tab is refreshed, not only the selected one, because device detection
                    // affects readiness across stations.
                    tab.RefreshReadiness();
                }
            })
            .AddTo(_subscriptions);

        // Health flags come from station state, not from the device list. With no tab they are
        // true if any station qualifies; with a tab they cover only its own state, and a missing
        // state gives false.
        selectedStationTab.Select(tab => tab?.StationId)
            .CombineLatest(stationModel.StationStates, (id, states) => (id, states))
            .ObserveOn(uiScheduler)
            .Subscribe(x =>
            {
                var (tabId, states) = x;
                if (tabId is null)
                {
                    StationHasAssignedDevices = states.Any(s => s.Health.TotalPositions > 0);
                    HasActiveStationDevices = states.Any(s => s.Health.ConnectedCount > 0);
                }
                else
                {
                    var state = states.FirstOrDefault(s => s.StationId == tabId);
                    StationHasAssignedDevices = state is not null && state.Health.TotalPositions > 0;
                    HasActiveStationDevices = state is not null && state.Health.ConnectedCount > 0;
                }
            })
            .AddTo(_subscriptions);

        // True when every station has all of its assigned devices detected and calibrated.
        stationModel.Stations.Connect().ToCollection()
            .CombineLatest(plateAssignmentsChanged.StartWith(Unit.Default), (stations, _) => stations)
            .ObserveOn(uiScheduler)
            .Subscribe(stations =>
            {
                // An empty station collection gives false, and a single station with no assigned
                // identifiers makes the whole result false. This is re-evaluated only when the
                // station collection or the assignment signal emits, and IsCalibrated is read at
                // that moment.
                var any = stations.Count > 0 && stations.All(s =>
                {
                    // Stations with no assigned devices can never be calibrated.
                    if (s.ForcePlateIdentifiers.Count == 0 && s.PressurePadIdentifiers.Count == 0)
                    {
                        return false;
                    }

                    // Matches against the global detected-device list, so readiness covers every
                    // station whatever tab is selected.
                    var detected = sensorPlateDevicesListVM.SensorPlateDevicesList.Items
                        .Where(vm => vm.DescAndDevices.Devices.OfType<IForcePlateDevice>()
                                         .Any(fp => s.ForcePlateIdentifiers.Contains(fp.Identifier.ToStringId()))
                                  || vm.DescAndDevices.Devices.OfType<IPressurePadDevice>()
                                         .Any(pp => s.PressurePadIdentifiers.Contains(pp.Identifier.ToStringId())))
                        .ToList();
                    // Example: a station has plates A and B, and the matched view models contain
                    // only A, so detectedIds is {A}, B is missing and the station is not ready.
                    var detectedIds = detected
                        .SelectMany(vm => vm.DescAndDevices.Devices.OfType<IForcePlateDevice>()
                                              .Select(fp => fp.Identifier.ToStringId())
                                              .Concat(vm.DescAndDevices.Devices.OfType<IPressurePadDevice>()
                                                          .Select(pp => pp.Identifier.ToStringId())))
                        .ToHashSet();
                    // A station with any assigned device undetected is not ready, even though it
                    // has assignments.
                    return detected.Count > 0
                           && s.ForcePlateIdentifiers.Concat(s.PressurePadIdentifiers).All(detectedIds.Contains)
                           && detected.All(vm => vm.IsCalibrated == ThreeState.Success);
                });
                // Property change is raised only when the computed value differs.
                IsAllStationsReady = any;
            })
            .AddTo(_subscriptions);

        // Re-apply the last known slot assignments whenever the layout's entries change.
        this.WhenAnyValue(x => x.Layout)
            .Select(layout => layout?.LayoutEntriesSnapshots
                ?? Observable.Return((IReadOnlyCollection<IPlateLayoutEntryVM>?)Array.Empty<IPlateLayoutEntryVM>()))
            .Switch()
            .Where(entries => entries is { Count: > 0 })
            .ObserveOn(uiScheduler)
            .Subscribe(_ =>
            {
                // Switch follows the current adapter's entry snapshots only; a null layout yields
                // one empty snapshot, which the count filter drops. Each non-empty snapshot
                // replays the last known slots so new entries get slot assignments and the devices
                // keep their labels.
                if (_lastKnownSlotAssignments is not null)
                {
                    RefreshDiagramSlotAssignments(_lastKnownSlotAssignments);
                    RefreshDevicePositionLabels(_lastKnownSlotAssignments);
                }
            })
            .AddTo(_subscriptions);

        // Seeded with a value so the diagram pipeline below can emit before any layout is saved;
        // each save forces a diagram rebuild.
        var anyLayoutSavedRelay = new BehaviorSubject<Unit>(Unit.Default);
        activeSensorPlateLayoutModel.AnyLayoutSaved
            .Subscribe(v => anyLayoutSavedRelay.OnNext(v))
            .AddTo(_subscriptions);

        // Diagram rebuild runs on a tab, station-state, assignment or layout-save change. When
        // there is no tab or its station is not found, a null version-and-layout pair is passed,
        // which RebuildDiagramEntries treats as no diagram.
        selectedStationTab
            .CombineLatest(stationModel.StationStates, (tab, states) => tab)
            .CombineLatest(plateAssignmentsChanged.StartWith(Unit.Default), (tab, _) => tab)
            .CombineLatest(anyLayoutSavedRelay, (tab, _) => tab)
            .Select(tab => tab is null ? (null, (IStationTabVM?)null) :
                (stationModel.Stations.Items.FirstOrDefault(s => s.Id == tab.StationId) is { } station
                    ? deviceLayoutModel.GetVersionWithLayoutForStation(station)
                    : null, tab))
            .ObserveOn(uiScheduler)
            .Subscribe(x => RebuildDiagramEntries(x.Item1, x.Item2, forcePlateDevicesModel, deviceLayoutModel))
            .AddTo(_subscriptions);

        // ShouldShowLayoutDiagram: true when diagram entries exist (station selected with devices)
        this.WhenAnyValue(x => x.HasDiagramEntries)
            .ObserveOn(uiScheduler)
            .Subscribe(value => ShouldShowLayoutDiagram = value)
            .AddTo(_subscriptions);

        // Removed again in Dispose. The handler re-localizes the assigned-elsewhere text when the
        // UI culture changes.
        Loc.Service.CultureChanged += OnCultureChanged;
    }

    private void OnCultureChanged(object? sender, System.Globalization.CultureInfo e)
    {
        RefreshAssignedElsewhereMessage(_forcePlateDevicesModel);
    }

    /// <summary>
    /// Exposes the read-only wrapper over the rebuilt device list.
    /// </summary>
    public ReadOnlyObservableCollection<ISensorPlateDeviceVM> ActiveStationDevices => _activeStationDevices;

    /// <summary>
    /// Driven by station health ConnectedCount through the health pipeline, not by the device list.
    /// </summary>
    public bool HasActiveStationDevices
    {
        get => _hasActiveStationDevices;
        private set => this.RaiseAndSetIfChanged(ref _hasActiveStationDevices, value);
    }

    /// <summary>
    /// Driven by station health TotalPositions, for the selected station or for any station when
    /// none is selected.
    /// </summary>
    public bool StationHasAssignedDevices
    {
        get => _stationHasAssignedDevices;
        private set => this.RaiseAndSetIfChanged(ref _stationHasAssignedDevices, value);
    }

    /// <summary>
    /// True when the station has some but not all assigned hardware for its version.
    /// UPDATE-007a: drives the in-pane banner warning in the Settings device panel.
    /// Hardware remains usable — this is an informational readiness cue only.
    /// </summary>
    public bool IsStationPartiallyAssigned
    {
        get => _isStationPartiallyAssigned;
        private set => this.RaiseAndSetIfChanged(ref _isStationPartiallyAssigned, value);
    }

    /// <summary>
    /// Empty whenever the station is not partially assigned; otherwise holds the singular or
    /// counted localized warning.
    /// </summary>
    public string PartialAssignmentWarningText
    {
        get => _partialAssignmentWarningText;
        private set => this.RaiseAndSetIfChanged(ref _partialAssignmentWarningText, value);
    }

    /// <summary>
    /// True when any view model in the active list reports sensor edge diagnostics; false with no
    /// tab.
    /// </summary>
    public bool CanDiagnostics
    {
        get => _canDiagnostics;
        private set => this.RaiseAndSetIfChanged(ref _canDiagnostics, value);
    }

    /// <summary>True when every station has all of its assigned devices detected and calibrated.</summary>
    public bool IsAllStationsReady
    {
        get => _isAllStationsReady;
        private set => this.RaiseAndSetIfChanged(ref _isAllStationsReady, value);
    }

    /// <summary>True when any device in the Active Station Devices section has its Zero Set operation in progress.</summary>
    public bool IsBaselineInProgress
    {
        get => _isBaselineInProgress;
        private set => this.RaiseAndSetIfChanged(ref _isBaselineInProgress, value);
    }

    /// <summary>Name of the selected station while Zero Set is in progress; null otherwise.</summary>
    public string? BaselineStationName
    {
        get => _baselineStationName;
        private set => this.RaiseAndSetIfChanged(ref _baselineStationName, value);
    }

    /// <summary>
    /// The adapter built from the filter chain's primary device. It is owned here and disposed when
    /// it is replaced, when the tab is cleared, or in the drain.
    /// </summary>
    public ISensorPlateDeviceVM? Layout
    {
        get => _layout;
        private set => this.RaiseAndSetIfChanged(ref _layout, value);
    }

    /// <summary>
    /// Always set to the same instance as Layout by the rebuild, and never disposed separately.
    /// </summary>
    public ISensorPlateDeviceVM? CompositeDeviceVM
    {
        get => _compositeDeviceVM;
        private set => this.RaiseAndSetIfChanged(ref _compositeDeviceVM, value);
    }

    public ReadOnlyObservableCollection<IPlateLayoutEntryVM> DiagramEntries => _diagramEntries;

    /// <summary>
    /// Rotation in degrees taken from the device layout; reset to 0 when there is no tab or no
    /// version.
    /// </summary>
    public double DiagramRotation
    {
        get => _diagramRotation;
        private set => this.RaiseAndSetIfChanged(ref _diagramRotation, value);
    }

    /// <summary>
    /// Mirrored into ShouldShowLayoutDiagram by a constructor subscription.
    /// </summary>
    public bool HasDiagramEntries
    {
        get => _hasDiagramEntries;
        private set => this.RaiseAndSetIfChanged(ref _hasDiagramEntries, value);
    }

    public bool ShouldShowLayoutDiagram
    {
        get => _shouldShowLayoutDiagram;
        private set => this.RaiseAndSetIfChanged(ref _shouldShowLayoutDiagram, value);
    }

    /// <summary>
    /// Null whenever the message is suppressed or no other tab has assigned force plates.
    /// </summary>
    public string? AssignedElsewhereMessage
    {
        get => _assignedElsewhereMessage;
        private set => this.RaiseAndSetIfChanged(ref _assignedElsewhereMessage, value);
    }

    /// <summary>
    /// Suppressed when the active list has devices, when no force plates are connected, or when any
    /// device is unassigned. Otherwise it names every other tab with assigned force plates
    /// (pressure pads are not counted), joined with " and ". For example, tabs A, B and C give "A
    /// and B and C". _currentTab comes from a separate subscription.
    /// </summary>
    private void RefreshAssignedElsewhereMessage(IForcePlateDevicesModel forcePlateDevicesModel)
    {
        // When devices are already in the active station, unassigned tabs are irrelevant — suppress the message.
        if (_activeStationDevicesList.Count > 0 || forcePlateDevicesModel.Devices.Count == 0 || _unassignedDeviceIds.Count > 0)
        {
            AssignedElsewhereMessage = null;
            return;
        }

        var stationsWithAssignedDevices = _stationTabs
            .Where(t => t != _currentTab && t.AssignedForcePlates.Count > 0)
            .Select(t => t.Name)
            .ToList();

        if (stationsWithAssignedDevices.Count == 0)
        {
            AssignedElsewhereMessage = null;
            return;
        }

        var names = string.Join(" and ", stationsWithAssignedDevices);
        AssignedElsewhereMessage = Loc.Service.GetFormattedString("Settings.Station.PlateAssignment.AssignedElsewhere", names);
    }

    /// <summary>
    /// The previous subscription is dropped first. An empty list resets the flags directly.
    /// Otherwise CombineLatest emits once every device has reported its ZeroSetInProgress value,
    /// and any true value marks the baseline as in progress under the current tab's name.
    /// </summary>
    private void RebuildBaselineTracker()
    {
        _baselineTracker.Disposable = null;

        if (_activeStationDevicesList.Count == 0)
        {
            IsBaselineInProgress = false;
            BaselineStationName = null;
            return;
        }

        var anyInProgress = _activeStationDevicesList
            .Select(d => d.WhenAnyValue(x => x.ZeroSetInProgress))
            .CombineLatest(values => values.Any(v => v));

        _baselineTracker.Disposable = anyInProgress
            .ObserveOn(_uiScheduler)
            .Subscribe(inProgress =>
            {
                IsBaselineInProgress = inProgress;
                BaselineStationName = inProgress ? _currentTab?.Name : null;
            });
    }

    /// <summary>
    /// One subscription per device, collected in a group that replaces the previous group through
    /// the SerialDisposable. After the first value, any IsCalibrated change refreshes readiness on
    /// every tab.
    /// </summary>
    private void RebuildCalibrationRefreshTracker(
        ReadOnlyObservableCollection<IStationTabVM> stationTabs,
        IScheduler uiScheduler)
    {
        _calibrationRefreshTracker.Disposable = null;

        if (_activeStationDevicesList.Count == 0)
        {
            return;
        }

        var group = new DisposableGroup();
        foreach (var vm in _activeStationDevicesList)
        {
            vm.WhenAnyValue(x => x.IsCalibrated)
                .Skip(1)  // skip initial value to avoid false trigger at construction
                .ObserveOn(uiScheduler)
                .Subscribe(_ =>
                {
                    foreach (var tab in stationTabs)
                        tab.RefreshReadiness();
                })
                .AddTo(group);
        }
        _calibrationRefreshTracker.Disposable = group;
    }

    /// <summary>
    /// Sort order: plates (key 0) before pressure pads (key 1), then label ignoring case with a
    /// null label treated as empty, then connected devices first. OrderBy is stable, so ties keep
    /// their current order. Example: [PadB, Plate"2", Plate"1"] becomes [Plate"1", Plate"2", PadB].
    /// </summary>
    private void SortActiveDevices()
    {
        if (_activeStationDevicesList.Count <= 1)
        {
            return;
        }

        // Plates before pressure pads; within each group sort by PositionLabel ascending,
        // then connected devices first.
        var sorted = _activeStationDevicesList
            .OrderBy(d => d.DescAndDevices.SensorPlateDevice is SensorPlateDevicePressurePad ? 1 : 0)
            .ThenBy(d => d.PositionLabel ?? string.Empty, StringComparer.OrdinalIgnoreCase)
            .ThenByDescending(d => d.IsConnected)
            .ToList();

        // Reorders in place with Move, so bound views get move notifications instead of a reset.
        // Slots before i are already final, so each item is only ever moved backward into place.
        for (var i = 0; i < sorted.Count; i++)
        {
            var idx = _activeStationDevicesList.IndexOf(sorted[i]);
            if (idx != i)
            {
                _activeStationDevicesList.Move(idx, i);
            }
        }
    }

    /// <summary>
    /// Records the list even when it is empty; an empty list then changes no labels. Each view
    /// model is matched first by its first force plate device and then by its first pressure pad,
    /// ignoring case. A view model with no matching slot keeps its previous label.
    /// </summary>
    public void RefreshDevicePositionLabels(IReadOnlyList<PlateSlotAssignment> slotAssignments)
    {
        _lastKnownSlotAssignments = slotAssignments;
        if (slotAssignments is null or { Count: 0 })
        {
            return;
        }

        foreach (var vm in _activeStationDevicesList)
        {
            var fp = vm.DescAndDevices.Devices.OfType<IForcePlateDevice>().FirstOrDefault();
            if (fp is not null)
            {
                var fpStringId = fp.Identifier.ToStringId();
                var slot = slotAssignments.FirstOrDefault(s =>
                    string.Equals(s.DeviceIdentifier, fpStringId, StringComparison.OrdinalIgnoreCase));
                if (slot is not null)
                {
                    vm.PositionLabel = slot.PositionName;
                    continue;
                }
            }

            var pp = vm.DescAndDevices.Devices.OfType<IPressurePadDevice>().FirstOrDefault();
            if (pp is not null)
            {
                var ppStringId = pp.Identifier.ToStringId();
                var slot = slotAssignments.FirstOrDefault(s =>
                    string.Equals(s.DeviceIdentifier, ppStringId, StringComparison.OrdinalIgnoreCase));
                if (slot is not null)
                {
                    vm.PositionLabel = slot.PositionName;
                }
            }
        }

        // Labels are a sort key, so the list is re-sorted after they change.
        SortActiveDevices();
    }

    /// <summary>
    /// Records the list for later replay. This does nothing when the layout has no entries. An
    /// empty list clears every entry's slot; otherwise each entry is matched by its type, and entry
    /// types not handled here get null.
    /// </summary>
    public void RefreshDiagramSlotAssignments(IReadOnlyList<PlateSlotAssignment> slotAssignments)
    {
        _lastKnownSlotAssignments = slotAssignments;
        if (_layout?.LayoutEntries is null)
        {
            return;
        }

        foreach (var entry in _layout.LayoutEntries)
        {
            if (slotAssignments is null or { Count: 0 })
            {
                entry.SlotAssignment = null;
                continue;
            }

            PlateSlotAssignment? match = null;

            if (entry is PlateLayoutForcePlateEntryVM fpEntry)
            {
                match = FindSlotForDevice(slotAssignments, fpEntry.Identifier.Identifier);
            }
            else if (entry is PlateLayoutPressurePadEntryVM ppEntry)
            {
                match = FindSlotForDevice(slotAssignments, ppEntry.Identifier.Identifier);
            }
            else if (entry is PlateLayoutMultiEntryVM)
            {
                // Multi entries take the first slot whose device identifier appears anywhere in
                // the entry's identifier text, ignoring case.
                foreach (var slot in slotAssignments)
                {
                    if (slot.DeviceIdentifier is not null
                        && (entry.IdentifierText?.Contains(slot.DeviceIdentifier, StringComparison.OrdinalIgnoreCase) ?? false))
                    {
                        match = slot;
                        break;
                    }
                }
            }

            entry.SlotAssignment = match;
        }
    }

    /// <summary>
    /// Always clears the entries first. With no tab or no version, rotation is reset to 0 and no
    /// diagram is shown. When the version has no device layout, a default layout built from the
    /// version is used; if building it throws, the diagram stays empty and the rotation keeps its
    /// previous value.
    /// </summary>
    private void RebuildDiagramEntries(
        ISensorPlateVersionWithDeviceLayout? vwl,
        IStationTabVM? tab,
        IForcePlateDevicesModel forcePlateDevicesModel,
        IDeviceLayoutModel deviceLayoutModel)
    {
        _diagramEntriesList.Clear();
        if (tab is null)
        {
            DiagramRotation = 0;
            HasDiagramEntries = false;
            return;
        }

        if (vwl?.Version is null)
        {
            DiagramRotation = 0;
            HasDiagramEntries = false;
            return;
        }

        ISensorPlateVersionWithDeviceLayout layoutWithFallback;
        if (vwl.DeviceLayout is not null)
        {
            layoutWithFallback = vwl;
        }
        else
        {
            try
            {
                layoutWithFallback = new SensorPlateVersionDefaultLayoutEntry(vwl.Version);
            }
            catch
            {
                HasDiagramEntries = false;
                return;
            }
        }

        // Wrap in try-catch so that a throw during version transitions
        // (where version and layout can briefly get out-of-sync) clears the diagram cleanly
        // instead of leaving it in a partially-populated state — or crashing the app if
        // the exception escapes the ObserveOn scheduler continuation.
        try
        {
            RebuildDiagramEntriesCore(layoutWithFallback, tab, forcePlateDevicesModel, deviceLayoutModel);
        }
        catch (Exception ex)
        {
            Log.VM.Error(ex, "Failed to rebuild diagram entries during version/layout transition");
            _diagramEntriesList.Clear();
            HasDiagramEntries = false;
        }
    }

    /// <summary>
    /// Rotation comes from the layout. Slots are the tab's force plate slots plus the station's
    /// pressure pad slots. The station counts as assigned if either the station or the tab lists
    /// any device. The connected-ID set is passed so the factory can tell detected devices from
    /// slots that are only assigned.
    /// </summary>
    private void RebuildDiagramEntriesCore(
        ISensorPlateVersionWithDeviceLayout vwl,
        IStationTabVM tab,
        IForcePlateDevicesModel forcePlateDevicesModel,
        IDeviceLayoutModel deviceLayoutModel)
    {
        var version = vwl.Version;
        var deviceLayout = vwl.DeviceLayout;
        DiagramRotation = deviceLayout.Rotation.Value.Degrees;

        var station = _stationModel.Stations.Items.FirstOrDefault(s => s.Id == tab.StationId);
        IReadOnlyList<PlateSlotAssignment> slotAssignments = station is null
            ? (tab.ForcePlateSlots ?? Array.Empty<PlateSlotAssignment>())
            : (tab.ForcePlateSlots ?? Array.Empty<PlateSlotAssignment>())
                .Concat(station.PressurePadSlots ?? Array.Empty<PlateSlotAssignment>())
                .ToList();
        var assignedForcePlates = tab.AssignedForcePlates;
        var assignedPressurePads = tab.AssignedPressurePads;

        var hasAssignedDevices = (station?.ForcePlateIdentifiers.Count ?? 0) > 0
            || (station?.PressurePadIdentifiers.Count ?? 0) > 0
            || assignedForcePlates.Count > 0
            || assignedPressurePads.Count > 0;

        // Start from the connected devices, then add assigned slots whose devices are not
        // connected so they still appear on the diagram.
        var forcePlateIdentifiers = new List<ForcePlateIdentifier>();
        var pressurePadIdentifiers = new List<PressurePadIdentifier>();

        // When the station is assigned, the identifier lists hold every connected device, assigned
        // or not, plus assigned slots whose device is not connected. Example: connected plates {X}
        // and force plate slots {X, Y} give [X, Y]. Without assignments, both lists stay empty and
        // null slots are passed.
        if (hasAssignedDevices)
        {
            foreach (var fp in forcePlateDevicesModel.Devices.Items)
            {
                forcePlateIdentifiers.Add(fp.Identifier);
            }
            foreach (var pp in _pressurePadDevicesModel.Devices.Items)
            {
                pressurePadIdentifiers.Add(pp.Identifier);
            }

            var connectedFpIds = forcePlateDevicesModel.Devices.Items
                .Select(fp => fp.Identifier.ToStringId())
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            foreach (var slot in slotAssignments.Where(s => !s.IsPressurePad && s.DeviceIdentifier != null))
            {
                if (!connectedFpIds.Contains(slot.DeviceIdentifier!))
                {
                    // Slot strings that do not parse to an identifier are skipped.
                    var id = ForcePlateIdentifier.FromStringId(slot.DeviceIdentifier!);
                    if (id is not null)
                    {
                        forcePlateIdentifiers.Add(id);
                    }
                }
            }

            var connectedPpIds = _pressurePadDevicesModel.Devices.Items
                .Select(pp => pp.Identifier.ToStringId())
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            foreach (var slot in slotAssignments.Where(s => s.IsPressurePad && s.DeviceIdentifier != null))
            {
                if (!connectedPpIds.Contains(slot.DeviceIdentifier!))
                {
                    var id = PressurePadIdentifier.FromStringId(slot.DeviceIdentifier!);
                    if (id is not null)
                    {
                        pressurePadIdentifiers.Add(id);
                    }
                }
            }
        }

        // Build connected-device ID set so MakeEntries can tell detected devices apart
        // from merely assigned slots.
        var connectedPlateIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Covers all connected force plates and pressure pads, whatever their assignment.
        foreach (var fp in forcePlateDevicesModel.Devices.Items)
        {
            connectedPlateIds.Add(fp.Identifier.ToStringId());
        }
        foreach (var pp in _pressurePadDevicesModel.Devices.Items)
        {
            connectedPlateIds.Add(pp.Identifier.ToStringId());
        }

        var tabId = tab.StationId;
        foreach (var entry in LayoutEntriesFactory.MakeEntries(
            version,
            deviceLayout,
            pressurePadIdentifiers,
            forcePlateIdentifiers,
            deviceLayoutModel,
            hasAssignedDevices ? slotAssignments : null,
            tabId,
            connectedPlateIds,
            _currentSport))
        {
            _diagramEntriesList.Add(entry);
        }

        HasDiagramEntries = _diagramEntriesList.Count > 0;
        // The entries are new objects, so the stored highlight index is applied to them again.
        ApplyHighlight();
    }

    /// <summary>
    /// Stores the index so it survives later diagram rebuilds. A negative or out-of-range index
    /// leaves every entry unhighlighted.
    /// </summary>
    public void SetHighlightedPosition(int positionIndex)
    {
        _highlightedPositionIndex = positionIndex;
        ApplyHighlight();
    }

    /// <summary>
    /// Position is counted in list order. Only the entry at the stored index is highlighted, and
    /// every other entry is cleared, which also removes a highlight left from a previous index.
    /// </summary>
    private void ApplyHighlight()
    {
        if (_diagramEntriesList.Count == 0)
        {
            if (_highlightedPositionIndex >= 0)
            {
                Log.VM.Debug($"ApplyHighlight({_highlightedPositionIndex}): no diagram entries yet");
            }
            return;
        }

        var currentIndex = 0;
        foreach (var entry in _diagramEntriesList)
        {
            var shouldHighlight = currentIndex == _highlightedPositionIndex;
            entry.IsHighlighted = shouldHighlight;
            if (shouldHighlight)
            {
                Log.VM.Info($"Highlighted diagram entry {currentIndex}: Label='{entry.Label}'");
            }
            currentIndex++;
        }
    }

    /// <summary>
    /// The first slot whose identifier equals the raw identifier, or ends with "." followed by it,
    /// ignoring case. Example: raw "123" matches "FP.123" and "123" but not "FP123".
    /// </summary>
    private static PlateSlotAssignment? FindSlotForDevice(
        IReadOnlyList<PlateSlotAssignment> slotAssignments,
        string rawIdentifier) =>
        slotAssignments.FirstOrDefault(s =>
            s.DeviceIdentifier is not null
            && (string.Equals(s.DeviceIdentifier, rawIdentifier, StringComparison.OrdinalIgnoreCase)
                || s.DeviceIdentifier.EndsWith("." + rawIdentifier, StringComparison.OrdinalIgnoreCase)));

    /// <summary>
    /// Repeated calls do nothing. The culture handler and constructor subscriptions are released
    /// first, so no new rebuild starts. The device drain is queued on the UI scheduler, the thread
    /// the rebuilds run on, and a rebuild that is already running performs the drain when it ends.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        _isDisposed = true;

        Loc.Service.CultureChanged -= OnCultureChanged;
        _subscriptions.Dispose();

        _ = _uiScheduler.Schedule(DrainActiveStationDevices);

        _baselineTracker.Dispose();
        _calibrationRefreshTracker.Dispose();

        _currentVersion = null;
        _lastKnownSlotAssignments = null;
    }

    private IDisposable BeginRebuild()
    {
        // Paired with EndRebuild through the returned disposable; the rebuild callback holds it
        // for its whole body.
        _rebuildInProgress = true;
        return Disposable.Create(EndRebuild);
    }

    private void EndRebuild()
    {
        _rebuildInProgress = false;
        // If Dispose happened during this rebuild, the scheduled drain returned early, so the
        // drain runs here instead.
        if (_isDisposed)
        {
            DrainActiveStationDevices();
        }
    }

    /// <summary>
    /// Disposes active-station ViewModels and the layout, and clears the collection.
    /// Skipped while a rebuild is in progress; the rebuild drains on completion after disposal.
    /// </summary>
    private void DrainActiveStationDevices()
    {
        if (_activeStationDevicesDrained || _rebuildInProgress)
        {
            return;
        }

        // The flag is set before any disposal so that the scheduled call and EndRebuild can both
        // reach this point but dispose only once.
        _activeStationDevicesDrained = true;
        foreach (var device in _activeStationDevicesList.ToArray())
        {
            device.Dispose();
        }
        _activeStationDevicesList.Clear();
        _layout?.Dispose();
    }

    /// <summary>
    /// Fallback that pairs a version with a default layout from DeviceLayoutSettingFactory; the
    /// caller catches any exception its constructor throws. Deconstruct returns only the version.
    /// </summary>
    private sealed record SensorPlateVersionDefaultLayoutEntry : ISensorPlateVersionWithDeviceLayout
    {
        public SensorPlateVersionDefaultLayoutEntry(ISensorPlateVersion Version)
        {
            this.Version = Version;
            DeviceLayout = DeviceLayoutSettingFactory.Create(Version);
        }

        public ISensorPlateVersion Version { get; init; }

        public DeviceLayoutSetting DeviceLayout { get; }

        public void Deconstruct(out ISensorPlateVersion Version)
        {
            Version = this.Version;
        }
    }
}
