/*
 * Simulates a hardware system of force plates, pressure pads and debug cameras, and exposes them
 * through the connectivity and streamer-factory interfaces this class implements. Simulated plates
 * and pads come from the sim device inventory for the current sensor plate version and station
 * count. Their lists are rebuilt reactively whenever the debug settings or the chosen version
 * change. Virtual plates, pads and Torbetro amps are added and removed by hand, held in source
 * lists that are merged into the device lists, and saved back to debug settings. TryGetAddress
 * accepts only identifiers present in those lists, and TryCreateStreamer builds random-data
 * streamers for virtual devices and settings-driven simulator streamers for simulated ones.
 * NotifySimulationSettingsChanged pushes fresh simulator settings into streamers already created.
 */
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Collect.Core.Video;
using MelraLin.Collect.Video.DebugCam;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Hardware.ForcePlate;
using TelnoRen.Model.Hardware.PressurePad;
using TelnoRen.Model.Hardware.PressurePad.Simulation;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Time;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using IHardwareSystemSimulatedConnectivityService = TelnoRen.Model.Interfaces.IHardwareSystemSimulatedConnectivityService;
using PressurePadVersion = MelraLin.Collect.Core.PressurePad.Versions.PressurePadVersion;

namespace TelnoRen.Model.Collect;

public sealed partial class HardwareSystemSimulatedConnectivityService : IHardwareSystemSimulatedConnectivityService, IPressurePadConnectivityService, IForcePlateConnectivityService, IHardwareSystemConnectivityServiceVideo, MelraLin.Collect.Core.IHardwareSystemStreamerFactory<VideoSourceIdentifier, IVideoSourceStreamer>, IDisposable
{
    private readonly IPrecisionClockFactory _clockFactory;
    /// <summary>
    /// Owns the per-index SerialDisposables made in TryCreateStreamer, so disposing the service
    /// ends every settings-change subscription held by a streamer.
    /// </summary>
    private readonly DisposableGroup _subs = [];
    private readonly DebugSettings _debugSettings;
    /// <summary>
    /// Simulated plates from the current layout joined with all virtual plates; this is what the
    /// force plate interface's Devices returns.
    /// </summary>
    private readonly IObservableList<ForcePlateIdentifier> _forcePlateDevices;
    /// <summary>
    /// Holds only the simulated plates of the current layout, keyed by identifier, so TryGetAddress
    /// can test whether a simulated plate is still part of it.
    /// </summary>
    private readonly IObservableCache<DeviceEntry<ForcePlateIdentifier>, ForcePlateIdentifier> _forcePlateDevicesEntry;
    private readonly IObservableList<PressurePadIdentifier> _pressurePadDevices;
    private readonly IObservableCache<DeviceEntry<PressurePadIdentifier>, PressurePadIdentifier> _pressurePadDevicesEntry;
    private readonly ForcePlateDeviceType[] _typesForcePlate;
    private readonly PressurePadDeviceType[] _typesPressurePad;
    /// <summary>
    /// Makes Dispose run its body only once.
    /// </summary>
    private bool _isDisposed;
    /// <summary>
    /// True only while RestorePersistedVirtualDevices runs; the Persist methods return early then,
    /// so replaying saved entries does not rewrite the settings lists being read.
    /// </summary>
    private bool _isRestoring;
    private readonly IObservableList<ForcePlateIdentifier> _virtualForcePlateDevices;
    /// <summary>
    /// Filtered view of the shared virtual force plate source list, holding entries whose Type is
    /// Torbetro.
    /// </summary>
    private readonly IObservableList<ForcePlateIdentifier> _virtualTorbetroAmpDevices;
    private readonly IObservableList<PressurePadIdentifier> _virtualPressurePadDevices;
    /// <summary>
    /// Current sensor plate version, which may be null when no version matches; a null value
    /// empties both simulated device lists.
    /// </summary>
    private readonly BehaviorSubject<ISensorPlateVersion> _sensorPlateVersion;
    private readonly SourceList<ISensorPlateVersion> _availableSensorPlateVersions;
    private readonly IObservableList<VideoSourceIdentifier> _videoDevices;
    private readonly ISchedulers _schedulers;
    private readonly Dictionary<TestTakeInfo, TakePlaybackDriver> _takeInfoToDriver = [];
    /// <summary>
    /// One lazily captured clock reading per multi-force sensor plate version, so every simulated
    /// plate of that version created before the next clear gets the same SharedReferenceTime;
    /// SetSensorPlateVersion and NotifySimulationSettingsChanged clear it.
    /// </summary>
    private readonly Dictionary<ISensorPlateVersion, Lazy<TimeSpan>> _sharedReferenceTimeByVersion = [];
    /// <summary>
    /// Fired by NotifySimulationSettingsChanged; each live simulated streamer subscribes to rebuild
    /// its simulator.
    /// </summary>
    private readonly Subject<Unit> _simulationSettingsChanged = new();
    /// <summary>
    /// One SerialDisposable per force plate inventory index; creating a new streamer for the same
    /// index replaces, and so disposes, the previous streamer's settings subscription.
    /// </summary>
    private readonly Dictionary<int, SerialDisposable> _streamerSubscriptions = [];
    /// <summary>
    /// Same as the force plate map, keyed by pressure pad inventory index.
    /// </summary>
    private readonly Dictionary<int, SerialDisposable> _padStreamerSubscriptions = [];
    private readonly IPrecisionTimerFactory _timerFactory;
    private readonly ISimDeviceInventory _inventory;

    // Dynamic device collections
    private readonly SourceList<ForcePlateIdentifier> _virtualForcePlateSourceList = new SourceList<ForcePlateIdentifier>();
    private readonly SourceList<PressurePadIdentifier> _virtualPressurePadSourceList = new SourceList<PressurePadIdentifier>();

