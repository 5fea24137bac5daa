/*
 * Presents one station as a settings card. It reads the station's name, handedness, readiness and
 * assigned plates, writes name and handedness back to the station, and exposes localized summary
 * and warning text. The constructor fills the plate lists and layout names once. When the optional
 * streams are given, it refreshes them on the main-thread scheduler whenever plate assignments
 * change or this station's plate version or layout id changes. Culture changes re-raise the
 * localized properties, and Dispose ends the subscriptions and detaches the culture handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Settings.Hardware;

/// <summary>
/// Summary card ViewModel for Hardware Station Settings.
/// Displays station name, device assignments, sensor plate version info, and configure action.
/// </summary>
public sealed class StationTabVM : ReactiveObject, IStationTabVM, IDisposable
{
    /// <summary>
    /// Holds the stream subscriptions made in the constructor; Dispose releases them together.
    /// </summary>
    private readonly DisposableGroup _subscriptions = new();
    private string _calibrationWarningText = string.Empty;
    private string _sensorPlateVersionName = string.Empty;
    private string _deviceLayoutName = string.Empty;

    /// <summary>
    /// These mutable lists are exposed only through read-only wrappers, so SyncAssignedPlates is
    /// the single writer.
    /// </summary>
    private readonly ObservableCollection<string> _assignedForcePlates = new();
    private readonly ObservableCollection<string> _assignedPressurePads = new();

    private StationReadiness _readiness;
    private CalibrationStaleness _calibrationStaleness;
    private bool _isActive;

    /// <summary>
    /// Every argument except station may be null; a missing stream means that refresh never happens
    /// automatically.
    /// </summary>
    public StationTabVM(
        IStation station,
        IObservable<Unit>? plateAssignmentsChanged = null,
        IObservable<System.Collections.Immutable.ImmutableArray<StationState>>? stationStates = null,
        Action<Guid>? configureAction = null)
    {
        ArgumentNullException.ThrowIfNull(station);

        _station = station;

        // If configureAction is null, the command still runs but does nothing. The station id is
        // read each time the command runs.
        ConfigureCommand = ReactiveCommand.Create(() => configureAction?.Invoke(_station.Id));

        AssignedForcePlates = new ReadOnlyObservableCollection<string>(_assignedForcePlates);
        AssignedPressurePads = new ReadOnlyObservableCollection<string>(_assignedPressurePads);

        // Fills the plate lists before any subscription exists, so the card shows the current
        // assignments even if no change is ever signalled.
        SyncAssignedPlates();

        // Assigned to the field directly, so no change notification is raised during construction.
        _readiness = station.Readiness;

        RefreshLayout();

        if (plateAssignmentsChanged is not null)
        {
            IScheduler uiScheduler = RxSchedulers.MainThreadScheduler;
            // Each signal is moved to the main-thread scheduler before the bound collections are
            // cleared and refilled.
            plateAssignmentsChanged
                .ObserveOn(uiScheduler)
                .Subscribe(_ => SyncAssignedPlates()) // auto-sync on plate changes
                .AddTo(_subscriptions);
        }

        if (stationStates is not null)
        {
            IScheduler uiScheduler = RxSchedulers.MainThreadScheduler;
            // Keeps only this station's entry and skips batches without it. A refresh happens only
            // when the pair of plate version and layout id changes. RefreshLayout reads from the
            // station itself, not from the emitted state.
            stationStates
                .Select(states => states.FirstOrDefault(s => s.StationId == _station.Id))
                .Where(s => s is not null)
                .DistinctUntilChanged(s => (s!.SensorPlateVersion, s.DeviceLayoutId))
                .ObserveOn(uiScheduler)
                .Subscribe(_ => RefreshLayout())
                .AddTo(_subscriptions);
        }

        // The service's event keeps a reference to this object until Dispose removes the handler.
        Loc.Service.CultureChanged += OnCultureChanged;
    }

    private readonly IStation _station;
    public Guid StationId => _station.Id;
    public ICommand ConfigureCommand { get; }

    public bool IsActive
    {
        get => _isActive;
        set => this.RaiseAndSetIfChanged(ref _isActive, value);
    }

    /// <summary>
    /// The setter writes through to the station and raises DisplayName as well, because DisplayName
    /// falls back on Name.
    /// </summary>
    public string Name
    {
        get => _station.Name;
        set
        {
            if (_station.Name == value) return;
            _station.Name = value;
            this.RaisePropertyChanged();
            this.RaisePropertyChanged(nameof(DisplayName));
        }
    }

    /// <summary>
    /// Same write-through as Name; DisplayName depends on handedness when the name is blank.
    /// </summary>
    public Handedness? Handedness
    {
        get => _station.Handedness;
        set
        {
            if (_station.Handedness == value) return;
            _station.Handedness = value;
            this.RaisePropertyChanged();
            this.RaisePropertyChanged(nameof(DisplayName));
        }
    }

    public string SensorPlateVersionName
    {
        get => _sensorPlateVersionName;
        private set
        {
            this.RaiseAndSetIfChanged(ref _sensorPlateVersionName, value);
        }
    }

    public string DeviceLayoutName
    {
        get => _deviceLayoutName;
        private set
        {
            this.RaiseAndSetIfChanged(ref _deviceLayoutName, value);
        }
    }

    /// <summary>
    /// A name that is not whitespace wins. Otherwise the localized Right or Left label is used.
    /// With no handedness, the blank Name itself is returned.
    /// </summary>
    public string DisplayName
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(Name))
                return Name;

            return _station.Handedness switch
            {
                MelraLin.MotionCatalyst.DomainModel.Protocol.Handedness.Right => Loc.Service.GetString("Settings.Station.RHBBox"),
                MelraLin.MotionCatalyst.DomainModel.Protocol.Handedness.Left => Loc.Service.GetString("Settings.Station.LHBBox"),
                _ => Name
            };
        }
    }

    /// <summary>
    /// The counts choose the resource key. For example, 2 force plates and 0 pads match (&gt; 1, 0)
    /// and format "MultipleForcePlates" with 2, while 2 and 3 fall through to "DeviceCount" with
    /// both counts.
    /// </summary>
    public string SummaryText
    {
        get
        {
            try
            {
                int fpCount = AssignedForcePlates.Count;
                int ppCount = AssignedPressurePads.Count;

                return (fpCount, ppCount) switch
                {
                    (0, 0) => Loc.Service.GetString("Settings.Station.NoDevicesAssigned"),
                    (1, 0) => Loc.Service.GetString("Settings.Station.OneForcePlate"),
                    (> 1, 0) => Loc.Service.GetFormattedString("Settings.Station.MultipleForcePlates", fpCount),
                    (0, 1) => Loc.Service.GetString("Settings.Station.OnePressurePad"),
                    (0, > 1) => Loc.Service.GetFormattedString("Settings.Station.MultiplePressurePads", ppCount),
                    (1, 1) => Loc.Service.GetString("Settings.Station.DeviceCountSingularBoth"),
                    (> 1, 1) => Loc.Service.GetFormattedString("Settings.Station.MultipleForcePlatesOnePressurePad", fpCount),
                    (1, > 1) => Loc.Service.GetFormattedString("Settings.Station.OneForcePlateMultiplePressurePads", ppCount),
                    _ => Loc.Service.GetFormattedString("Settings.Station.DeviceCount", fpCount, ppCount),
                };
            }
            catch (FormatException)
            {
                // Fallback if string format includes unexpected tokens
                int fpCount = AssignedForcePlates.Count;
                // The fallback key receives both counts regardless of which case failed.
                int ppCount = AssignedPressurePads.Count;

                return Loc.Service.GetFormattedString("Settings.Station.SummaryText.FallbackDeviceCount", fpCount, ppCount);
            }
        }
    }

    /// <summary>
    /// Computed from the counts, so it is raised by SyncAssignedPlates rather than by its own
    /// setter.
    /// </summary>
    public bool HasAssignedDevices => AssignedForcePlates.Count > 0 || AssignedPressurePads.Count > 0;

    /// <summary>
    /// Read-only collection of assigned force plate names.
    /// Populated automatically from the plate assignment change notifications.
    /// </summary>
    public ReadOnlyObservableCollection<string> AssignedForcePlates { get; }

    /// <summary>
    /// Read-only collection of assigned pressure pad names.
    /// Populated automatically from the plate assignment change notifications.
    /// </summary>
    public ReadOnlyObservableCollection<string> AssignedPressurePads { get; }

    /// <summary>
    /// Per-device ordered slot list of the station.
    /// </summary>
    public IReadOnlyList<PlateSlotAssignment> ForcePlateSlots => _station.ForcePlateSlots;

    /// <summary>
    /// Current readiness state for the station.
    /// </summary>
    public StationReadiness Readiness
    {
        get => _readiness;
        set => this.RaiseAndSetIfChanged(ref _readiness, value);
    }

    /// <summary>
    /// Staleness state for calibration awareness badge.
    /// When not Fresh, the calibration section should show a warning indicator.
    /// </summary>
    public CalibrationStaleness CalibrationStaleness
    {
        get => _calibrationStaleness;
        // The warning text is recomputed on every set, even when the staleness value is unchanged.
        set
        {
            this.RaiseAndSetIfChanged(ref _calibrationStaleness, value);
            CalibrationWarningText = ComputeWarningText(value);
        }
    }

    /// <summary>
    /// User-visible warning for non-fresh calibration.
    /// Empty when <see cref="CalibrationStaleness"/> is <see cref="TelnoRen.Model.Interfaces.Station.CalibrationStaleness.Fresh"/>.
    /// </summary>
    public string CalibrationWarningText
    {
        get => _calibrationWarningText;
        private set => this.RaiseAndSetIfChanged(ref _calibrationWarningText, value);
    }

    /// <summary>
    /// Refreshes the assigned plate lists from the underlying station.
    /// </summary>
    [Obsolete("Use auto-sync via PlateAssignmentsChanged subscription")]
    public void RefreshAssignedPlates() => SyncAssignedPlates();

    // Refresh sensor plate version and device layout names from Station
    private void RefreshLayout()
    {
        // Matches the station's version number against the known versions; with no match the name
        // becomes "Version" followed by the number.
        var versionInfo = SensorPlateVersions.AllKnownVersions
            .Find(v => v.Version == _station.SensorPlateVersion);

        SensorPlateVersionName = versionInfo?.Name
            ?? $"Version {_station.SensorPlateVersion}";

        // Shows only the first eight characters of the hyphenated GUID form, which is its first
        // group; an empty GUID shows a dash.
        DeviceLayoutName = _station.DeviceLayoutId != Guid.Empty
            ? _station.DeviceLayoutId.ToString("D")[..8]
            : "—";
    }

    // Sync assigned plates from Station to observable collections
    private void SyncAssignedPlates()
    {
        // Clears and refills each list in full, so removed plates disappear and order follows the
        // station.
        _assignedForcePlates.Clear();
        foreach (var plateId in _station.ForcePlateIdentifiers)
        {
            _assignedForcePlates.Add(plateId);
        }

        _assignedPressurePads.Clear();
        foreach (var padId in _station.PressurePadIdentifiers)
        {
            _assignedPressurePads.Add(padId);
        }

        // Raised by hand because both properties are derived from the list counts and have no
        // setter of their own.
        this.RaisePropertyChanged(nameof(SummaryText));
        this.RaisePropertyChanged(nameof(HasAssignedDevices));
    }

    /// <inheritdoc/>
    public void RefreshReadiness()
    {
        // Pulls readiness from the station on request and raises a change only if the value
        // differs.
        Readiness = _station.Readiness;
    }

    /// <summary>
    /// Only Recommended and Mandatory produce a message; any other staleness, including Fresh,
    /// gives an empty string.
    /// </summary>
    private static string ComputeWarningText(CalibrationStaleness staleness) =>
        staleness switch
        {
            CalibrationStaleness.Recommended => Loc.Service.GetString("Settings.Station.CalibrationStale"),
            CalibrationStaleness.Mandatory => Loc.Service.GetString("Settings.Station.CalibrationHardwareChanged"),
            _ => string.Empty,
        };

    /// <summary>
    /// DisplayName and SummaryText are computed on read and only need re-raising. The warning text
    /// is a stored string, so it has to be recomputed in the new culture.
    /// </summary>
    private void OnCultureChanged(object? sender, CultureInfo e)
    {
        this.RaisePropertyChanged(nameof(DisplayName));
        this.RaisePropertyChanged(nameof(SummaryText));
        CalibrationWarningText = ComputeWarningText(_calibrationStaleness);
    }

    public void Dispose()
    {
        _subscriptions.Dispose();
        Loc.Service.CultureChanged -= OnCultureChanged;
    }
}
