/*
 * Builds the station model's starting state and its reactive wiring. It checks the dependencies,
 * loads stations from settings or creates and saves a default one, and restores the active
 * station. With more than one station, it brings every station to one sensor plate version and
 * clears slot lists that no longer fit. Player changes then drive handedness switching or
 * assignment. Station snapshots, live device ids, participation, calibration signals, distribution
 * state and the active station are combined into a replayed state array that also triggers
 * readiness side effects. Every subscription goes into one group, so a single dispose detaches
 * them all.
 */
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Binding;
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Utils.Rx;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using ReactiveUI;
using TelnoRen.Model.Calibration;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;

namespace TelnoRen.Model.Station;

/// <summary>
/// Manages multi-station state, active station selection, and authority over
/// device assignments and player-to-station mapping.
/// </summary>
public sealed partial class StationModel : IStationModel, IStationDirectory, IStationCommands, IStationHardwareStore, IDisposable
{
    private readonly object _workModelLock = new();
    private readonly object _saveStationsLock = new();

    /// <summary>
    /// Station list whose Connect() feeds both the published station count and the snapshot stream,
    /// so adding or removing a station updates both.
    /// </summary>
    private readonly SourceList<IStation> _stations = new();
    /// <summary>
    /// Starts as null and replays the current active station to late subscribers; the constructor
    /// sets it from settings before any pipeline that combines it is built.
    /// </summary>
    private readonly BehaviorSubject<IStation?> _activeStation = new(null);
    /// <summary>
    /// Stays false until the hardware flag observable emits its first value.
    /// </summary>
    private readonly BehaviorSubject<bool> _isMultiStationLicensed = new(false);
    /// <summary>
    /// Derived value: licensed AND user-enabled, kept distinct by the CombineLatest subscription in
    /// the constructor.
    /// </summary>
    private readonly BehaviorSubject<bool> _isMultiStationMode = new(false);
    private readonly BehaviorSubject<bool> _hasHandednessMismatch = new(false);
    /// <summary>
    /// Reset to false on each non-null player change that passes the multi-station filters.
    /// </summary>
    private readonly BehaviorSubject<bool> _isOverrideActive = new(false);
    /// <summary>
    /// Has no initial value, so the snapshot pipeline prefixes it with StartWith; otherwise
    /// CombineLatest would not emit until the first assignment change.
    /// </summary>
    private readonly Subject<Unit> _plateAssignmentsChanged = new();
    private readonly Subject<Unit> _manualAssignmentsChanged = new();
    /// <summary>
    /// Receives override-cleared entries and plate connect and disconnect entries from the
    /// constructor's subscriptions.
    /// </summary>
    private readonly StationEventLog _eventLog = new();
    private readonly BehaviorSubject<string?> _lastSwitchReason = new(null);

    // ---- Switch transition & readiness gating ----
    private readonly BehaviorSubject<bool> _isSwitchingStationObs = new(false);
    private readonly BehaviorSubject<string?> _switchTargetName = new(null);
    private readonly Subject<string> _switchTransitionError = new();
    private readonly BehaviorSubject<bool> _allStationsUnhealthy = new(false);
    private readonly BehaviorSubject<StationSwitchStatus> _switchStatus = new(StationSwitchStatus.Idle);
    private readonly BehaviorSubject<PlateDistributionResult?> _distributionState = new(null);
    /// <summary>
    /// Pulse that forces the station snapshots to be rebuilt without any change to the list or the
    /// assignments.
    /// </summary>
    private readonly Subject<Unit> _stateInvalidated = new();
    /// <summary>
    /// Keeps only the latest computed state array, so a new subscriber to _stationStates gets the
    /// current states at once.
    /// </summary>
    private readonly ReplaySubject<ImmutableArray<StationState>> _stationStatesSource = new(1);