    // Counters for generating unique virtual device identifiers
    private readonly ConcurrentDictionary<int, int> _virtualForcePlateVersionCounters = new();
    /// <summary>
    /// Same counting scheme for pressure pad versions.
    /// </summary>
    private readonly ConcurrentDictionary<int, int> _virtualPressurePadVersionCounters = new();

    /// <summary>
    /// Only debug cameras are offered on the video side.
    /// </summary>
    public VideoSourceTypeEnum[] Types { get; } = [VideoSourceTypeEnum.Debug];

    /// <summary>
    /// Builds the reactive device pipelines, pushes the saved sensor plate version, restores saved
    /// virtual devices and finally wires the camera list. The virtual source lists are field
    /// initializers, so they already exist when the pipelines and the restore use them.
    /// </summary>
    public HardwareSystemSimulatedConnectivityService(
        GeneralSettings generalSettings,
        DebugSettings debugSettings,
        IPrecisionClockFactory clockFactory,
        PressurePadDeviceType[] typesPressurePad,
        ForcePlateDeviceType[] typesForcePlate,
        ISchedulers schedulers,
        IPrecisionTimerFactory timerFactory,
        ISimDeviceInventory inventory)
    {
        ArgumentNullException.ThrowIfNull(timerFactory);
        ArgumentNullException.ThrowIfNull(inventory);
        _debugSettings = debugSettings ?? throw new ArgumentNullException(nameof(debugSettings));
        _clockFactory = clockFactory ?? throw new ArgumentNullException(nameof(clockFactory));
        _typesPressurePad = typesPressurePad;
        _typesForcePlate = typesForcePlate;
        _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
        _timerFactory = timerFactory;
        _inventory = inventory;

        _availableSensorPlateVersions = new SourceList<ISensorPlateVersion>();
        // Only user-available versions can be picked; the starting value is the one whose number
        // equals the saved setting, or null when none does.
        _availableSensorPlateVersions.AddRange(SensorPlateVersions.AllKnownVersions.Where(v => v.IsAvailableToUser));
        _sensorPlateVersion = new BehaviorSubject<ISensorPlateVersion>(
            _availableSensorPlateVersions.Items.FirstOrDefault(v => v.Version == _debugSettings.SimulatedHardwareSystemSensorPlateVersion));

        // Both properties emit again when the debug settings change, which re-runs the layout
        // pipelines below.
        var simulationEnabled = debugSettings.GetReactiveProperty(v => v.EnableSimulatedHardwareSystem);
        var numStations = debugSettings.GetReactiveProperty(v => v.NumSimulatedStations);

        // Recomputed on any change of the enabled flag, version or station count; each emission is
        // the complete set of simulated plates, which the change set below swaps in wholesale.
        var forcePlatesForSensorPlateObs = simulationEnabled
            .CombineLatest(_sensorPlateVersion, numStations, (enabled, sensorPlateVersion, numStations) => (enabled, sensorPlateVersion, numStations))
            .Select(IReadOnlyList<DeviceEntry<ForcePlateIdentifier>> (res) =>
            {
                // Disabled simulation or no selected version gives an empty layout.
                if (!res.enabled || res.sensorPlateVersion is null)
                {
                    return [];
                }
                var entries = new List<DeviceEntry<ForcePlateIdentifier>>();
                // A version without a force plate gives no simulated plates.
                var forcePlateVersion = res.sensorPlateVersion.ForcePlate;
                if (forcePlateVersion == null) return entries;
                // Station counts of zero or below count as one, e.g. 0 → 1, -2 → 1, 3 → 3.
                int numStations = Math.Max(1, res.numStations);

                var simDevices = _inventory.GetForcePlatesForLayout(res.sensorPlateVersion, numStations);

                foreach (var simDevice in simDevices)
                {
                    // Each simulated plate carries its sensor plate version so TryCreateStreamer
                    // can recover it, and its inventory label, which ToString returns for display.
                    var id = new ForcePlateIdentifierSimulated(
                        simDevice.Serial,
                        forcePlateVersion.MeasurementDeviceType,
                        res.sensorPlateVersion,
                        simDevice.Label);
                    entries.Add(new DeviceEntry<ForcePlateIdentifier>(id));
                }
                return entries;
            })
            .Catch((ArgumentNullException e) =>
            {
                Log.Model.Error(e, $"Error when getting force plates for sensorplate version {_sensorPlateVersion.Latest().First()}");
                return Observable.Return(Array.Empty<DeviceEntry<ForcePlateIdentifier>>());
            });

        // Each emission clears and refills the list inside one Edit, so subscribers see a single
        // change set per layout; AddKey then turns it into a cache keyed by identifier.
        _forcePlateDevicesEntry = ObservableChangeSet.Create<DeviceEntry<ForcePlateIdentifier>>(list =>
            {
                return forcePlatesForSensorPlateObs.Subscribe(v =>
                {
                    list.Edit(l =>
                    {
                        l.Clear();
                        l.AddRange(v);
                    });
                });
            })
            .AddKey(v => v.ID)
            .AsObservableCache();

        // Exposes every virtual plate, Torbetro amps included, since all share this source list.
        _virtualForcePlateDevices = _virtualForcePlateSourceList.AsObservableList();
        // Torbetro amps and other virtual force plates share one source list; this view only filters
        // the Torbetro ones out for the Torbetro-specific API.
        _virtualTorbetroAmpDevices = _virtualForcePlateSourceList.Connect()
            .Filter(id => id.Type == ForcePlateDeviceType.Torbetro)
            .AsObservableList();
        // Or joins simulated and virtual plates, so Devices updates when either the layout or the
        // virtual list changes.
        _forcePlateDevices = _forcePlateDevicesEntry.Connect()
                .Transform(v => v.ID)
                .RemoveKey()
                .Or(_virtualForcePlateSourceList.Connect())
                .AsObservableList();

        // Same shape as the force plate pipeline, except that DistinctUntilChanged skips a repeat
        // push of an equal version, and no error fallback is attached.
        var pressurePadsInTakeObs = simulationEnabled
            .CombineLatest(
                _sensorPlateVersion.DistinctUntilChanged(),
                numStations,
                IReadOnlyList<DeviceEntry<PressurePadIdentifier>> (enabled, sensorPlateVersion, numStations) =>
                {
                    if (!enabled || sensorPlateVersion is null)
                    {
                        return Array.Empty<DeviceEntry<PressurePadIdentifier>>();
                    }

                    var padEntries = new List<DeviceEntry<PressurePadIdentifier>>();
                    var pressurePadVersion = sensorPlateVersion.PressurePad;
                    // A version without a pressure pad gives no simulated pads.
                    if (pressurePadVersion is null) return padEntries;
                    // Station counts of zero or below count as one, as for force plates.
                    int numStationsClamped = Math.Max(1, numStations);

                    var simDevices = _inventory.GetPressurePadsForLayout(sensorPlateVersion, numStationsClamped);

                    foreach (var simDevice in simDevices)
                    {
                        var id = new PressurePadIdentifierSimulated(
                            simDevice.Serial,
                            pressurePadVersion.MeasurementDeviceType,
                            sensorPlateVersion,
                            simDevice.Label);
                        padEntries.Add(new DeviceEntry<PressurePadIdentifier>(id));
                    }

                    return padEntries;
                });

        // Whole-list replacement per emission, keyed by identifier for the TryGetAddress lookup.
        _pressurePadDevicesEntry = ObservableChangeSet.Create<DeviceEntry<PressurePadIdentifier>>(list =>
            {
                return pressurePadsInTakeObs.Subscribe(v =>
                {
                    list.Edit(l =>
                    {
                        l.Clear();
                        l.AddRange(v);
                    });
                });
            })
            .AddKey(v => v.ID)
            .AsObservableCache();

        _virtualPressurePadDevices = _virtualPressurePadSourceList.AsObservableList();

        // Joins simulated and virtual pads for the pressure pad interface's Devices.
        _pressurePadDevices = _pressurePadDevicesEntry.Connect()
                                .Transform(v => v.ID)
                                .RemoveKey()
                                .Or(_virtualPressurePadSourceList.Connect())
                                .AsObservableList();

        // Initialize SensorPlateVersion to match debugSettings; TryGetAddress depends on it
        try
        {
            // Runs after the pipelines exist, so pushing the version here rebuilds both simulated
            // lists and writes the number back to settings; a failure is logged and construction
            // carries on.
            SetSensorPlateVersion(_debugSettings.SimulatedHardwareSystemSensorPlateVersion);
        }
        catch (Exception e)
        {
            Log.Collect.Error(e, "Failed to set sensor plate version");
        }

        // The restore flag set inside keeps these Add calls from saving the lists they are
        // replaying.
        RestorePersistedVirtualDevices();

        // Each saved settings snapshot gives camera identifiers for indexes 0 to NumCameras-1,
        // e.g. three cameras → sim-0, sim-1, sim-2, and none when debug cameras are disabled.
        var videoDevices = generalSettings
            .GetSavedObservable()
            .Select(IReadOnlyList<VideoSourceIdentifier> (settings) =>
            {
                if (!settings.DebugCameras.IsEnabled)
                    return Array.Empty<VideoSourceIdentifier>();

                var devices = new List<VideoSourceIdentifier>();

                for (int i = 0; i < settings.DebugCameras.NumCameras; i++)
                {
                    devices.Add(new VideoSourceIdentifierSimulated(VideoSourceTypeEnum.Debug, i));
                }
                return devices;
            });

        // Replaces the whole camera list on every saved settings snapshot.
        _videoDevices = ObservableChangeSet.Create<VideoSourceIdentifier>(list =>
        {
            var consumeObsSub = videoDevices.Subscribe(v =>
            {
                list.Edit(l =>
                {
                    l.Clear();
                    l.AddRange(v);
                });
            });

            return consumeObsSub;
        }).AsObservableList();
    }

