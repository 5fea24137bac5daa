/*
 * Simulates a hardware system by publishing lists of simulated force plates, pressure pads and
 * debug cameras, and by creating random-data or debug-camera streamers for them. A sensor plate
 * version subject, combined with the debug flag that enables simulation, drives the force plate
 * and pressure pad pipelines. Each pipeline rebuilds its devices from the device layout for that
 * version, keeps them in a DynamicData cache keyed by identifier, and projects the cache to a
 * plain identifier list. Address lookups check those caches, while streamer creation reads the
 * version carried inside each simulated identifier. SetSensorPlateVersion pushes a new version and
 * persists it, and Dispose releases the owned subjects, caches and lists.
 */
using DynamicData;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.Collect.Video.DebugCam;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.Utils.Time;
using MotionCatalyst.Logging;
using TelnoRen.Collect.HardwareVersions;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Hardware.PressurePad;
using TelnoRen.Model.Hardware.ForcePlate;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Time;

namespace TelnoRen.Model.Collect;

public sealed partial class HardwareSystemSimulatedConnectivityService
    : IHardwareSystemSimulatedConnectivityService
        , IPressurePadConnectivityService
        , IForcePlateConnectivityService
        , IHardwareSystemConnectivityServiceVideo
{
    /// <summary>
    /// Only the debug camera source type is advertised for video.
    /// </summary>
    public VideoSourceTypeEnum[] Types { get; } = [VideoSourceTypeEnum.DebugCam];

    private readonly DisposableGroup _subs = new();

    private readonly DebugSettings _debugSettings;
    private readonly Dictionary<TestTakeInfo, TakePlaybackDriver> _takeInfoToDriver = new();
    private readonly IPrecisionClockFactory _clockFactory;
    
    /// <summary>
    /// Identifier-only view of the force plate cache, exposed through the explicit force plate
    /// Devices property.
    /// </summary>
    private readonly IObservableList<ForcePlateIdentifier> _forcePlateDevices;
    /// <summary>
    /// Keyed by device identifier, so TryGetAddress can test whether a force plate is currently
    /// listed.
    /// </summary>
    private readonly IObservableCache<DeviceEntry<ForcePlateIdentifier>, ForcePlateIdentifier> _forcePlateDevicesEntry;
    /// <summary>
    /// Holds the pressure pad types, returned unchanged by the explicit pressure pad Types
    /// property.
    /// </summary>
    private readonly PressurePadDeviceType[] _typesPressurePad;

    private readonly IObservableList<PressurePadIdentifier> _pressurePadDevices;
    private readonly IObservableCache<DeviceEntry<PressurePadIdentifier>, PressurePadIdentifier> _pressurePadDevicesEntry;
    private readonly ForcePlateDeviceType[] _typesForcePlate;
    /// <summary>
    /// Set in Dispose's finally block so a second call returns at once.
    /// </summary>
    private bool _isDisposed;

    /// <summary>
    /// Holds the current sensor plate version and replays it to each new subscriber; it can hold
    /// null when no known version matches.
    /// </summary>
    private readonly BehaviorSubject<ISensorPlateVersion> _sensorPlateVersion;
    /// <summary>
    /// Filled once with every known version; nothing in this class adds to or removes from it
    /// later.
    /// </summary>
    private readonly SourceList<ISensorPlateVersion> _availableSensorPlateVersions;
    private readonly IObservableList<VideoSourceIdentifier> _videoDevices;
    private readonly ISchedulers _schedulers;
    private readonly IPrecisionTimerFactory _timerFactory;

    public HardwareSystemSimulatedConnectivityService(
        GeneralSettings generalSettings,
        DebugSettings debugSettings,
        IPrecisionClockFactory clockFactory,
        PressurePadDeviceType[] typesPressurePad,
        ForcePlateDeviceType[] typesForcePlate,
        ISchedulers schedulers,
        IPrecisionTimerFactory timerFactory)
    {
        ArgumentNullException.ThrowIfNull(timerFactory);
        _debugSettings = debugSettings ?? throw new ArgumentNullException(nameof(debugSettings));
        _clockFactory = clockFactory ?? throw new ArgumentNullException(nameof(clockFactory));
        _typesPressurePad = typesPressurePad;
        _typesForcePlate = typesForcePlate;
        _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
        _timerFactory = timerFactory;

        _availableSensorPlateVersions = new SourceList<ISensorPlateVersion>();
        _availableSensorPlateVersions.AddRange(SensorPlateVersions.AllKnownVersions);
        // FirstOrDefault gives null when the saved number matches no known version; the
        // null-forgiving operator only silences the warning, so the pipelines below must and do
        // handle null.
        _sensorPlateVersion = new BehaviorSubject<ISensorPlateVersion>(
            _availableSensorPlateVersions.Items.FirstOrDefault(v => v.Version == _debugSettings.SimulatedHardwareSystemSensorPlateVersion)!);

        // Emits the current value of the simulation flag and each later change to it.
        var simulationEnabled = debugSettings.GetReactiveProperty(v => v.EnableSimulatedHardwareSystem);

        // CombineLatest emits only once both inputs have a value, and the BehaviorSubject supplies
        // one at once; DistinctUntilChanged compares the tuple, so an unchanged flag with the same
        // version instance is dropped.
        var forcePlatesForSensorPlateObs = simulationEnabled
            .CombineLatest(_sensorPlateVersion, (enabled, sensorPlateVersion) => (enabled, sensorPlateVersion))
            .DistinctUntilChanged()
            .Select(IReadOnlyList<DeviceEntry<ForcePlateIdentifier>> ((bool enabled, ISensorPlateVersion sensorPlateVersion) res) =>
            {
                // A disabled simulation or an unknown version publishes an empty list, which
                // empties the force plate cache downstream.
                if (!res.enabled || res.sensorPlateVersion is null)
                {
                    return Array.Empty<DeviceEntry<ForcePlateIdentifier>>();
                }

                var entries = new List<DeviceEntry<ForcePlateIdentifier>>();
                // A version without a force plate still yields a list, just an empty one.
                if (res.sensorPlateVersion.ForcePlate is null)
                {
                    return entries;
                }

                // One simulated plate is created per force plate in the version's layout, so a
                // layout with two plates gives indices 0 and 1, each passed to the ID generator.
                var layout = DeviceLayoutSettingFactory.Create(res.sensorPlateVersion.Version);
                for (var i = 0; i < layout.ForcePlates.Count; i++)
                {
                    var forcePlate = layout.ForcePlates[i];
                    // The identifier keeps the sensor plate version so TryCreateStreamer can read
                    // it back later without consulting the subject.
                    var simulatedIdentifier = new ForcePlateIdentifierSimulated(
                        FakeDeviceIdGenerator.GenerateDeviceId(res.sensorPlateVersion, DeviceType.ForcePlate, i),
                        forcePlate.DeviceType,
                        res.sensorPlateVersion);
                    entries.Add(new DeviceEntry<ForcePlateIdentifier>(simulatedIdentifier));
                }

                return entries;
            })
            .Catch((ArgumentNullException e) =>
            {
                // When this handler runs, the pipeline is replaced by a single empty list that
                // then completes, so later flag or version changes no longer reach the force plate
                // cache.
                Log.Model.Error(e, $"Error when getting force plates for sensorplate version {_sensorPlateVersion.Latest().First()}");
                return Observable.Return<IReadOnlyList<DeviceEntry<ForcePlateIdentifier>>>(Array.Empty<DeviceEntry<ForcePlateIdentifier>>());
            });

        // The pipeline is subscribed when the change set is connected; EditDiff compares the new
        // list with the current one using DeviceEntry equality, so only plates that were added or
        // removed produce changes.
        _forcePlateDevicesEntry = ObservableChangeSet.Create<DeviceEntry<ForcePlateIdentifier>>(list =>
                forcePlatesForSensorPlateObs.Subscribe(v => list.EditDiff(v)))
            .AddKey(v => v.ID)
            .AsObservableCache();

        // Strips each entry back to its identifier and drops the key to expose a plain list.
        _forcePlateDevices = _forcePlateDevicesEntry.Connect()
            .Transform(v => v.ID)
            .RemoveKey()
            .AsObservableList();

        // Here only the version is made distinct, not the flag and version pair, and every
        // emission rebuilds the whole pad list.
        var pressurePadsInTakeObs = simulationEnabled.CombineLatest(
            _sensorPlateVersion.DistinctUntilChanged(),
            IReadOnlyList<DeviceEntry<PressurePadIdentifier>> (bool enabled, ISensorPlateVersion sensorPlateVersion) =>
            {
                if (!enabled || sensorPlateVersion is null)
                {
                    return Array.Empty<DeviceEntry<PressurePadIdentifier>>();
                }

                var entries = new List<DeviceEntry<PressurePadIdentifier>>();
                if (sensorPlateVersion.PressurePad is null)
                {
                    return entries;
                }

                // As with force plates, one simulated pad is created per layout entry, with its
                // index passed to the ID generator.
                var layout = DeviceLayoutSettingFactory.Create(sensorPlateVersion.Version);
                for (var i = 0; i < layout.PressurePads.Count; i++)
                {
                    var pressurePad = layout.PressurePads[i];
                    var simulatedIdentifier = new PressurePadIdentifierSimulated(
                        FakeDeviceIdGenerator.GenerateDeviceId(sensorPlateVersion, DeviceType.PressurePad, i),
                        pressurePad.DeviceType,
                        sensorPlateVersion);
                    entries.Add(new DeviceEntry<PressurePadIdentifier>(simulatedIdentifier));
                }

                return entries;
            });

        // Unlike the force plate cache, each emission clears and refills the list inside one Edit,
        // so every pad is removed and added again in a single change set.
        _pressurePadDevicesEntry = ObservableChangeSet.Create<DeviceEntry<PressurePadIdentifier>>(list =>
                pressurePadsInTakeObs.Subscribe(v => list.Edit(l =>
                {
                    l.Clear();
                    l.AddRange(v);
                })))
            .AddKey(v => v.ID)
            .AsObservableCache();

        _pressurePadDevices = _pressurePadDevicesEntry.Connect()
            .Transform(v => v.ID)
            .RemoveKey()
            .AsObservableList();

        // Re-applies the saved version through the public setter, which pushes it to the subject
        // and writes it back to settings; failures are logged so construction still completes.
        try
        {
            SetSensorPlateVersion(_debugSettings.SimulatedHardwareSystemSensorPlateVersion);
        }
        catch (Exception ex)
        {
            Log.Collect.Error(ex, "Failed to set sensor plate version");
        }

        // The camera list follows each saved change to the general settings and is rebuilt from
        // scratch each time.
        var videoDevices = generalSettings.GetSavedObservable()
            .Select(IReadOnlyList<VideoSourceIdentifier> (GeneralSettings settings) =>
            {
                if (!settings.DebugCameras.IsEnabled)
                {
                    return Array.Empty<VideoSourceIdentifier>();
                }

                var identifiers = new List<VideoSourceIdentifier>();
                // NumCameras set to 2 gives identifiers with indices 0 and 1, whose text reads
                // sim-0 and sim-1.
                for (var i = 0; i < settings.DebugCameras.NumCameras; i++)
                {
                    identifiers.Add(new VideoSourceIdentifierSimulated(VideoSourceTypeEnum.DebugCam, i));
                }

                return identifiers;
            });

        _videoDevices = ObservableChangeSet.Create<VideoSourceIdentifier>(list =>
                videoDevices.Subscribe(v => list.Edit(l =>
                {
                    l.Clear();
                    l.AddRange(v);
                })))
            .AsObservableList();
    }

    /// <inheritdoc />
    public IObservableList<ISensorPlateVersion> AvailableSensorPlateVersions => _availableSensorPlateVersions;

    /// <inheritdoc />
    public INonBlockingObservable<ISensorPlateVersion?> SensorPlateVersion => _sensorPlateVersion.CastToNonBlocking();

    /// <summary>
    /// Explicit interface members keep the pressure pad, force plate and video versions of Devices,
    /// Types and TryGetAddress apart; the public Devices property is the video list.
    /// </summary>
    IObservableList<PressurePadIdentifier> IHardwareSystemConnectivityService<PressurePadDeviceType, PressurePadIdentifier, PressurePadAddress>.Devices => _pressurePadDevices;

    /// <summary>
    /// Simulated video sources have no address, so null is returned for any identifier.
    /// </summary>
    public VideoSourceAddress? TryGetAddress(VideoSourceIdentifier identifier)
    {
        return null;
    }

    ForcePlateAddress? IHardwareSystemConnectivityService<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress>.TryGetAddress(ForcePlateIdentifier identifier)
    {
        // Overload resolution picks the public ForcePlateIdentifier overload below, which checks
        // the force plate cache.
        return TryGetAddress(identifier);
    }

    IObservableList<ForcePlateIdentifier> IHardwareSystemConnectivityService<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress>.Devices => _forcePlateDevices;

    public IObservableList<VideoSourceIdentifier> Devices => _videoDevices;
    PressurePadDeviceType[] IHardwareSystemConnectivityService<PressurePadDeviceType, PressurePadIdentifier, PressurePadAddress>.Types => _typesPressurePad;
    ForcePlateDeviceType[] IHardwareSystemConnectivityService<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress>.Types => _typesForcePlate;

    public IPressurePadStreamer? TryCreateStreamer(PressurePadIdentifier identifier)
    {
        // Only simulated identifiers carry a sensor plate version, so any other identifier gets no
        // streamer.
        if (identifier is not PressurePadIdentifierSimulated simulatedIdentifier)
        {
            return null;
        }

        var sensorPlateVersion = SensorPlateVersionFromIdentifier(simulatedIdentifier);
        if (sensorPlateVersion is null)
        {
            return null;
        }

        var pressurePadVersion = sensorPlateVersion.PressurePad;
        var padLayout = PressurePadLayoutFactory.Create(pressurePadVersion);
        
        Log.Collect.Debug($"Creating streamer for identifier ({identifier})");

        // Random data is shaped by the pad layout, with 10 and 5000 passed as the minimum and
        // maximum timing interval in milliseconds.
        var dataSource = PressurePadRandomDataSource.CreateRandomDataSource(padLayout,
            pressurePadVersion,
            Random.Shared,
            timingIntervalMsMin: 10,
            timingIntervalMsMax: 5000);

        // The streamer shares this service's clock and timer factories.
        return new PressurePadStreamerDataDriven(identifier.Type, dataSource, identifier, _clockFactory, _timerFactory);
    }

    private static ISensorPlateVersion? SensorPlateVersionFromIdentifier(IHardwareDeviceIdentifierSimulated identifier)
    {
        // The version comes from the identifier, not from the current subject, so a streamer
        // matches the version its device was listed under even after the version changes.
        return identifier.SensorPlateVersion;
    }

    public IForcePlateStreamer? TryCreateStreamer(ForcePlateIdentifier identifier)
    {
        if (identifier is not ForcePlateIdentifierSimulated simulatedIdentifier)
        {
            return null;
        }
        
        var sensorPlateVersion = SensorPlateVersionFromIdentifier(simulatedIdentifier);
        if (sensorPlateVersion is null)
        {
            return null;
        }
        
        Log.Collect.Debug($"Creating streamer for identifier ({identifier})");

        // Uses the same 10 to 5000 millisecond timing bounds as the pressure pad source.
        var dataSource = ForcePlateRandomDataSource.CreateRandomDataSource(sensorPlateVersion.ForcePlate,
            Random.Shared,
            timingIntervalMsMin: 10,
            timingIntervalMsMax: 5000);

        return new ForcePlateStreamerDataDriven(identifier, dataSource, _clockFactory, _timerFactory);
    }

    public void Dispose()
    {
        // Makes Dispose idempotent.
        if (_isDisposed)
        {
            return;
        }

        try
        {
            // If any Dispose call throws, the remaining ones are skipped, and the finally block
            // still marks the service disposed, so no later call retries them.
            _subs.Dispose();
            _sensorPlateVersion.Dispose();
            // The clock factory is passed in from outside, yet it is disposed here together with
            // the objects this class creates.
            _clockFactory.Dispose();
            _forcePlateDevices.Dispose();
            _forcePlateDevicesEntry.Dispose();
            _pressurePadDevices.Dispose();
            _pressurePadDevicesEntry.Dispose();
            _availableSensorPlateVersions.Dispose();
            _videoDevices.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public PressurePadAddress? TryGetAddress(PressurePadIdentifier identifier)
    {
        // Lookup uses the cache key, so the identifier must equal one currently published; an
        // address is then built from its identifier text and type.
        var entry = _pressurePadDevicesEntry.Lookup(identifier);
        if (!entry.HasValue)
        {
            return null;
        }
        else
        {
            return new PressurePadAddress(identifier.Identifier, identifier.Type);
        }
    }

    public ForcePlateAddress? TryGetAddress(ForcePlateIdentifier identifier)
    {
        // Same rule as the pressure pad overload, applied to the force plate cache.
        var entry = _forcePlateDevicesEntry.Lookup(identifier);
        if (!entry.HasValue)
        {
            return null;
        }
        else
        {
            return new ForcePlateAddress(identifier.Identifier, identifier.Type);
        }
    }

    public void SetSensorPlateVersion(int sensorPlateVersionNum)
    {
        // If this yields null, the subject takes null and both device pipelines publish empty
        // lists.
        var sensorPlateVersion = SensorPlateVersions.TryGetFromVersionNumber(sensorPlateVersionNum);
        
        Log.Collect.Debug($"{sensorPlateVersionNum}");
        _sensorPlateVersion.OnNext(sensorPlateVersion);
        // The number is saved even when it matches no known version.
        _debugSettings.UpdateAndSaveIfNeeded(v => v.SimulatedHardwareSystemSensorPlateVersion, sensorPlateVersionNum);
    }

    /// <inheritdoc />
    public VideoSource? CreateVideoSource(VideoSourceIdentifier identifier)
    {
        // Accepts either an existing simulated identifier or one whose text parses as sim-<n>, for
        // example sim-3, which is rebuilt with Index 3.
        if (identifier is not VideoSourceIdentifierSimulated simulatedIdentifier &&
            !VideoSourceIdentifierSimulated.TryHydrate(identifier, out simulatedIdentifier))
        {
            return null;
        }

        // Even a parsed simulated identifier is rejected unless its type is DebugCam.
        if (identifier.Type != VideoSourceTypeEnum.DebugCam)
        {
            return null;
        }

        return new VideoSourceDebugCam(identifier, $"Debug camera {simulatedIdentifier.Index}");
    }

    /// <inheritdoc />
    public Task UpdateVideoSourceAsync(VideoSource videoSource, bool deepUpdate)
    {
        // No device is contacted; this only refreshes the processing transforms and completes
        // synchronously, whatever deepUpdate is.
        videoSource.UpdateProcessingTransforms();
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public IVideoSourceStreamer? TryCreateStreamer(VideoSourceIdentifier identifier)
    {
        // The identifier's type is not checked, so any identifier gets a debug camera streamer.
        return new VideoStreamerDebugCam(identifier, _clockFactory, _timerFactory, new HardwareSystemSimulated.DummyInitializer(), _schedulers);
    }

    /// <summary>
    /// Force plate identifier that also carries the sensor plate version it was generated for.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("{Type} {Identifier}")]
    private sealed class ForcePlateIdentifierSimulated(string identifier, ForcePlateDeviceType type, ISensorPlateVersion sensorPlateVersion) : ForcePlateIdentifier(identifier, type), IHardwareDeviceIdentifierSimulated<ForcePlateDeviceType>
    {
        public ISensorPlateVersion SensorPlateVersion { get; } = sensorPlateVersion;
    }

    /// <summary>
    /// Encodes a camera index into identifier text of the form sim-&lt;index&gt; and can parse it
    /// back, so plain identifiers can be turned back into simulated ones.
    /// </summary>
    private sealed class VideoSourceIdentifierSimulated: VideoSourceIdentifier
    {
        private static readonly char separator = '-';
        private static readonly string prefix = "sim";
        public VideoSourceIdentifierSimulated(VideoSourceTypeEnum type, int index): base(IdentifierFromIndex(index), type)
        {
            Index = index;
        }

        private static string IdentifierFromIndex(int index)
        {
            return $"{prefix}{separator}{index}";
        }
        /// <summary>
        /// Requires exactly two parts after splitting on the separator, with the first equal to
        /// sim: sim-12 gives 12, while sim-1-2 and cam-1 fail with index -1; sim-x also fails, but
        /// int.TryParse leaves index at 0.
        /// </summary>
        private static bool TryParseIndexFromIdentifier(string identifier, out int index)
        {
            var elements = identifier.Split(separator);
            if (elements.Length == 2 && elements[0].Equals(prefix, StringComparison.InvariantCulture))
            {
                return int.TryParse(elements[1], out index);
            }

            index = -1;
            return false;
        }
        public int Index { get; }

        /// <summary>
        /// Rebuilds a simulated identifier keeping the original type and the parsed index, or
        /// returns null with false.
        /// </summary>
        public static bool TryHydrate(VideoSourceIdentifier identifier, out VideoSourceIdentifierSimulated? identifierSimulated)
        {
            if (TryParseIndexFromIdentifier(identifier.Identifier, out var index))
            {
                identifierSimulated = new VideoSourceIdentifierSimulated(identifier.Type, index);
                return true;
            }

            identifierSimulated = null;
            return false;
        }
    }

    /// <summary>
    /// Pressure pad identifier that also carries the sensor plate version it was generated for.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("{Type} {Identifier}")]
    private sealed class PressurePadIdentifierSimulated(string identifier, PressurePadDeviceType type, ISensorPlateVersion sensorPlateVersion) : PressurePadIdentifier(identifier, type), IHardwareDeviceIdentifierSimulated<PressurePadDeviceType>
    {
        public ISensorPlateVersion SensorPlateVersion { get; } = sensorPlateVersion;
    }
    
    /// <summary>
    /// Lets SensorPlateVersionFromIdentifier read the version from either kind of simulated
    /// identifier.
    /// </summary>
    private interface IHardwareDeviceIdentifierSimulated
    {
        ISensorPlateVersion SensorPlateVersion { get; }
    }

    /// <summary>
    /// Wraps an identifier so that EditDiff and the keyed caches compare entries by ID alone.
    /// </summary>
    private readonly struct DeviceEntry<T>(T id) : IEquatable<DeviceEntry<T>>
    {
        public T ID { get; } = id;

        public bool Equals(DeviceEntry<T> other)
        {
            // Equality and hashing both use the default comparer for T, so the two stay consistent
            // and a null ID is handled by the comparer.
            return EqualityComparer<T>.Default.Equals(ID, other.ID);
        }

        public override bool Equals(object? obj)
        {
            if (obj is DeviceEntry<T> other)
            {
                return Equals(other);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return EqualityComparer<T>.Default.GetHashCode(ID);
        }

        public static bool operator ==(DeviceEntry<T> left, DeviceEntry<T> right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(DeviceEntry<T> left, DeviceEntry<T> right)
        {
            return !left.Equals(right);
        }
    }
}