    /// <summary>
    /// Holds every constructor subscription; disposing it detaches from the player event, the
    /// device lists and the mediator.
    /// </summary>
    private readonly DisposableGroup _subscriptions = new();

    public StationModel(
        StationSettings stationSettings,
        IHardwareFlagsModel hardwareFlags,
        IActiveStudentService activeStudentService,
        IForcePlateDevicesModel forcePlateDevicesModel,
        IPressurePadDevicesModel pressurePadDevicesModel,
        Lazy<IWorkModel> workModelLazy,
        Lazy<ICaptureModel> captureModel,
        Lazy<IStationAssignmentService> assignmentService,
        PlateDistributionService plateDistributionService,
        ICalibrationSnapshotStore calibrationSnapshotStore,
        ICalibrationEventMediator calibrationEventMediator,
        IStationConfigurationMediator stationConfigMediator,
        ISchedulers schedulers,
        TimeProvider? timeProvider = null,
        IBrandingFlagsModel? brandingFlags = null)
    {
        // The checks run before any state is touched, so a rejected argument throws before
        // settings can be saved or the mediator notified.
        ArgumentNullException.ThrowIfNull(stationSettings);
        ArgumentNullException.ThrowIfNull(hardwareFlags);
        ArgumentNullException.ThrowIfNull(activeStudentService);
        ArgumentNullException.ThrowIfNull(forcePlateDevicesModel);
        ArgumentNullException.ThrowIfNull(pressurePadDevicesModel);
        ArgumentNullException.ThrowIfNull(workModelLazy);
        ArgumentNullException.ThrowIfNull(captureModel);
        ArgumentNullException.ThrowIfNull(plateDistributionService);
        ArgumentNullException.ThrowIfNull(calibrationSnapshotStore);
        ArgumentNullException.ThrowIfNull(calibrationEventMediator);
        ArgumentNullException.ThrowIfNull(stationConfigMediator);
        ArgumentNullException.ThrowIfNull(schedulers);

        _stationSettings = stationSettings;
        _brandingFlags = brandingFlags;
        _activeStudentService = activeStudentService;
        _forcePlateDevicesModel = forcePlateDevicesModel;
        _pressurePadDevicesModel = pressurePadDevicesModel;
        _captureModel = captureModel;
        _assignmentServiceLazy = assignmentService;
        _workModelLazy = workModelLazy;
        _plateDistributionService = plateDistributionService;
        _calibrationSnapshotStore = calibrationSnapshotStore;
        _schedulers = schedulers;
        // A caller may supply another clock; null falls back to the system clock.
        _timeProvider = timeProvider ?? TimeProvider.System;
        // Seeded from the persisted settings so the CombineLatest that derives multi-station mode
        // has a value at once.
        _isMultiStationUserEnabled = new BehaviorSubject<bool>(stationSettings.IsMultiStationUserEnabled);
        // A missing persisted value becomes the enum's default value.
        _plateConfigurationSource = new BehaviorSubject<ConfigurationSource>(stationSettings.PlateConfigurationSource.GetValueOrDefault());
        _sensorPlateParticipation = new BehaviorSubject<SensorPlateParticipation>(
            FromSetting(stationSettings.SensorPlateParticipation.GetValueOrDefault()));

        // Load stations from settings, or auto-create a default for single-station mode
        foreach (StationSetting stationSetting in stationSettings.Stations)
        {
            // Stations are added in settings order; the first one becomes the active station when
            // no saved id matches.
            _stations.Add(new Station(stationSetting));
        }

        // With no persisted stations, one station named "Station 1" is added to both the model and
        // the settings and saved at once, so the next start loads it instead of creating another.
        if (_stations.Count == 0)
        {
            StationSetting defaultSetting = new()
            {
                Name = "Station 1"
            };

            _stations.Add(new Station(defaultSetting));
            stationSettings.Stations.Add(defaultSetting);
            stationSettings.Save();

            Log.Model.Info("Created default station for single-station mode");
        }


        // Publish initial state to mediator.
        stationConfigMediator.PublishConfigurationSource(stationSettings.PlateConfigurationSource.GetValueOrDefault());
        // Published after loading, so the count is at least 1.
        stationConfigMediator.PublishStationCount(_stations.Count);
        // Lets the mediator change the plate configuration source by calling back into
        // SetPlateConfigurationSource.
        stationConfigMediator.RegisterSetSourceCallback(SetPlateConfigurationSource);

        // Keep mediator in sync whenever the observable changes (also fires on subscription start).
        _subscriptions.Add(_stations.Connect()
            .ToCollection()
            .Select(s => s.Count)
            .DistinctUntilChanged()
            .Subscribe(count => stationConfigMediator.PublishStationCount(count)));

        // The BehaviorSubject emits its current value on subscribe, so the mediator gets the
        // source again right away and then only on changes.
        _subscriptions.Add(_plateConfigurationSource
            .DistinctUntilChanged()
            .Subscribe(source => stationConfigMediator.PublishConfigurationSource(source)));

        // Ensure dual-handedness stations always have correct plate roles.
        if (stationSettings.Configuration == StationConfiguration.DualHandedness)
        {
            // Runs before the active station is restored and before the version sync, so both see
            // the normalized plate roles.
            NormalizeDualHandednessStations();
        }

        // Track feature flag for multi-station licensing
        _subscriptions.Add(hardwareFlags.IsMultiStationSupported
            .Subscribe(v => _isMultiStationLicensed.OnNext(v)));

        // Compute combined multi-station mode: licensed AND user-enabled
        _subscriptions.Add(_isMultiStationLicensed
            .CombineLatest(_isMultiStationUserEnabled, (licensed, userEnabled) => licensed && userEnabled)
            .DistinctUntilChanged()
            .Subscribe(v => _isMultiStationMode.OnNext(v)));

        // Restore the active station from settings, falling back to the first station.
        IStation? persistedStation = null;
        // Guid.Empty means no saved selection, so the lookup is skipped.
        if (stationSettings.ActiveStationId != Guid.Empty)
        {
            persistedStation = _stations.Items.FirstOrDefault(s => s.Id == stationSettings.ActiveStationId);
        }

        // The list holds at least one station by now, so the fallback to the first station always
        // yields one.
        persistedStation ??= _stations.Items.FirstOrDefault();
        if (persistedStation is not null)
        {
            _activeStation.OnNext(persistedStation);
            // Writes the fallback station's id back into settings in memory; it is persisted only
            // if a later save runs.
            _stationSettings.ActiveStationId = persistedStation.Id;
        }

        // Sync SensorPlateVersion across all stations
        if (_stations.Count > 1)
        {
            // Example: three stations with versions 2, 2 and 3 give the distinct list [2, 3].
            List<int> distinctVersions = _stations.Items.Select(s => s.SensorPlateVersion).Distinct().ToList();

            int authoritativeVersion;
            if (distinctVersions.Count > 1)
            {
                // On divergence the active station's version wins. If it is 0, the first non-zero
                // version in list order is used. Example: active 0, others 3 and 4 gives 3; if all
                // are 0 the result stays 0.
                authoritativeVersion = persistedStation?.SensorPlateVersion ?? 0;
                if (authoritativeVersion == 0)
                {
                    authoritativeVersion = _stations.Items
                        .Select(s => s.SensorPlateVersion).FirstOrDefault(v => v != 0);
                }

                Log.Model.Warn($"Detected divergent SensorPlateVersion across stations: " +
                                              $"[{string.Join(", ", distinctVersions)}]. " +
                                              $"Resyncing all stations to version {authoritativeVersion} " +
                                              $"(from active station '{persistedStation?.Name}').");
            }
            else
            {
                // All stations agree, so their shared version is kept and nothing is logged.
                authoritativeVersion = distinctVersions[0];
            }

            // Shape-validate each station against the version's expected FP/PP counts.
            // A station with more slots than the version supports is a stale snapshot
            // — clear both slot lists so distribution rebuilds them. Also clear stations
            // whose SensorPlateVersion differs from the authoritative.
            ISensorPlateVersion? versionInfo = SensorPlateVersions.TryGetFromVersionNumber(authoritativeVersion);
            // Divergence alone marks the settings as modified, so the resynced versions are saved
            // even before the loop decides anything.
            bool didModify = distinctVersions.Count > 1;

            foreach (IStation s in _stations.Items)
            {
                bool versionMismatch = s.SensorPlateVersion != authoritativeVersion;
                // When the version is unknown, int.MaxValue disables the overflow test, so only a
                // version mismatch can clear slots.
                int fpExpected = versionInfo?.NumForcePlates ?? int.MaxValue;
                int ppExpected = versionInfo?.NumPressurePads ?? int.MaxValue;
                // Example: a version expecting 2 force plates and a station persisted with 3 gives
                // fpOverflow true, and the slots are cleared.
                bool fpOverflow = s.ForcePlateSlots.Count > fpExpected;
                bool ppOverflow = s.PressurePadSlots.Count > ppExpected;

                // A station with the right version and no overflow keeps its slots untouched.
                if (!versionMismatch && !fpOverflow && !ppOverflow)
                {
                    continue;
                }

                if (versionMismatch)
                {
                    Log.Model.Info(
                        $"Clearing {s.ForcePlateSlots.Count}FP+{s.PressurePadSlots.Count}PP " +
                        $"stale slots on station '{s.Name}' (version {s.SensorPlateVersion} → {authoritativeVersion})");
                }
                else
                {
                    Log.Model.Warn(
                        $"Station '{s.Name}' has overflow slot shape: " +
                        $"persisted {s.ForcePlateSlots.Count}FP+{s.PressurePadSlots.Count}PP " +
                        $"but version {authoritativeVersion} expects {fpExpected}FP+{ppExpected}PP. " +
                        $"Clearing slots so distribution can re-populate from live devices.");
                }

                // Both lists are cleared even when only one overflowed, so distribution rebuilds
                // the station's whole shape.
                s.ClearForcePlates();
                s.ClearPressurePads();
                if (versionMismatch)
                {
                    // Only a mismatch rewrites the version; an overflow-only station keeps its
                    // version.
                    s.SensorPlateVersion = authoritativeVersion;
                }

                didModify = true;
            }

            // A true result means stations were changed, which adds to the need to save.
            if (RepairPlatesHeldByTwoStations())
            {
                didModify = true;
            }

            if (didModify)
            {
                // One save covers every change made in this block; single-station setups never
                // reach it.
                SaveStations();
            }
        }

        // Subscribe to player changes — automatic station switching based on handedness
        IObservable<Student?> playerChanged = Observable.FromEvent<Student?>(
                h => activeStudentService.ActiveStudentChanged += h,
                h => activeStudentService.ActiveStudentChanged -= h);

        // Player cleared in multi-station mode — log and hold current station
        _subscriptions.Add(playerChanged.Where(student => student is null)
                                        .Subscribe(_ => Log.Model.Debug(
                                                       "No player assigned — staying on current station (walk-up mode)")));

        // Handedness mode: override cleared when player changes, switch to the handedness station and assign
        _subscriptions.Add(playerChanged
            .Where(student => student is not null)
            .WithLatestFrom(_isMultiStationMode, (student, isMulti) => (Student: student!, IsMulti: isMulti))
            .Where(v => v.IsMulti &&
                        stationSettings.SwitchMode == StationSwitchMode.AutomaticOnLeftyToggle)
            .Subscribe(v =>
            {
                // While a rotation is in progress, override clearing, switching and assignment are
                // skipped. WithLatestFrom reads the multi-station BehaviorSubject, which always
                // holds a value, so no player change is dropped for lack of a mode.
                if (_isRotatingPlayer) return;

                // The event is logged only when an override was actually active; the reset below
                // runs in every case.
                if (_isOverrideActive.Value)
                {
                    _eventLog.Log(StationEventType.OverrideCleared, "Override cleared by player change (handedness mode)");
                }

                _isOverrideActive.OnNext(false);
                // The switch comes before the assignment, so the player is assigned to the station
                // that matches their handedness.
                SwitchToHandednessStation(v.Student.Handedness);
                AssignPlayerToActiveStation(v.Student);
            }));

        // Manual mode: override cleared when player changes, assign to active station
        _subscriptions.Add(playerChanged
            .Where(student => student is not null)
            .WithLatestFrom(_isMultiStationMode, (student, isMulti) => (Student: student!, IsMulti: isMulti))
            .Where(v => v.IsMulti && stationSettings.SwitchMode != StationSwitchMode.AutomaticOnLeftyToggle)
            .Subscribe(v =>
            {
                // The same rotation guard as the handedness pipeline; the two pipelines split on
                // SwitchMode, so each player change reaches at most one of them.
                if (_isRotatingPlayer) return;

                if (_isOverrideActive.Value)
                {
                    _eventLog.Log(StationEventType.OverrideCleared, "Override cleared by player change (manual mode)");
                }

                _isOverrideActive.OnNext(false);
                // In manual mode the active station is left as it is, and the player joins
                // whichever station is active.
                AssignPlayerToActiveStation(v.Student);
            }));

        // Recompute handedness mismatch on any significant state change:
        //   - player change (starts with the current player)
        //   - active station change
        //   - multi-station mode toggled
        _subscriptions.Add(playerChanged
            .StartWith(_activeStudentService.ActiveStudent)
            .CombineLatest(_activeStation, _isMultiStationMode,
                (student, station, isMulti) => (student, station, isMulti))
            .Subscribe(v => UpdateHandednessMismatch(v.student, v.station, v.isMulti)));

        // Log plates connecting and disconnecting against their stations
        _subscriptions.Add(forcePlateDevicesModel.Devices.Connect()
            .OnItemAdded(device =>
            {
                // The device id is matched against station slots; an id held by no station is
                // logged as unassigned.
                string deviceId = device.Identifier.ToStringId();
                IStation? station = FindStationByDeviceId(deviceId);
                if (station is not null)
                {
                    Log.Model.Info($"Plate {deviceId} reconnected to station '{station.Name}'");
                    _eventLog.Log(StationEventType.PlateReconnected,
                        $"Plate {deviceId} connected to station '{station.Name}'");
                }
                else
                {
                    Log.Model.Warn($"Plate {deviceId} connected but not assigned to any station");
                    _eventLog.Log(StationEventType.PlateReconnected, $"Plate {deviceId} connected (unassigned)");
                }
            })
            .OnItemRemoved(device =>
            {
                // With invokeOnUnsubscribe set to true, this also runs for each device still
                // present when the subscription is disposed, logging a disconnect for each.
                string deviceId = device.Identifier.ToStringId();
                IStation? station = FindStationByDeviceId(deviceId);
                if (station is not null)
                {
                    Log.Model.Info($"Plate {deviceId} disconnected from station '{station.Name}'");
                    _eventLog.Log(StationEventType.PlateDisconnected,
                        $"Plate {deviceId} disconnected from station '{station.Name}'");
                }
                else
                {
                    _eventLog.Log(StationEventType.PlateDisconnected, $"Plate {deviceId} disconnected");
                }
            }, invokeOnUnsubscribe: true).Subscribe());

        // MergeMany subscribes to each pad's DefinitionFileChanged and drops that subscription
        // when the pad leaves the list; the file info is discarded and only the tick is kept.
        IObservable<Unit> pressurePadDefinitionSignal = pressurePadDevicesModel.Devices.Connect()
            .MergeMany(pp => Observable.FromEvent<DefinitionFileInfo>(
                h => pp.DefinitionFileChanged += h, h => pp.DefinitionFileChanged -= h))
            .Select(_ => Unit.Default);

        // Snapshots are rebuilt on a list change, an assignment change, a definition change or an
        // invalidation. StartWith lets the first station list emit at once. Only Station instances
        // produce snapshots; any other IStation is dropped.
        IObservable<ImmutableArray<StationSnapshot>> stationsSnapshots = _stations.Connect()
            .ToCollection()
            .CombineLatest(
                _plateAssignmentsChanged.StartWith(Unit.Default),
                pressurePadDefinitionSignal.StartWith(Unit.Default),
                _stateInvalidated.StartWith(Unit.Default),
                (stations, _, _, _) => stations.OfType<Station>().Select(s => s.ToSnapshot()).ToImmutableArray());

        // Ids compare case-insensitively. Starting with an empty set lets states be computed
        // before the device list first emits.
        IObservable<ImmutableHashSet<string>> fpDeviceIds = forcePlateDevicesModel.Devices.Connect()
            .ToCollection()
            .Select(ds => ds.Select(d => d.Identifier.ToStringId())
                            .ToImmutableHashSet(StringComparer.OrdinalIgnoreCase))
            .StartWith(ImmutableHashSet<string>.Empty);

        // Same shape as the force plate ids, so a pad missing from this set reads as not
        // connected.
        IObservable<ImmutableHashSet<string>> ppDeviceIds = pressurePadDevicesModel.Devices.Connect()
            .ToCollection()
            .Select(ds => ds.Select(d => d.Identifier.ToStringId())
                            .ToImmutableHashSet(StringComparer.OrdinalIgnoreCase))
            .StartWith(ImmutableHashSet<string>.Empty);

        // Emit on mediator calibration events and on device calibration revision changes.
        IObservable<Unit> calibrationRevisionSignal = forcePlateDevicesModel.Devices.Connect()
            .MergeMany(fp => fp.WhenAnyValue(d => d.CalibrationRevision).Skip(1))
            .Merge(pressurePadDevicesModel.Devices.Connect()
                .MergeMany(pp => pp is IHardwareDeviceCalibrate calc
                    ? calc.WhenAnyValue(d => d.CalibrationRevision).Skip(1)
                    : Observable.Empty<int>()))
            .Select(_ => Unit.Default);

        // Skip(1) drops each device's current revision, so only later changes count. Pads that do
        // not implement IHardwareDeviceCalibrate add nothing. StartWith gives the state pipeline
        // its first tick.
        IObservable<Unit> stationInputSignals = calibrationEventMediator.CalibrationCompleted
            .Select(_ => Unit.Default)
            .Merge(calibrationRevisionSignal)
            .StartWith(Unit.Default);

        // SensorPlateParticipation is a stream input so the station states react to participation changes.
        IObservable<SensorPlateParticipation> participation =
            _sensorPlateParticipation.DistinctUntilChanged();

        // Exposed as a plain observable before the pipeline is subscribed; the replay buffer fills
        // on the first computed states.
        _stationStates = _stationStatesSource.AsObservable();
        stationsSnapshots
            .CombineLatest(
                fpDeviceIds,
                ppDeviceIds,
                participation,
                stationInputSignals,
                _distributionState.AsObservable(),
                _activeStation.AsObservable(),
                ComputeStationStates)
            .Select(EnrichWithLiveData)
            .Subscribe(
                onNext: states =>
            {
                // States are published before the side effects run, so subscribers see the new
                // array before ApplyReadinessSideEffects acts on it.
                _stationStatesSource.OnNext(states);
                ApplyReadinessSideEffects(states);
            })
            .AddTo(_subscriptions);
    }
}