    public IObservableList<ISensorPlateVersion> AvailableSensorPlateVersions => _availableSensorPlateVersions;
    /// <summary>
    /// Current version as a non-blocking observable; it may emit null.
    /// </summary>
    public INonBlockingObservable<ISensorPlateVersion> SensorPlateVersion => _sensorPlateVersion.CastToNonBlocking();

    IObservableList<PressurePadIdentifier> IHardwareSystemConnectivityService<PressurePadDeviceType, PressurePadIdentifier, PressurePadAddress>.Devices => _pressurePadDevices;

    /// <summary>
    /// Debug cameras never have an address.
    /// </summary>
    public VideoSourceAddress? TryGetAddress(VideoSourceIdentifier identifier) => null;
    /// <summary>
    /// Virtual pads resolve directly; simulated pads resolve only while present in the current
    /// layout cache, otherwise null. Either way the address is built from the identifier string and
    /// type.
    /// </summary>
    public PressurePadAddress? TryGetAddress(PressurePadIdentifier identifier)
    {
        if (_virtualPressurePadSourceList.Items.Contains(identifier))
        {
            return new PressurePadAddress(identifier.Identifier, identifier.Type);
        }

        // First, try to find it normally, based on info about which plates are currently connected
        var lookup = _pressurePadDevicesEntry.Lookup(identifier);
        if (!lookup.HasValue)
        {
            return null;
        }

        return new PressurePadAddress(identifier.Identifier, identifier.Type);
    }

    /// <summary>
    /// Forwards to the public force plate overload.
    /// </summary>
    ForcePlateAddress? IHardwareSystemConnectivityService<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress>.TryGetAddress(ForcePlateIdentifier identifier)
    {
        return TryGetAddress(identifier);
    }

    IObservableList<ForcePlateIdentifier> IHardwareSystemConnectivityService<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress>.Devices
        => _forcePlateDevices;

    public IObservableList<VideoSourceIdentifier> Devices => _videoDevices;

