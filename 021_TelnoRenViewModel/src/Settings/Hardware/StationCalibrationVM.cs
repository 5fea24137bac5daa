/*
 * Keeps a station's sensor-plate calibration state in step with the connected devices and the
 * station plate assignments, and drives the configure, calibrate and diagnostics buttons. The
 * constructor subscribes to device-list, station and assignment observables. Those subscriptions
 * update cached fields, set the calibrating flag and trigger staleness evaluation on the UI
 * scheduler. Calibration runs each connected device's own command, then a snapshot is saved
 * through PersistCalibrationSnapshotIfNeeded. That happens either at once when every connected
 * device was already calibrated, or later when the device list reports all connected devices
 * calibrated. EvaluateCalibrationStaleness compares the stored snapshots with current assignments,
 * seeds or refreshes snapshots where it can, and publishes the worst staleness as the warning flag
 * and status text.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Interaction.Enums;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Model.Station;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using MelraLin.Utils.Rx;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using DynamicData;
using DynamicData.Binding;

namespace TelnoRen.ViewModel.Settings.Hardware;

/// <summary>
/// Owns every subscription it creates and the three commands, so Dispose must be called to detach
/// it from the long-lived device list and station model.
/// </summary>
public sealed class StationCalibrationVM
    : ReactiveObject,
      IStationCalibrationVM,
      IDisposable
{
    #region Dependencies

    private readonly IStationModel _stationModel;
    private readonly TimeProvider _timeProvider;
    private readonly ISensorPlateDevicesListVM _sensorPlateDevicesListVM;
    private readonly StationSettings _stationSettings;
    private readonly ICalibrationSnapshotStore _calibrationSnapshotStore;

    // ── Station data (latest-value readers from observables) ──

    private readonly ReadOnlyObservableCollection<ISensorPlateDeviceVM> _activeStationDevices;
    /// <summary>
    /// Latest value pushed by the compositeDeviceVM observable; it stays null until that observable
    /// first emits, and the configure paths then fall back to the first connected active device.
    /// </summary>
    private ISensorPlateDeviceVM? _compositeDeviceVM;
    private ReadOnlyObservableCollection<IStationTabVM> _stationTabs;

    // ── Commands ──

    private readonly ReactiveCommand<Unit, Unit> _configureSensorPlateCommand;
    private readonly ReactiveCommand<Unit, Unit> _calibrateSensorPlateCommand;
    private readonly ReactiveCommand<Unit, Unit> _diagnosticsSensorPlateCommand;

    #endregion

    // ── Calibration status ──
    private string _calibrationStatusText = string.Empty;
    private bool _showCalibrationWarning;
    private CalibrationStaleness _activeCalibrationStaleness;
    private bool _needsRecalibration;
    private bool _isSensorPlateCalibrating;
    /// <summary>
    /// Five-minute timer for the current calibration batch; it is replaced on each calibrate click
    /// and disposed when a snapshot is persisted or the view model is disposed.
    /// </summary>
    private IDisposable? _calibrationTimeoutSub;
    /// <summary>
    /// Latest selected tab; PersistCalibrationSnapshotIfNeeded always saves a snapshot for this
    /// station even if its devices do not all report Success.
    /// </summary>
    private IStationTabVM? _selectedStationTabLatest;
    private bool _isDisposed;

    /// <summary>
    /// Collects the constructor's long-lived subscriptions so Dispose can detach them all at once.
    /// </summary>
    private readonly DisposableGroup _subscriptions = new([]);

    public StationCalibrationVM(
        IStationModel stationModel,
        ISensorPlateDevicesListVM sensorPlateDevicesListVM,
        StationSettings stationSettings,
        ICalibrationSnapshotStore calibrationSnapshotStore,
        IObservable<IStationTabVM> selectedStationTab,
        IObservable<ReadOnlyObservableCollection<IStationTabVM>> stationTabs,
        ReadOnlyObservableCollection<ISensorPlateDeviceVM> activeStationDevices,
        IObservable<ISensorPlateDeviceVM> compositeDeviceVM,
        IObservable<bool> hasActiveStationDevices,
        IObservable<bool> canDiagnostics,
        ISchedulers schedulers,
        TimeProvider? timeProvider = null)
    {
        ArgumentNullException.ThrowIfNull(stationModel);
        ArgumentNullException.ThrowIfNull(sensorPlateDevicesListVM);
        ArgumentNullException.ThrowIfNull(stationSettings);
        ArgumentNullException.ThrowIfNull(calibrationSnapshotStore);
        ArgumentNullException.ThrowIfNull(selectedStationTab);
        ArgumentNullException.ThrowIfNull(stationTabs);
        ArgumentNullException.ThrowIfNull(activeStationDevices);
        ArgumentNullException.ThrowIfNull(compositeDeviceVM);
        ArgumentNullException.ThrowIfNull(hasActiveStationDevices);
        ArgumentNullException.ThrowIfNull(canDiagnostics);
        ArgumentNullException.ThrowIfNull(schedulers);

        _stationModel = stationModel;
        _timeProvider = timeProvider ?? TimeProvider.System;
        _sensorPlateDevicesListVM = sensorPlateDevicesListVM;
        _stationSettings = stationSettings;
        _calibrationSnapshotStore = calibrationSnapshotStore;
        _activeStationDevices = activeStationDevices;
        // Starts as an empty collection, so any staleness evaluation that runs before stationTabs
        // first emits finds no tabs and reports Current.
        _stationTabs = new([]);
        stationTabs.Subscribe(tabs => _stationTabs = tabs).AddTo(_subscriptions);
        selectedStationTab.Subscribe(tab => _selectedStationTabLatest = tab).AddTo(_subscriptions);
        compositeDeviceVM.Subscribe(vm => _compositeDeviceVM = vm).AddTo(_subscriptions);

        var uiScheduler = schedulers.UiDispatcher;

        // AutoRefresh re-emits the collection whenever a device's IsConnected changes, so the flag
        // tracks connects and disconnects as well as additions and removals; StartWith(false)
        // keeps dependent commands disabled until the list first emits.
        var anyDeviceConnected = _sensorPlateDevicesListVM.SensorPlateDevicesList
            .Connect()
            .AutoRefresh(d => d.IsConnected)
            .ToCollection()
            .Select(devices => devices.Any(d => d.IsConnected))
            .StartWith(false);

        // Multi-station: per-station devices connected; single-station: any device connected.
        var canConfigure = _stationModel.IsMultiStationMode
            .StartWith(false)
            .CombineLatest(hasActiveStationDevices, anyDeviceConnected,
                (isMulti, perStation, anyConnected) => isMulti ? perStation : anyConnected)
            .DistinctUntilChanged()
            .ObserveOn(uiScheduler);

        // CanExecute changes are moved onto the UI scheduler so command state notifications reach
        // bound controls on the dispatcher thread.
        var canRunDiagnostics = canDiagnostics
            .ObserveOn(uiScheduler);

        _configureSensorPlateCommand = ReactiveCommand.Create(
            () =>
            {
                // The composite device takes precedence; only when none has been pushed is the
                // first connected device of the active station used, and with neither nothing
                // happens.
                var device = _compositeDeviceVM
                    ?? _activeStationDevices.FirstOrDefault(d => d.IsConnected);
                if (device is not null)
                {
                    // Failures of the device command are logged as a warning here and so never
                    // reach the ThrownExceptions logger below.
                    try { device.ConfigureHardwareDeviceCommand?.Execute(null); }
                    catch (Exception ex) { Log.VM.Warn(ex, $"Configuration failed for '{device.Name}'"); }
                }
            },
            canConfigure,
            outputScheduler: null);

        _calibrateSensorPlateCommand = ReactiveCommand.Create(
            () =>
            {
                // Calibration works on connected devices from the full device list, not only the
                // active station's devices, so in multi-station mode every station's connected
                // plates are calibrated together.
                var connectedDevices = _sensorPlateDevicesListVM.SensorPlateDevicesList.Items
                    .Where(d => d.IsConnected)
                    .ToList();

                if (connectedDevices.Count == 0)
                    return;

                // Taken before any device command runs; if every device already reports Success,
                // no IsCalibrated change will follow, so the completion pipeline below would never
                // fire.
                var wasFullyCalibrated = connectedDevices.All(d => d.IsCalibrated == ThreeState.Success);

                IsSensorPlateCalibrating = true;
                // Disposing the previous timer means a second click restarts the five-minute
                // window instead of letting an earlier timer clear the flag mid-batch.
                _calibrationTimeoutSub?.Dispose();
                _calibrationTimeoutSub = Observable.Timer(TimeSpan.FromMinutes(5))
                    .ObserveOn(uiScheduler)
                    .Subscribe(_ =>
                    {
                        // The timer only clears the flag if completion has not already done so;
                        // the logged count is the batch size captured when the click began.
                        if (IsSensorPlateCalibrating)
                        {
                            Log.VM.Warn(
                                $"Calibration batch timed out after 5 minutes " +
                                $"({connectedDevices.Count} device(s))");
                            IsSensorPlateCalibrating = false;
                        }
                    });

                // Each device runs independently: a throwing command is logged and skipped so the
                // remaining devices are still calibrated.
                foreach (var device in connectedDevices)
                {
                    try
                    {
                        device.CalibrateCommand?.Execute(null);
                    }
                    catch (Exception ex)
                    {
                        Log.VM.Warn(ex,
                            "Calibration failed for device '" + device.Name + "', continuing with remaining devices");
                    }
                }

                // Devices that were already fully calibrated before this click
                // will never fire IsCalibrated change notifications, so persist
                // immediately for the all-already-calibrated case.
                if (wasFullyCalibrated)
                {
                    _calibrationTimeoutSub?.Dispose();
                    PersistCalibrationSnapshotIfNeeded();
                }
            },
            canConfigure,
            outputScheduler: null);

        _diagnosticsSensorPlateCommand = ReactiveCommand.Create(
            () =>
            {
                // Only the first device flagged for edge diagnostics is considered; if that one is
                // disconnected nothing runs, even when another flagged device is connected.
                var selected = _activeStationDevices.FirstOrDefault(d => d.EnableSensorEdgeDiagnostics);
                if (selected is not null && selected.IsConnected)
                {
                    selected.DiagnosticsCommand?.Execute(null);
                }
            },
            canRunDiagnostics,
            outputScheduler: null);

        // Log any exceptions thrown by commands
        new[]
        {
            _configureSensorPlateCommand.ThrownExceptions,
            _calibrateSensorPlateCommand.ThrownExceptions,
            _diagnosticsSensorPlateCommand.ThrownExceptions
        }.Merge()
            .Subscribe(ex => Log.VM.Error(ex, "Calibration command failed"))
            .AddTo(_subscriptions);

        // ── Persist snapshot when ALL devices finish calibrating ──

        _sensorPlateDevicesListVM.SensorPlateDevicesList
            .Connect()
            .AutoRefresh(vm => vm.IsCalibrated)
            .Filter(d => d.IsConnected)
            .ToCollection()
            .Where(devices => IsSensorPlateCalibrating && devices.Count > 0)
            .Where(devices => devices.All(d => d.IsCalibrated == ThreeState.Success))
            .ObserveOn(uiScheduler)
            .Subscribe(_ =>
            {
                // Reached only while the calibrating flag is set and every connected device
                // reports IsCalibrated Success, re-checked each time a device's IsCalibrated
                // changes; the timeout is cancelled before persisting so it cannot clear the flag
                // afterward.
                _calibrationTimeoutSub?.Dispose();
                PersistCalibrationSnapshotIfNeeded();
            })
            .AddTo(_subscriptions);

        // ── Evaluate staleness when any calibration state or assignment changes ──

        var plateAssignmentChanged = stationModel.PlateAssignmentsChanged
            .StartWith(Unit.Default);

        // Has no StartWith, so the recalibration flag is raised only by real assignment changes
        // after construction; PersistCalibrationSnapshotIfNeeded is what clears it again.
        stationModel.PlateAssignmentsChanged
            .ObserveOn(uiScheduler)
            .Subscribe(_ =>
            {
                NeedsRecalibration = true;
                Log.VM.Info("Plate assignments changed — existing calibration may be stale");
            })
            .AddTo(_subscriptions);

        // The assignment stream is prefixed with Unit.Default, so the first station-list emission
        // triggers an evaluation without waiting for an assignment change; afterwards either
        // source re-evaluates.
        stationModel.Stations.Connect()
            .ToCollection()
            .CombineLatest(plateAssignmentChanged, (stations, _) => stations)
            .ObserveOn(uiScheduler)
            .Subscribe(_ => EvaluateCalibrationStaleness())
            .AddTo(_subscriptions);

        // Re-evaluates when a device connects or disconnects, because seeding and refreshing
        // snapshots depend on which devices are present and calibrated.
        _sensorPlateDevicesListVM.SensorPlateDevicesList
            .Connect()
            .AutoRefresh(vm => vm.IsConnected)
            .ToCollection()
            .ObserveOn(uiScheduler)
            .Subscribe(_ => EvaluateCalibrationStaleness())
            .AddTo(_subscriptions);

        // ── Track calibration lifecycle for button state ──
        _sensorPlateDevicesListVM.SensorPlateDevicesList
            .Connect()
            .MergeMany(vm => vm.IsCalibrating)
            .Where(anyCalibrating => anyCalibrating)
            .ObserveOn(uiScheduler)
            .Subscribe(_ =>
            {
                // Only ever sets the flag true; clearing happens through the timeout, snapshot
                // persistence, or a change of ActiveCalibrationStaleness while calibrating.
                IsSensorPlateCalibrating = true;
            })
            .AddTo(_subscriptions);

        // Reset calibration progress when a fresh snapshot arrives.
        this.WhenAnyValue(x => x.ActiveCalibrationStaleness)
            .Where(_ => IsSensorPlateCalibrating)
            .ObserveOn(uiScheduler)
            .Subscribe(_ => IsSensorPlateCalibrating = false)
            .AddTo(_subscriptions);
    }

    // ── Calibration status text ──

    public string CalibrationStatusText
    {
        get => _calibrationStatusText;
        private set => this.RaiseAndSetIfChanged(ref _calibrationStatusText, value);
    }

    // ── Calibration warning ──

    public bool ShowCalibrationWarning
    {
        get => _showCalibrationWarning;
        private set => this.RaiseAndSetIfChanged(ref _showCalibrationWarning, value);
    }

    public CalibrationStaleness ActiveCalibrationStaleness
    {
        get => _activeCalibrationStaleness;
        private set => this.RaiseAndSetIfChanged(ref _activeCalibrationStaleness, value);
    }

    public bool NeedsRecalibration
    {
        get => _needsRecalibration;
        private set => this.RaiseAndSetIfChanged(ref _needsRecalibration, value);
    }

    // ── Commands ──

    public System.Windows.Input.ICommand ConfigureSensorPlateCommand => _configureSensorPlateCommand;
    public System.Windows.Input.ICommand CalibrateSensorPlateCommand => _calibrateSensorPlateCommand;
    public System.Windows.Input.ICommand DiagnosticsSensorPlateCommand => _diagnosticsSensorPlateCommand;

    public void ConfigureDeviceForStation(Guid stationId)
    {
        // Prefers the device bound to the given station, then the composite device, then the first
        // connected active device; an unknown or empty station ID therefore still configures the
        // fallback.
        var device = FindDeviceForStation(stationId)
            ?? _compositeDeviceVM
            ?? _activeStationDevices.FirstOrDefault(d => d.IsConnected);
        if (device is not null)
        {
            try { device.ConfigureHardwareDeviceCommand?.Execute(null); }
            catch (Exception ex) { Log.VM.Warn(ex, $"Configuration failed for '{device.Name}'"); }
        }
    }

    /// <summary>
    /// A WhenAnyValue subscription in the constructor clears this flag whenever
    /// ActiveCalibrationStaleness changes while it is set; RaiseAndSetIfChanged only notifies when
    /// the value actually changes.
    /// </summary>
    public bool IsSensorPlateCalibrating
    {
        get => _isSensorPlateCalibrating;
        private set => this.RaiseAndSetIfChanged(ref _isSensorPlateCalibrating, value);
    }

    // ── Helpers ──

    /// <summary>
    /// Maps a station ID to its bound device using per-device station assignments.
    /// </summary>
    private ISensorPlateDeviceVM? FindDeviceForStation(Guid stationId)
    {
        // Empty ID, an ID not in the model, or a station with no assigned plates or pads all
        // return null so the caller falls back.
        if (stationId == Guid.Empty) return null;

        var station = _stationModel.Stations.Items.FirstOrDefault(s => s.Id == stationId);
        if (station is null) return null;

        var stationFpIds = station.ForcePlateIdentifiers.ToHashSet(StringComparer.OrdinalIgnoreCase);
        var stationPpIds = station.PressurePadIdentifiers.ToHashSet(StringComparer.OrdinalIgnoreCase);

        if (stationFpIds.Count == 0 && stationPpIds.Count == 0) return null;

        // Because && binds tighter than ||, a device matches if it is a force plate whose ID is in
        // the force-plate set or a pressure pad whose ID is in the pad set; IDs compare ignoring
        // case, and the first matching view model wins.
        return _sensorPlateDevicesListVM.SensorPlateDevicesList.Items.FirstOrDefault(vm =>
            vm.DescAndDevices?.Devices?.Any(d =>
                d is IForcePlateDevice fp &&
                    stationFpIds.Contains(fp.Identifier.ToStringId()) ||
                d is IPressurePadDevice pp &&
                    stationPpIds.Contains(pp.Identifier.ToStringId())) == true);
    }

    // ── Calibration staleness & warning refresh ──

    private void EvaluateCalibrationStaleness()
    {
        // The settings value is in hours; for example 24 gives a one-day threshold passed to the
        // evaluator.
        var threshold = TimeSpan.FromHours(_stationSettings.StaleCalibrationThresholdHours);
        var utcNow = _timeProvider.GetUtcNow().UtcDateTime;
        bool anySnapshotSaved = false;
        var worstStaleness = CalibrationStaleness.Current;

        // Iterates a copy so the loop is not affected if the tab collection changes during
        // evaluation.
        foreach (var stationTab in _stationTabs.ToList())
        {
            // Tabs of other IStationTabVM types are skipped because the per-tab staleness is set
            // on the concrete StationTabVM.
            if (stationTab is not StationTabVM vm) continue;

            // Assigned device IDs come from the station model
            // (single source of truth). Falls back to tab properties
            // only if the station is momentarily missing from the model.
            var station = _stationModel.Stations.Items.FirstOrDefault(s => s.Id == stationTab.StationId);
            var assignedIds = station is not null
                ? station.ForcePlateIdentifiers.Concat(station.PressurePadIdentifiers).ToList()
                : stationTab.AssignedForcePlates.Concat(stationTab.AssignedPressurePads).ToList();

            var snapshot = _calibrationSnapshotStore.Get(stationTab.StationId);

            // A station with no snapshot, at least one assigned ID, and all matching devices
            // reporting Success is seeded with a snapshot dated now, so it evaluates against a
            // fresh record.
            if (snapshot is null && assignedIds.Count > 0 && AreAllStationDevicesCalibrated(stationTab))
            {
                // First load: all devices are already calibrated.
                // Seed the store so the banner doesn't show.
                snapshot = new StationCalibrationSnapshot(
                    stationTab.StationId, utcNow, assignedIds);
                _calibrationSnapshotStore.Save(snapshot);
                anySnapshotSaved = true;
                Log.VM.Info($"Auto-seeded calibration snapshot for station {stationTab.StationId}");
            }
            else if (snapshot is not null && assignedIds.Count > 0
                && !snapshot.DeviceIdentifiers.ToHashSet(StringComparer.OrdinalIgnoreCase)
                    .SetEquals(assignedIds))
            {
                // Snapshot exists but its device set doesn't match what's assigned now.
                // When every assigned device has a fresh stored zero level, refresh
                // the snapshot to the current assignment so staleness is evaluated
                // against the right set. Otherwise leave the snapshot alone so the
                // user sees the partial-calibration banner.
                var stored = GetOldestStoredZeroLevelTime(assignedIds, utcNow);
                // Refreshes only when every assigned ID maps to a device with a fresh stored zero
                // level; the snapshot takes the oldest of those times so its age reflects the
                // least recent calibration.
                if (stored is DateTime oldestStored)
                {
                    snapshot = new StationCalibrationSnapshot(
                        stationTab.StationId, oldestStored, assignedIds);
                    _calibrationSnapshotStore.Save(snapshot);
                    anySnapshotSaved = true;
                    Log.VM.Info(
                        $"Refreshed calibration snapshot for station {stationTab.StationId}: " +
                        $"every assigned device has a stored zero level, oldest measured at {oldestStored:u}");
                }
            }

            // Evaluated with the possibly seeded or refreshed snapshot, which may still be null
            // when no snapshot exists and seeding did not apply.
            var staleness = CalibrationStalenessEvaluator.Evaluate(
                snapshot, assignedIds, threshold, utcNow);

            vm.CalibrationStaleness = staleness;

            // Uses the numeric order of CalibrationStaleness, so a larger value counts as worse
            // and the published result is the maximum over all tabs; with no tabs it stays
            // Current.
            if (staleness > worstStaleness)
                worstStaleness = staleness;
        }
        // Settings are written once after the loop rather than per station, and only when a
        // snapshot was seeded or refreshed.
        if (anySnapshotSaved)
            _stationSettings.Save();
        ActiveCalibrationStaleness = worstStaleness;
        ShowCalibrationWarning = worstStaleness != CalibrationStaleness.Current;
        // Current uses a fixed English string while the other two states use localized resources;
        // any other value yields an empty string.
        CalibrationStatusText = worstStaleness switch
        {
            CalibrationStaleness.Current => "Calibration: Current",
            CalibrationStaleness.Recommended => Loc.Service.GetString("Settings.Station.CalibrationStale"),
            CalibrationStaleness.Mandatory => Loc.Service.GetString("Settings.Station.CalibrationHardwareChanged"),
            _ => string.Empty
        };
    }

    /// <summary>
    /// True when every device associated with the given station is calibrated.
    /// </summary>
    private bool AreAllStationDevicesCalibrated(IStationTabVM tab)
    {
        // Matching here uses the tab's own assigned lists, not the station model, and the default
        // string comparer.
        var stationFpIds = tab.AssignedForcePlates.ToHashSet();
        var stationPpIds = tab.AssignedPressurePads.ToHashSet();

        var stationDevices = _sensorPlateDevicesListVM.SensorPlateDevicesList.Items.Where(vm =>
            vm.DescAndDevices?.Devices?.Any(d =>
                d is IForcePlateDevice fp &&
                    stationFpIds.Contains(fp.Identifier.ToStringId()) ||
                d is IPressurePadDevice pp &&
                    stationPpIds.Contains(pp.Identifier.ToStringId())) == true);

        // Returns false when no device matches, so a station with no matched devices is never
        // treated as calibrated; the lazy query is enumerated by both Any and All.
        return stationDevices.Any() && stationDevices.All(vm =>
            vm.IsCalibrated == ThreeState.Success);
    }

    /// <summary>
    /// Returns the oldest stored zero-level <see cref="DateTime"/> across
    /// all the supplied device identifiers, or null when any one of them
    /// is missing, not calibratable, or stale. Used to refresh a snapshot
    /// whose recorded device set diverged from the current assignment.
    /// </summary>
    private DateTime? GetOldestStoredZeroLevelTime(
        List<string> deviceIds, DateTime utcNow)
    {
        // An empty list returns null, so a snapshot is never refreshed to an empty device set.
        if (deviceIds.Count == 0) return null;

        // Build a fast identifier → device map by walking the sensor
        // plate VM list once instead of O(N*M) lookups.
        var identifierToDevice = new Dictionary<string, IDataDeviceModel>(StringComparer.OrdinalIgnoreCase);
        foreach (var vm in _sensorPlateDevicesListVM.SensorPlateDevicesList.Items)
        {
            // View models with no device collection are skipped; if two devices share an
            // identifier, the later one replaces the earlier in the map.
            if (vm.DescAndDevices?.Devices is not { } devices) continue;
            foreach (var device in devices)
            {
                string? id = device switch
                {
                    IForcePlateDevice fp => fp.Identifier.ToStringId(),
                    IPressurePadDevice pp => pp.Identifier.ToStringId(),
                    _ => null,
                };

                if (id is not null)
                    identifierToDevice[id] = device;
            }
        }

        var oldest = DateTime.MaxValue;

        foreach (var id in deviceIds)
        {
            // Any assigned ID that has no device, whose device cannot hold a stored zero level, or
            // whose level is missing or too old makes the whole result null.
            if (!identifierToDevice.TryGetValue(id, out var device)) return null;
            if (device is not IHardwareDeviceCalibrate calibratable) return null;

            var stored = calibratable.TryGetStoredZeroLevel();
            if (stored is null) return null;
            // A level exactly FreshnessThreshold old already counts as stale; for example, levels
            // edited 2 and 5 hours ago, both under the threshold, yield the 5-hours-ago time.
            if (utcNow - stored.LastEditedUtc >= CalibrationConstants.FreshnessThreshold) return null;

            if (stored.LastEditedUtc < oldest)
                oldest = stored.LastEditedUtc;
        }

        return oldest;
    }

    private void PersistCalibrationSnapshotIfNeeded()
    {
        // The calibrating flag and NeedsRecalibration are cleared before any early return, so the
        // buttons reset even when no station qualifies for a snapshot.
        if (IsSensorPlateCalibrating)
            IsSensorPlateCalibrating = false;
        NeedsRecalibration = false;

        var utcNow = _timeProvider.GetUtcNow().UtcDateTime;
        // With no selected tab the ID is Guid.Empty, so selection matches no station and only
        // fully calibrated stations are saved.
        var selectedStationId = _selectedStationTabLatest?.StationId ?? Guid.Empty;
        var persisted = new List<Guid>();
        foreach (var stationTab in _stationTabs)
        {
            var station = _stationModel.Stations.Items.FirstOrDefault(s => s.Id == stationTab.StationId);
            if (station is null) continue;
            var assignedIds = station.ForcePlateIdentifiers.Concat(station.PressurePadIdentifiers).ToList();
            if (assignedIds.Count == 0) continue;

            // The selected station is always saved with the current time; other stations are saved
            // only when all their matching devices report Success. Stations missing from the model
            // or with no assigned IDs are skipped.
            if (stationTab.StationId == selectedStationId || AreAllStationDevicesCalibrated(stationTab))
            {
                _calibrationSnapshotStore.Save(new StationCalibrationSnapshot(
                    stationTab.StationId, utcNow, assignedIds));
                persisted.Add(stationTab.StationId);
            }
        }

        // With nothing saved, neither settings nor staleness nor the station model are touched.
        if (persisted.Count == 0)
            return;

        _stationSettings.Save();
        // Runs after the store and settings are updated so the new snapshots are what it
        // evaluates; the change notification to the station model comes last.
        EvaluateCalibrationStaleness();
        _stationModel.NotifyCalibrationChanged();

        Log.VM.Info($"Calibration snapshots persisted for {persisted.Count} station(s)");
    }

    // ── IDisposable ──

    public void Dispose()
    {
        // Guarded so a second Dispose call does nothing.
        if (_isDisposed) return;
        _isDisposed = true;

        // Subscriptions are detached before the timer and commands so no pipeline can touch them
        // while they are being disposed.
        _subscriptions.Dispose();
        _calibrationTimeoutSub?.Dispose();
        _configureSensorPlateCommand.Dispose();
        _calibrateSensorPlateCommand.Dispose();
        _diagnosticsSensorPlateCommand.Dispose();
    }
}