    PressurePadDeviceType[] IHardwareSystemConnectivityService<PressurePadDeviceType, PressurePadIdentifier, PressurePadAddress>.Types => _typesPressurePad;
    ForcePlateDeviceType[] IHardwareSystemConnectivityService<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress>.Types => _typesForcePlate;

    /// <summary>
    /// Virtual pads stream random data shaped by their pad version's layout; simulated pads run a
    /// simulator built from the debug settings at the pad's inventory index and follow later
    /// settings changes. Any other identifier type gives null.
    /// </summary>
    public IPressurePadStreamer? TryCreateStreamer(PressurePadIdentifier identifier)
    {
        // --- Virtual identifiers ---
        if (identifier is PressurePadIdentifierVirtual virtualId)
        {
            var layout = PressurePadLayoutFactory.Create(virtualId.PressurePadVersion);
            var dataSource = PressurePadRandomDataSource.CreateRandomDataSource(layout, virtualId.PressurePadVersion);
            Log.Collect.Debug($"Creating streamer for virtual pressure pad ({identifier})");
            return new PressurePadStreamerDataDriven(identifier.Type, dataSource, identifier, _clockFactory, _timerFactory);
        }

        if (identifier is not PressurePadIdentifierSimulated simId)
        {
            return null;
        }

        // The version travels inside the simulated identifier, so a pad from an older layout still
        // uses the version it was created under.
        var sensorPlateVersion = SensorPlateVersionFromIdentifier(simId);

        if (sensorPlateVersion is null)
        {
            return null;
        }

        var padVersion = sensorPlateVersion.PressurePad;
        var pressurePadLayout = PressurePadLayoutFactory.Create(padVersion);
        Log.Collect.Debug($"Creating streamer for identifier ({identifier})");

        // The inventory index selects which simulated pad settings and which subscription slot
        // this pad uses.
        int padIndex = _inventory.LookupPressurePadIndex(identifier.Identifier);

        var simulator = PressurePadSimulators.FromSettings(
            _debugSettings.GetSimulatedPressurePadSettings(padIndex), pressurePadLayout);

        var streamer = new PressurePadSimulatorStreamer(identifier, simulator, pressurePadLayout, _clockFactory);

        // One SerialDisposable per pad index, created on first use and owned by _subs. Assigning
        // Disposable below disposes the subscription of any earlier streamer for this index, so
        // only the newest streamer for an index follows settings changes.
        if (!_padStreamerSubscriptions.TryGetValue(padIndex, out var existingPadSub))
        {
            existingPadSub = new SerialDisposable();
            _padStreamerSubscriptions[padIndex] = existingPadSub;
            existingPadSub.AddTo(_subs);
        }

        // On each change notification a new simulator is built from the current settings and
        // layout and swapped into this streamer.
        existingPadSub.Disposable = _simulationSettingsChanged.Subscribe(_ =>
            streamer.UpdateSimulator(PressurePadSimulators.FromSettings(
                _debugSettings.GetSimulatedPressurePadSettings(padIndex), pressurePadLayout)));

        return streamer;
    }

    /// <summary>
    /// Shared by both streamer factories; the sensor plate version comes straight from the
    /// simulated identifier.
    /// </summary>
    private static ISensorPlateVersion? SensorPlateVersionFromIdentifier(IHardwareDeviceIdentifierSimulated identifier)
    {
        return identifier.SensorPlateVersion;
    }

    /// <summary>
    /// Virtual force plates and virtual Torbetro amps both use random data and no zero leveling;
    /// simulated plates use debug settings and zero to their first sample.
    /// </summary>
    public IForcePlateStreamer? TryCreateStreamer(ForcePlateIdentifier identifier)
    {
        // --- Virtual identifiers ---
        if (identifier is ForcePlateIdentifierVirtual virtualId)
        {
            // Virtual plates stream random data for their force plate version and skip zero
            // leveling.
            Log.Collect.Debug($"Creating streamer for virtual force plate ({identifier})");
            var dataSource = ForcePlateRandomDataSource.CreateRandomDataSource(virtualId.ForcePlateVersion);
            return new ForcePlateStreamerDataDriven(identifier, dataSource, _clockFactory, _timerFactory, ZeroLevelMethod.Skip);
        }

        // Virtual Torbetro amps use the force plate version resolved from their nameplate size,
        // with the same random data and no zero leveling.
        if (identifier is ForcePlateIdentifierTorbetroVirtual torbetroVirtualId)
        {
            Log.Collect.Debug($"Creating streamer for virtual Torbetro amp ({identifier})");
            var dataSource = ForcePlateRandomDataSource.CreateRandomDataSource(torbetroVirtualId.ForcePlateVersion);
            return new ForcePlateStreamerDataDriven(identifier, dataSource, _clockFactory, _timerFactory, ZeroLevelMethod.Skip);
        }

        // Any identifier that is neither virtual nor simulated gives no streamer.
        if (identifier is not ForcePlateIdentifierSimulated simId)
        {
            return null;
        }

        var sensorPlateVersion = SensorPlateVersionFromIdentifier(simId);
        if (sensorPlateVersion is null)
        {
            return null;
        }

        Log.Collect.Debug($"Creating streamer for identifier ({identifier})");

        // For multi-force versions, every plate created under the same version reuses one
        // reference time, read from a new clock the first time any such plate asks; other versions
        // pass null.
        TimeSpan? sharedReferenceTime = null;
        if (sensorPlateVersion is MultiForceSensorPlateVersion)
        {
            if (!_sharedReferenceTimeByVersion.TryGetValue(sensorPlateVersion, out var lazyRef))
            {
                // The Lazy defers reading the clock until Value is read below; the entry stays
                // until the map is cleared.
                lazyRef = new Lazy<TimeSpan>(() => _clockFactory.CreateClock(true).GetTimeSpan());
                _sharedReferenceTimeByVersion[sensorPlateVersion] = lazyRef;
            }

            sharedReferenceTime = lazyRef.Value;
        }

        // The inventory index picks this plate's simulated settings and its subscription slot.
        int plateIndex = _inventory.LookupForcePlateIndex(identifier.Identifier);

        var simSettings = _debugSettings.GetSimulatedForcePlateSettings(plateIndex);
        // Zero levels to the first sample, unlike the Skip used for virtual plates.
        var streamer = new ForcePlateSimulatorStreamer(identifier, ForcePlateSimulators.FromSettings(simSettings), _clockFactory, ZeroLevelMethod.FirstSample)
        {
            SharedReferenceTime = sharedReferenceTime
        };

        // One SerialDisposable per plate index; replacing its Disposable ends the subscription of
        // an earlier streamer for the same index.
        if (!_streamerSubscriptions.TryGetValue(plateIndex, out var existingSub))
        {
            existingSub = new SerialDisposable();
            _streamerSubscriptions[plateIndex] = existingSub;
            existingSub.AddTo(_subs);
        }

        // Rebuilds this streamer's simulator from the current settings for its index on every
        // change notification.
        existingSub.Disposable = _simulationSettingsChanged.Subscribe(_ =>
            streamer.UpdateSimulator(ForcePlateSimulators.FromSettings(_debugSettings.GetSimulatedForcePlateSettings(plateIndex))));

        return streamer;
    }

    /// <summary>
    /// Clears the shared reference times first, so multi-force plates created afterwards read a new
    /// one, then signals every live subscription to rebuild its simulator. Streamers already
    /// created keep the reference time they were given.
    /// </summary>
    public void NotifySimulationSettingsChanged()
    {
        Log.Collect.Debug("Simulation settings changed, updating all streamers");
        _sharedReferenceTimeByVersion.Clear(); // recompute SharedReferenceTime
        _simulationSettingsChanged.OnNext(Unit.Default);
    }

    /// <summary>
    /// Replays saved virtual devices through the normal Add methods with _isRestoring set. Each
    /// entry is tried alone, and a bad one is logged and skipped; finally clears the flag even if a
    /// loop throws.
    /// </summary>
    private void RestorePersistedVirtualDevices()
    {
        _isRestoring = true;
        try
        {
            foreach (var entry in _debugSettings.VirtualForcePlates ?? [])
            {
                try
                {
                    // Stored virtual force plates hold only a version number; restore looks up the
                    // first known force plate version with that number and assigns a new
                    // counter.
                    var startupVersion = SensorPlateVersions.AllKnownVersions
                        .FirstOrDefault(v => v.ForcePlate?.Version == entry.ForcePlateVersionNumber)
                        ?.ForcePlate;
                    // A version number no known sensor plate version carries skips only this
                    // entry.
                    if (startupVersion == null)
                    {
                        Log.Model.Warn($"Skipping virtual force plate restore: unknown version {entry.ForcePlateVersionNumber}");
                        continue;
                    }
                    AddVirtualForcePlate(startupVersion);
                }
                catch (Exception e)
                {
                    Log.Model.Warn(e, $"Skipping virtual force plate restore: malformed entry (version {entry.ForcePlateVersionNumber})");
                }
            }

            // Pads restore the same way: the first known pad version with the saved number, and a
            // fresh counter assigned in saved order.
            foreach (var entry in _debugSettings.VirtualPressurePads ?? [])
            {
                try
                {
                    var startupVersion = SensorPlateVersions.AllKnownVersions
                        .FirstOrDefault(v => v.PressurePad?.Version == entry.PressurePadVersionNumber)
                        ?.PressurePad;
                    if (startupVersion == null)
                    {
                        Log.Model.Warn($"Skipping virtual pressure pad restore: unknown version {entry.PressurePadVersionNumber}");
                        continue;
                    }
                    AddVirtualPressurePad(startupVersion);
                }
                catch (Exception e)
                {
                    Log.Model.Warn(e, $"Skipping virtual pressure pad restore: malformed entry (version {entry.PressurePadVersionNumber})");
                }
            }

            // Amps are saved with serial, model and nameplate size; a null model or NaN width or
            // height skips the entry before any identifier is built.
            foreach (var entry in _debugSettings.VirtualTorbetroAmps ?? [])
            {
                try
                {
                    if (entry.Model is null)
                    {
                        Log.Model.Warn($"Skipping virtual Torbetro amp restore: null model string (serial {entry.Serial})");
                        continue;
                    }
                    if (double.IsNaN(entry.NameplateWidthMm) || double.IsNaN(entry.NameplateHeightMm))
                    {
                        Log.Model.Warn($"Skipping virtual Torbetro amp restore: NaN dimensions (serial {entry.Serial})");
                        continue;
                    }
                    // The force plate version is resolved again from the nameplate size inside
                    // AddVirtualTorbetroAmp.
                    AddVirtualTorbetroAmp(entry.Serial, entry.Model, Length2d.FromMillimeters(entry.NameplateWidthMm, entry.NameplateHeightMm));
                }
                catch (Exception e)
                {
                    Log.Model.Warn(e, $"Skipping virtual Torbetro amp restore: malformed entry (serial {entry.Serial})");
                }
            }

        }
        finally
        {
            _isRestoring = false;
        }
    }

    /// <summary>
    /// Disposes _subs first, ending every settings subscription, before the subject they listen to;
    /// the clock factory passed to the constructor is disposed as well. The flag is set in finally,
    /// so a throw part way still marks the service disposed and later calls do nothing.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;

        try
        {
            _subs.Dispose();
            _sensorPlateVersion.Dispose();
            _simulationSettingsChanged.Dispose();
            _clockFactory.Dispose();
            _forcePlateDevices.Dispose();
            _forcePlateDevicesEntry.Dispose();
            _virtualForcePlateDevices.Dispose();
            _virtualTorbetroAmpDevices.Dispose();
            _virtualForcePlateSourceList.Dispose();
            _pressurePadDevices.Dispose();
            _pressurePadDevicesEntry.Dispose();
            _virtualPressurePadDevices.Dispose();
            _virtualPressurePadSourceList.Dispose();
            _availableSensorPlateVersions.Dispose();
            _videoDevices.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public ForcePlateAddress? TryGetAddress(ForcePlateIdentifier identifier)
    {
        // Virtual plates, including virtual Torbetro amps, resolve directly; simulated plates only
        // while they are in the current layout.
        if (_virtualForcePlateSourceList.Items.Contains(identifier))
        {
            return new ForcePlateAddress(identifier.Identifier, identifier.Type);
        }

        // The layout cache is keyed by identifier, so a simulated plate from an earlier layout no
        // longer resolves.
        if (!_forcePlateDevicesEntry.Lookup(identifier).HasValue)
        {
            return null;
        }

        return new ForcePlateAddress(identifier.Identifier, identifier.Type);
    }

    /// <summary>
    /// Clears shared reference times, pushes the looked-up version to rebuild both simulated lists,
    /// then saves the number as given to debug settings.
    /// </summary>
    public void SetSensorPlateVersion(int sensorPlateVersionNum)
    {
        _sharedReferenceTimeByVersion.Clear();
        var setValue = SensorPlateVersions.TryGetFromVersionNumber(sensorPlateVersionNum);
        Log.Collect.Debug($"{sensorPlateVersionNum}");
        _sensorPlateVersion.OnNext(setValue);
        _debugSettings.UpdateAndSaveIfNeeded(v => v.SimulatedHardwareSystemSensorPlateVersion, sensorPlateVersionNum);
    }

    // --- Dynamic virtual device methods ---

    public IObservableList<ForcePlateIdentifier> VirtualForcePlates => _virtualForcePlateDevices;

    /// <summary>
    /// The counter is per version number and starts at 1, e.g. the second plate of a non-Torbetro
    /// version 4 gets counter 2 and identifier virtual-fp-4-2. A version whose device type is
    /// Torbetro still makes a ForcePlateIdentifierVirtual of that type, so it also shows in
    /// VirtualTorbetroAmps but is saved with the plain plates.
    /// </summary>
    public ForcePlateIdentifier AddVirtualForcePlate(IForcePlateVersion version)
    {
        int counter = _virtualForcePlateVersionCounters.AddOrUpdate(version.Version, 1, (_, c) => c + 1);
        var identifier = new ForcePlateIdentifierVirtual(GenerateVirtualPlateIdentifierString(version, counter), version, counter);
        _virtualForcePlateSourceList.Add(identifier);
        Log.Collect.Info($"Added virtual force plate: {identifier}");
        PersistVirtualForcePlates();
        return identifier;
    }

    /// <summary>
    /// Torbetro versions get an identifier in Torbetro format built from serial
    /// "VIRT-FP&lt;version&gt;-&lt;counter&gt;", name and area; others use
    /// "virtual-fp-&lt;version&gt;-&lt;counter&gt;", e.g. "virtual-fp-4-2".
    /// </summary>
    private static string GenerateVirtualPlateIdentifierString(IForcePlateVersion version, int counter)
    {
        if (version.MeasurementDeviceType == ForcePlateDeviceType.Torbetro)
        {
            var idString = ForcePlateIdentifierTorbetro.ToIdentifier(
                $"VIRT-FP{version.Version}-{counter}", 
                version.ForcePlateName, 
                version.TotalArea)
                .Identifier;
            return idString;
        }
        
        // Virtual identifier format for other devices
        return $"virtual-fp-{version.Version}-{counter}";
    }

    /// <summary>
    /// Removes by identifier equality; the version's counter is not lowered, so its number is not
    /// handed out again.
    /// </summary>
    public void RemoveVirtualForcePlate(ForcePlateIdentifier identifier)
    {
        _virtualForcePlateSourceList.Remove(identifier);
        Log.Collect.Info($"Removed virtual force plate: {identifier}");
        PersistVirtualForcePlates();
    }

    /// <summary>
    /// Only plain virtual force plates are saved here; Torbetro amps in the same list are written by
    /// PersistVirtualTorbetroAmps. Failures are logged and not thrown.
    /// </summary>
    private void PersistVirtualForcePlates()
    {
        if (_isRestoring) return;
        try
        {
            // Stores only each plain virtual plate's version number; counters and identifiers are
            // made again on restore.
            var plates = _virtualForcePlateSourceList.Items
                .OfType<ForcePlateIdentifierVirtual>()
                .Select(id => new SerializedVirtualForcePlate
                {
                    ForcePlateVersionNumber = id.ForcePlateVersion.Version
                })
                .ToList();
            _debugSettings.UpdateAndSaveIfNeeded(v => v.VirtualForcePlates, plates);
        }
        catch (Exception e)
        {
            Log.Model.Warn(e, "Failed to persist virtual device change");
        }
    }

    public IObservableList<ForcePlateIdentifier> VirtualTorbetroAmps => _virtualTorbetroAmpDevices;

    /// <summary>
    /// Builds a Torbetro-format identifier from serial, model and nameplate size, and the version
    /// from the size alone. With no counter involved, the same serial, model and size always give
    /// the same identifier string. The amp joins the shared force plate list, so it appears in
    /// Devices, VirtualForcePlates and VirtualTorbetroAmps.
    /// </summary>
    public ForcePlateIdentifier AddVirtualTorbetroAmp(string serial, string model, Length2d nameplateDimensions)
    {
        var version = ResolveTorbetroForcePlateVersion(nameplateDimensions);
        var identifier = new ForcePlateIdentifierTorbetroVirtual(
            ForcePlateIdentifierTorbetro.ToIdentifier(serial, model, nameplateDimensions).Identifier, version);
        _virtualForcePlateSourceList.Add(identifier);
        Log.Collect.Info($"Added virtual Torbetro amp: {identifier}");
        PersistVirtualTorbetroAmps();
        return identifier;
    }

    /// <summary>
    /// Matches by identifier string rather than object equality, so any identifier carrying the
    /// same string removes the stored entry; only the first match is removed.
    /// </summary>
    public void RemoveVirtualTorbetroAmp(ForcePlateIdentifier identifier)
    {
        var targetId = identifier.Identifier;
        var match = _virtualForcePlateSourceList.Items.FirstOrDefault(id => id.Identifier == targetId);
        if (match != null)
        {
            _virtualForcePlateSourceList.Remove(match);
            Log.Collect.Info($"Removed virtual Torbetro amp: {identifier}");
        }
        // Saves the amp list whether or not a match was found.
        PersistVirtualTorbetroAmps();
    }

    private void PersistVirtualTorbetroAmps()
    {
        if (_isRestoring) return;
        try
        {
            // Serial, model and nameplate size are recovered by parsing each identifier string
            // back, the reverse of ToIdentifier in AddVirtualTorbetroAmp; the size is stored in
            // millimeters, matching FromMillimeters on restore.
            var plates = _virtualForcePlateSourceList.Items
                .OfType<ForcePlateIdentifierTorbetroVirtual>()
                .Select(id =>
                {
                    ForcePlateIdentifierTorbetro.TryParseFromIdentifier((ForcePlateIdentifier)id,
                        out var serial, out var model, out var nameplateDimensions);
                    return new SerializedVirtualTorbetroAmp
                    {
                        Serial = serial,
                        Model = model,
                        NameplateWidthMm = nameplateDimensions.X.Millimeters,
                        NameplateHeightMm = nameplateDimensions.Y.Millimeters
                    };
                })
                .ToList();
            _debugSettings.UpdateAndSaveIfNeeded(v => v.VirtualTorbetroAmps, plates);
        }
        catch (Exception e)
        {
            Log.Model.Warn(e, "Failed to persist virtual device change");
        }
    }

    // Maps nameplate dimensions to the matching known force plate version.
    // - No nameplate dimensions (0 x 0) → version of the unselected sensor plate
    // - Dimensions don't match any known version → Torbetro 400×600
    // - Otherwise → version whose total area matches the nameplate dimensions
    private static IForcePlateVersion ResolveTorbetroForcePlateVersion(Length2d nameplateDimensions)
    {
        if (nameplateDimensions == Length2d.Zero)
        {
            return new SensorPlateVersion47_Unselected().ForcePlate!;
        }
        // Only user-available versions are matched, by equality of their force plate's TotalArea
        // with the nameplate size; the first match wins.
        return SensorPlateVersions.AllKnownVersions
            .FirstOrDefault(v => v.IsAvailableToUser && v.ForcePlate?.TotalArea.Equals(nameplateDimensions) == true)
            ?.ForcePlate
            ?? new ForcePlateVersion04_Torbetro_400By600();
    }

    public IObservableList<PressurePadIdentifier> VirtualPressurePads => _virtualPressurePadDevices;

    /// <summary>
    /// The counter is per pad version number and starts at 1, e.g. the first version 3 pad gets
    /// virtual-pp-3-1 and the next virtual-pp-3-2.
    /// </summary>
    public PressurePadIdentifier AddVirtualPressurePad(PressurePadVersion version)
    {
        int counter = _virtualPressurePadVersionCounters.AddOrUpdate(version.Version, 1, (_, c) => c + 1);
        var identifier = new PressurePadIdentifierVirtual(
            $"virtual-pp-{version.Version}-{counter}", version, counter);
        _virtualPressurePadSourceList.Add(identifier);
        Log.Collect.Info($"Added virtual pressure pad: {identifier}");
        PersistVirtualPressurePads();
        return identifier;
    }

    /// <summary>
    /// Removes by identifier equality; the version's counter keeps its value.
    /// </summary>
    public void RemoveVirtualPressurePad(PressurePadIdentifier identifier)
    {
        _virtualPressurePadSourceList.Remove(identifier);
        Log.Collect.Info($"Removed virtual pressure pad: {identifier}");
        PersistVirtualPressurePads();
    }

    private void PersistVirtualPressurePads()
    {
        if (_isRestoring) return;
        try
        {
            // Stores only each virtual pad's version number; identifiers and counters are made
            // again on restore.
            var plates = _virtualPressurePadSourceList.Items
                .OfType<PressurePadIdentifierVirtual>()
                .Select(id => new SerializedVirtualPressurePad
                {
                    PressurePadVersionNumber = id.PressurePadVersion.Version
                })
                .ToList();
            _debugSettings.UpdateAndSaveIfNeeded(v => v.VirtualPressurePads, plates);
        }
        catch (Exception e)
        {
            Log.Model.Warn(e, "Failed to persist virtual device change");
        }
    }

    /// <summary>
    /// Identifiers not of the simulated class are rebuilt from their string when it has the form
    /// sim-&lt;index&gt;; otherwise, or when the type is not Debug, the result is null. The name
    /// uses the index, e.g. sim-2 → Debug camera 2.
    /// </summary>
    public VideoSource CreateVideoSource(VideoSourceIdentifier identifier)
    {
        if (identifier is not VideoSourceIdentifierSimulated idSimulated)
        {
            if (!VideoSourceIdentifierSimulated.TryHydrate(identifier, out idSimulated))
                return null!;
        }

        if (identifier.Type != VideoSourceTypeEnum.Debug)
        {
            return null!;
        }

        return new VideoSourceDebugCam(identifier, "Debug camera " + idSimulated.Index);
    }

    /// <summary>
    /// Finishes synchronously; it only reapplies the processing transforms, and deepUpdate has no
    /// effect.
    /// </summary>
    public Task UpdateVideoSourceAsync(VideoSource videoSource, bool deepUpdate)
    {
        videoSource.UpdateProcessingTransforms();
        return Task.CompletedTask;
    }

    /// <summary>
    /// A debug camera streamer is created for whatever identifier is passed.
    /// </summary>
    public IVideoSourceStreamer? TryCreateStreamer(VideoSourceIdentifier identifier)
    {
        return new VideoStreamerDebugCam(identifier, _clockFactory, _timerFactory, new HardwareSystemSimulated.DummyInitializer(), _schedulers);
    }

    /// <summary>
    /// Lets both simulated identifier classes hand their sensor plate version to
    /// SensorPlateVersionFromIdentifier.
    /// </summary>
    private interface IHardwareDeviceIdentifierSimulated
    {
        ISensorPlateVersion? SensorPlateVersion { get; }
    }

    /// <summary>
    /// Identifier for a plate from the inventory layout; it keeps the sensor plate version it was
    /// made under, and ToString returns its label.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("{Type} {Label} {Identifier}")]
    private sealed class ForcePlateIdentifierSimulated : ForcePlateIdentifier, IHardwareDeviceIdentifierSimulated
    {
        public ForcePlateIdentifierSimulated(string identifier, ForcePlateDeviceType type, ISensorPlateVersion sensorPlateVersion, string label) : base(identifier, type)
        {
            SensorPlateVersion = sensorPlateVersion;
            Label = label;
        }

        public ISensorPlateVersion SensorPlateVersion { get; }
        public string Label { get; }

        public override string ToString() => Label;
    }

    /// <summary>
    /// Encodes the camera index in the identifier string as sim-&lt;index&gt; and can parse it
    /// back.
    /// </summary>
    private sealed class VideoSourceIdentifierSimulated : VideoSourceIdentifier
    {
        private static readonly char separator = '-';

        private static readonly string prefix = "sim";

        public VideoSourceIdentifierSimulated(VideoSourceTypeEnum type, int index) : base(IdentifierFromIndex(index), type)
        {
            Index = index;
        }

        private static string IdentifierFromIndex(int index)
        {
            return $"{prefix}{separator}{index}";
        }

        /// <summary>
        /// Needs exactly two parts, the first equal to sim and the second an integer, e.g. sim-3 →
        /// 3; sim-3-1 or cam-3 → false with index -1.
        /// </summary>
        private static bool TryParseIndexFromIdentifier(string identifier, out int index)
        {
            var parts = identifier.Split(separator);
            if (parts.Length == 2 && parts[0].Equals(prefix, StringComparison.InvariantCulture))
            {
                return int.TryParse(parts[1], out index);
            }

            index = -1;
            return false;
        }

        public int Index { get; }

        /// <summary>
        /// Keeps the source identifier's type and rebuilds the string from the parsed index.
        /// </summary>
        public static bool TryHydrate(VideoSourceIdentifier identifier, [NotNullWhen(true)] out VideoSourceIdentifierSimulated? identifierSimulated)
        {
            if (TryParseIndexFromIdentifier(identifier.Identifier, out int index))
            {
                identifierSimulated = new VideoSourceIdentifierSimulated(identifier.Type, index);
                return true;
            }

            identifierSimulated = null;
            return false;
        }
    }

    /// <summary>
    /// Identifier for a pad from the inventory layout, holding its sensor plate version and
    /// returning its label from ToString.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("{Type} {Label} {Identifier}")]
    private sealed class PressurePadIdentifierSimulated : PressurePadIdentifier, IHardwareDeviceIdentifierSimulated
    {
        public PressurePadIdentifierSimulated(string identifier, PressurePadDeviceType type, ISensorPlateVersion sensorPlateVersion, string label) : base(identifier, type)
        {
            SensorPlateVersion = sensorPlateVersion;
            Label = label;
        }

        public ISensorPlateVersion SensorPlateVersion { get; }
        public string Label { get; }

        public override string ToString() => Label;
    }

    /// <summary>
    /// ToString shows manufacturer, width×length in centimeters with at most one decimal, and the
    /// counter, e.g. width 40, length 60, counter 2 → 40×60 cm #2 after the manufacturer.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("{Type} {Identifier}")]
    private sealed class ForcePlateIdentifierVirtual : ForcePlateIdentifier
    {
        private readonly int _counter;

        public ForcePlateIdentifierVirtual(string identifier, IForcePlateVersion version, int counter)
            : base(identifier, version.MeasurementDeviceType)
        {
            ForcePlateVersion = version;
            _counter = counter;
        }

        public IForcePlateVersion ForcePlateVersion { get; }

        public override string ToString() =>
            $"{ForcePlateVersion.ForcePlateManufacturer} {ForcePlateVersion.Width.Centimeters:0.#}×{ForcePlateVersion.Length.Centimeters:0.#} cm #{_counter}";
    }

    /// <summary>
    /// ToString shows device name, version and counter, e.g. version 3 with counter 1 ends in v3
    /// #1.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("{Type} {Identifier}")]
    private sealed class PressurePadIdentifierVirtual : PressurePadIdentifier
    {
        private readonly int _counter;

        public PressurePadIdentifierVirtual(string identifier, PressurePadVersion version, int counter)
            : base(identifier, version.MeasurementDeviceType)
        {
            PressurePadVersion = version;
            _counter = counter;
        }

        public PressurePadVersion PressurePadVersion { get; }

        public override string ToString() =>
            $"{PressurePadVersion.MeasurementDeviceName} v{PressurePadVersion.Version} #{_counter}";
    }

    /// <summary>
    /// Wraps an identifier so equality and hash depend only on it, through the default comparer for
    /// T; the pipelines key their caches on ID.
    /// </summary>
    private readonly struct DeviceEntry<T> : IEquatable<DeviceEntry<T>>
    {
        public DeviceEntry(T id)
        {
            ID = id;
        }

        public T ID { get; }

        public bool Equals(DeviceEntry<T> other) => EqualityComparer<T>.Default.Equals(ID, other.ID);

        public override bool Equals(object? obj) => obj is DeviceEntry<T> other && Equals(other);

        public override int GetHashCode() => EqualityComparer<T>.Default.GetHashCode(ID!);

        public static bool operator ==(DeviceEntry<T> left, DeviceEntry<T> right) => left.Equals(right);

        public static bool operator !=(DeviceEntry<T> left, DeviceEntry<T> right) => !left.Equals(right);
    }
}
