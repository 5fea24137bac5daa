/*
 * Plays back recorded test takes as if they were live force plate, pressure pad and video
 * hardware. Setting SelectedTake, directly or through SetTake or FindAndSelectMatchingTake, drives
 * a shared pipeline built in the constructor. That pipeline loads the take file, applies an
 * optional sensor plate version override, and publishes the take's force plates, pressure pads and
 * video sources as observable device lists. Streamers created for those identifiers draw from one
 * cached TakePlaybackDriver per take. Takes must be added with AddTake or AddTakes before they can
 * be selected, and no devices appear unless the debug setting EnableTakeBasedHardwareSystem is on.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Collect.Core.Video;
using MelraLin.Collect.Video.VideoFileCam;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Time;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using TelnoRen.Collect;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces.Entities.Wrappers;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.Persistence.FileStorage;
using TelnoRen.Model.Persistence.Export;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Time;

namespace TelnoRen.Model.Collect;

public sealed class HardwareSystemTakesConnectivityService : ReactiveObject, IHardwareSystemTakesConnectivityService,
    IPressurePadConnectivityService, IForcePlateConnectivityService, IHardwareSystemConnectivityServiceVideo, IDisposable
{
    /// <summary>
    /// Only the VideoFile source type is offered through the video interface; force plate and
    /// pressure pad types are listed separately below.
    /// </summary>
    public VideoSourceTypeEnum[] Types { get; } = [VideoSourceTypeEnum.VideoFile];
    
    /// <summary>
    /// Candidate takes in insertion order; a take's position in this list is the index used by
    /// SetTake and stored in the debug settings.
    /// </summary>
    private readonly SourceList<TestTakeInfo> _takes = new();
    private readonly DebugSettings _debugSettings;
    private readonly IFileDeleteHelper _fileDeleteHelper;
    private readonly IObservableCache<DeviceEntry<ForcePlateIdentifier>, ForcePlateIdentifier> _forcePlateDevicesEntry;
    private readonly IObservableCache<DeviceEntry<PressurePadIdentifier>, PressurePadIdentifier> _pressurePadDevicesEntry;
    /// <summary>
    /// One playback driver per take, created lazily by GetCachedTakePlaybackDriver; entries are
    /// only removed and disposed in Dispose, not when the selection changes.
    /// </summary>
    private readonly ConcurrentDictionary<TestTakeInfo, TakePlaybackDriver> _takeInfoToDriver = [];
    private readonly IPrecisionClockFactory _clockFactory;
    private readonly IPrecisionTimerFactory _timerFactory;
    private readonly DisposableGroup _subs = new();
    private bool _isDisposed;
    private TestTakeInfo? _selectedTake;

    public TestTakeInfo? SelectedTake
    {
        get => _selectedTake;
        set
        {
            // The index is written to the debug settings on every assignment, after the change
            // notification, so the saved TestDeviceTakeIndex follows the current selection.
            this.RaiseAndSetIfChanged(ref _selectedTake, value);
            var index = _takes.Items.IndexOf(value);
            _debugSettings.UpdateAndSaveIfNeeded(v => v.TestDeviceTakeIndex, index);
        }
    }
    public IObservableList<TestTakeInfo> Takes => _takes;
    
    private readonly IObservableList<ForcePlateIdentifier> _forcePlateDevices;
    private readonly IObservableList<PressurePadIdentifier> _pressurePadDevices;
    IObservableList<PressurePadIdentifier> IHardwareSystemConnectivityService<PressurePadDeviceType, PressurePadIdentifier, PressurePadAddress>.Devices => _pressurePadDevices;
    /// <summary>
    /// Returns null unless the identifier is a take-based pad currently present in the keyed cache;
    /// the address joins the entry's take id and the identifier, so take id 7 with identifier "PP1"
    /// gives "7-PP1".
    /// </summary>
    public PressurePadAddress? TryGetAddress(PressurePadIdentifier identifier)
    {
        if (identifier is not PressurePadIdentifierTake)
            return null;
        if (!_pressurePadDevicesEntry.Lookup(identifier).HasValue)
            return null;
        return new PressurePadAddress($"{_pressurePadDevicesEntry.Lookup(identifier).Value.Take.id}-{identifier.Identifier}", identifier.Type);
    }
    private readonly IFileStorageService _fileStorageService;
    private readonly ITakeDataFilesService _takeDataFilesService;
    private readonly HardwareSettings _hardwareSettings;
    private readonly IObservableList<VideoSourceIdentifier> _videoDevices;
    public IObservableList<VideoSourceIdentifier> Devices => _videoDevices;
    private readonly ISchedulers _schedulers;

    /// <summary>
    /// Builds the whole device pipeline; nothing is loaded until a take is selected and the enable
    /// setting is on.
    /// </summary>
    public HardwareSystemTakesConnectivityService(
        DebugSettings debugSettings,
        IFileDeleteHelper fileDeleteHelper,
        IPrecisionClockFactory clockFactory,
        IPrecisionTimerFactory timerFactory,
        IFileStorageService fileStorageService,
        ITakeDataFilesService takeDataFilesService,
        HardwareSettings hardwareSettings,
        ISchedulers schedulers,
        IApplicationPaths applicationPaths)
    {
        ArgumentNullException.ThrowIfNull(schedulers);
        ArgumentNullException.ThrowIfNull(applicationPaths);
        
        _debugSettings = debugSettings ?? throw new ArgumentNullException(nameof(debugSettings));
        _fileDeleteHelper = fileDeleteHelper ?? throw new ArgumentNullException(nameof(fileDeleteHelper));
        _fileStorageService = fileStorageService ?? throw new ArgumentNullException(nameof(fileStorageService));
        _takeDataFilesService = takeDataFilesService ?? throw new ArgumentNullException(nameof(takeDataFilesService));
        _hardwareSettings = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));
        _schedulers = schedulers;
        _clockFactory = clockFactory ?? throw new ArgumentNullException(nameof(clockFactory));
        _timerFactory = timerFactory;
        // One importer instance is captured by the pipeline and reused for every selection change.
        var importer = new TakeImporter(fileDeleteHelper, takeDataFilesService, fileStorageService);

        var enabled = debugSettings.GetReactiveProperty(v => v.EnableTakeBasedHardwareSystem);
        
        // CombineLatest emits only after both the selection and the enable setting have produced a
        // value; DistinctUntilChanged avoids reloading when the same take is assigned again.
        var loaded = this
            .WhenAnyValue(v => v.SelectedTake)
            .DistinctUntilChanged()
            .CombineLatest(enabled, (a, b) => (selected: a, enabled: b))
            .Select(v =>
            {
                var takeInfo = v.selected;
                // A disabled system or an empty selection yields a LoadedTake with both parts
                // null, which the device pipelines below turn into empty lists.
                if (!v.enabled || Equals(takeInfo, null))
                {
                    return new LoadedTake();
                }
                
                ITakeWithData? takeWithData = null;
                // A path ending in a supported video extension is not imported, so takeWithData
                // stays null and only a video device is published for it; the ordinal comparison
                // means letter case must match exactly.
                if (!ProductGlobals.SupportedImportFileTypesVideo.SelectMany(a => a.Extensions).Any(c => takeInfo.TakeFilepath.FullName.EndsWith(c, StringComparison.Ordinal)))
                {
                    takeWithData = importer.Load(takeInfo.TakeFilepath);
                }
                if (takeWithData is not null)
                {
                    // The override replaces the recorded version in the loaded entity, and data
                    // for devices that version lacks is cleared so those devices are not listed.
                    if (takeInfo.OverrideSensorPlateVersion is { } ver)
                    {
                        takeWithData.Entity.Data.SensorPlate.Version = ver;
                        var versions = SensorPlateVersions.GetFromVersionNumber(takeWithData.Entity.Data.SensorPlate.Version);
                        if (versions.ForcePlate is null)
                        {
                            takeWithData.DataFromFiles.ForceDataList.Clear();
                        }
                        if (versions.PressurePad is null)
                        {
                            takeWithData.DataFromFiles.PressureDataList.Clear();
                        }
                        return new LoadedTake(takeInfo, takeWithData);
                    }
                }
                
                return new LoadedTake(takeInfo, takeWithData);
            })
            .Replay(1)
            .RefCount();
            
        // Per selection: an empty array (clearing the list) when there is no take or no force
        // data; null when the take's version has no force plate, which WhereNotNull drops so the
        // previous list stays; otherwise one entry per ForceDataList item. With two force data
        // items, the identifiers get DataIndex 0 and 1.
        var forcePlatesInTakeObs = loaded.Select<LoadedTake, IReadOnlyList<DeviceEntry<ForcePlateIdentifier>>?>(v =>
        {
            if (v.TakeWithData is null || !v.TakeWithData.HasForceData())
            {
                return Array.Empty<DeviceEntry<ForcePlateIdentifier>>();
            }

            if (SensorPlateVersions.GetFromVersionNumber(v.TakeWithData!.Entity.Data.SensorPlate.Version).ForcePlate is null)
            {
                return null;
            }
            var result = new List<DeviceEntry<ForcePlateIdentifier>>();
            for (int i = 0; i < v.TakeWithData!.DataFromFiles.ForceDataList.Count; i++)
            {
                // The index stored here is later used by TryCreateStreamer to pick the same item
                // from the driver's copy of the take.
                var identifier = new ForcePlateIdentifierTake(v.TakeWithData.DataFromFiles.ForceDataList[i], v.TestTakeInfo!, i);
                result.Add(new DeviceEntry<ForcePlateIdentifier>(identifier, v.TakeWithData));
            }
            return result;
        }).WhereNotNull();
        // The list is cleared and refilled on each emission, then keyed by identifier so
        // TryGetAddress can look entries up.
        _forcePlateDevicesEntry = ObservableChangeSet.Create<DeviceEntry<ForcePlateIdentifier>>(list =>
        {
            return forcePlatesInTakeObs.Subscribe(v => list.Edit(l =>
            {
                l.Clear();
                if (!v.Equals(null))
                {
                    l.AddRange(v);
                }
            }));
        }).AddKey(v => v.ID).AsObservableCache();
        // Projects the entries to bare identifiers for the force plate Devices property.
        _forcePlateDevices = _forcePlateDevicesEntry.Connect().Transform(v => v.ID).RemoveKey().AsObservableList();
        // The pressure pad path follows the same rules as the force plate path, but its projection
        // is built inside Create, so each subscription to the change set runs its own projection
        // of the shared loaded stream.
        _pressurePadDevicesEntry = ObservableChangeSet.Create<DeviceEntry<PressurePadIdentifier>>(list =>
        {
            
            var pressurePadsInTakeObs = loaded.Select<LoadedTake, IReadOnlyList<DeviceEntry<PressurePadIdentifier>>?>(v =>
            {
                if (v.TakeWithData is null || !v.TakeWithData.HasPressureData())
                {
                    return Array.Empty<DeviceEntry<PressurePadIdentifier>>();
                }
                if (SensorPlateVersions.GetFromVersionNumber(v.TakeWithData!.Entity.Data.SensorPlate.Version).PressurePad is null)
                {
                    return null;
                }
                var result = new List<DeviceEntry<PressurePadIdentifier>>();
                for (int i = 0; i < v.TakeWithData!.DataFromFiles.PressureDataList.Count; i++)
                {
                    var identifier = new PressurePadIdentifierTake(v.TakeWithData.DataFromFiles.PressureDataList[i], v.TestTakeInfo!, i);
                    result.Add(new DeviceEntry<PressurePadIdentifier>(identifier, v.TakeWithData));
                }
                return result;
            }).WhereNotNull();
            
            // EditDiff adds and removes only the entries that differ, using DeviceEntry's ID-only
            // equality, so an entry whose identifier is unchanged keeps its earlier instance and
            // Take.
            return pressurePadsInTakeObs.Subscribe(v => list.Edit(_ =>
            {
                list.EditDiff(v);
            }));
        }).AddKey(v => v.ID).AsObservableCache();
        // Projects the pressure pad entries to identifiers for the pressure pad Devices property.
        _pressurePadDevices = _pressurePadDevicesEntry.Connect().Transform(v => v.ID).RemoveKey().AsObservableList();

        // A plain video file becomes a single source with angle "Unknown"; a take archive is
        // opened as a zip and each video clip recorded in the take is extracted to the temp folder
        // and published.
        var videoDevices = loaded.Select(v =>
        {
            var result = new List<VideoSourceIdentifier>();
            if (v.TestTakeInfo is null)
            {
                return result;
            }
            if (ProductGlobals.SupportedImportFileTypesVideo.SelectMany(x => x.Extensions).Any(x => v.TestTakeInfo.TakeFilepath.FullName.EndsWith(x, StringComparison.Ordinal)))
            {
                result.Add(new VideoSourceIdentifierTake(v.TestTakeInfo.TakeFilepath.FullName, CameraAngleEnum.Unknown.ToString()));
            }
            else if (v.TakeWithData is not null)
            {
                using  var archive = ZipFile.OpenRead(v.TestTakeInfo.TakeFilepath.FullName);
                foreach (var zip in archive.Entries)
                {
                    foreach (var videoClip in v.TakeWithData.Entity.Data.Video)
                    {
                        // Only the clip's file name is kept, so clips are placed flat in the temp
                        // folder whatever folder they had in the archive.
                        var path = Path.Combine(applicationPaths.TempDir.FullName, new FileInfo(videoClip.VideoFilePath).Name);
                        // An archive entry matches a clip when its full name ends with the clip's
                        // file name, for example "videos/front.mp4" matches a clip path ending in
                        // "front.mp4".
                        if (zip.FullName.EndsWith(new FileInfo(videoClip.VideoFilePath).Name, StringComparison.Ordinal))
                        {
                            // A file already present at the target path is reused as it is and not
                            // overwritten.
                            if (!File.Exists(path))
                            {
                                zip.ExtractToFile(path);
                            }
                            // An empty recorded angle is published as "Unknown".
                            var angle = !videoClip.Angle.IsEmpty() ? videoClip.Angle : "Unknown";
                            result.Add(new VideoSourceIdentifierTake(path, angle));
                        }
                    }
                }
            }
            return result;
        });
        // The video list is replaced wholesale on each emission, unlike the diffed pressure pad
        // list.
        _videoDevices = ObservableChangeSet.Create<VideoSourceIdentifier>(list =>
        {
            return videoDevices.Subscribe(v => list.Edit(l =>
            {
                l.Clear();
                l.AddRange(v);
            }));
        }).AsObservableList();
    }

    /// <summary>
    /// Video sources from takes have no address; this method returns null for every identifier.
    /// </summary>
    public VideoSourceAddress? TryGetAddress(VideoSourceIdentifier identifier)
    {
        return null;
    }

    /// <summary>
    /// Only the processing transforms are refreshed; deepUpdate is not used.
    /// </summary>
    public Task UpdateVideoSourceAsync(VideoSource videoSource, bool deepUpdate)
    {
        videoSource.UpdateProcessingTransforms();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Every identifier gets a file-camera streamer, with no check of its type; the take-specific
    /// initializer does no device setup of its own.
    /// </summary>
    public IVideoSourceStreamer TryCreateStreamer(VideoSourceIdentifier identifier)
    {
        return new VideoStreamerFileCam(identifier, _clockFactory, _timerFactory, new HardwareSystemTakes.DummyInitializer(),
            _schedulers);
    }

    /// <summary>
    /// Parses the "path#angle" string built by VideoSourceIdentifierTake back into a file and an
    /// angle.
    /// </summary>
    public VideoSource? CreateVideoSource(VideoSourceIdentifier identifier)
    {
        if (identifier.Type != VideoSourceTypeEnum.VideoFile)
        {
            return null;
        }

        // Split breaks on every '#', so parts[0] is the text before the first '#' and parts[1] the
        // text between the first and second; "C:\tmp\front.mp4#Front" gives the path and "Front".
        var parts = identifier.Identifier.Split("#");
        var dstFilePath = parts[0];
        var angle = parts[1];
        return new VideoSourceFile(new FileInfo(dstFilePath))
        {
            Angle = angle
        };
    }

    
    #region Force Plate
    
    IObservableList<ForcePlateIdentifier> IHardwareSystemConnectivityService<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress>.Devices => _forcePlateDevices;
    
    /// <summary>
    /// Same rules as the pressure pad overload: null unless the identifier is a take-based plate
    /// still present in the cache, otherwise "takeId-identifier".
    /// </summary>
    public ForcePlateAddress? TryGetAddress(ForcePlateIdentifier identifier)
    {
        if (identifier is not ForcePlateIdentifierTake)
            return null;
        if (!_forcePlateDevicesEntry.Lookup(identifier).HasValue)
            return null;
        return new ForcePlateAddress($"{_forcePlateDevicesEntry.Lookup(identifier).Value.Take.id}-{identifier.Identifier}", identifier.Type);
    }

    /// <summary>
    /// Every ForcePlateDeviceType value is reported as supported.
    /// </summary>
    ForcePlateDeviceType[] IHardwareSystemConnectivityService<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress>.Types => EnumExtensions.GetValues<ForcePlateDeviceType>().ToArray();
    
    /// <summary>
    /// Carries the take and the position in its ForceDataList, while the base identifier and type
    /// come from the recorded device id.
    /// </summary>
    [DebuggerDisplay("{Type} {Identifier}")]
    [Serializable]
    internal sealed class ForcePlateIdentifierTake : ForcePlateIdentifier
    {
        public TestTakeInfo Take { get; }
        public int DataIndex { get; }

        public ForcePlateIdentifierTake(ForceDataWithId forceDataWithId, TestTakeInfo testTakeInfo, int index) : base(
            forceDataWithId.DeviceId.Identifier, forceDataWithId.DeviceId.Type)
        {
            Take = testTakeInfo;
            DataIndex = index;
        }
    }
    
    /// <summary>
    /// Identifiers from other systems are refused with null. The index was assigned against the
    /// pipeline's loaded copy but is applied here to the driver's own copy of the take, so both
    /// loads must list force data in the same order.
    /// </summary>
    public IForcePlateStreamer? TryCreateStreamer(ForcePlateIdentifier identifier)
    {
        if (identifier is not ForcePlateIdentifierTake forcePlateIdentifierTake)
        {
            return null;
        }

        var take = forcePlateIdentifierTake.Take;
        var index = forcePlateIdentifierTake.DataIndex;
        // Force and pressure streamers of the same take share this driver.
        var driver = GetCachedTakePlaybackDriver(take);
        var forceDataWithId = driver.Take.DataFromFiles.ForceDataList[index];
        Log.Collect.Debug($"Creating streamer for test take ({take.Name}) with path ({take.TakeFilepath}) for data index {index}");
        return new ForcePlateStreamerTakeDriven(_clockFactory, driver, forceDataWithId.Data);
    }
    
    #endregion
    #region PressurePad
    
    /// <summary>
    /// Every PressurePadDeviceType value is reported as supported.
    /// </summary>
    PressurePadDeviceType[] IHardwareSystemConnectivityService<PressurePadDeviceType, PressurePadIdentifier, PressurePadAddress>.Types => EnumExtensions.GetValues<PressurePadDeviceType>().ToArray();
    
    /// <summary>
    /// Same role as ForcePlateIdentifierTake: the take plus the position in its PressureDataList,
    /// with identity taken from the recorded device id.
    /// </summary>
    [DebuggerDisplay("{Type} {Identifier}")]
    [Serializable]
    private sealed class PressurePadIdentifierTake : PressurePadIdentifier
    {
        public TestTakeInfo Take { get; }
        public int DataIndex { get; }

        public PressurePadIdentifierTake(PressureDataWithPlateId pressureDataWithPlateId, TestTakeInfo testTakeInfo, int index) : base(
            pressureDataWithPlateId.DeviceId.Identifier, pressureDataWithPlateId.DeviceId.Type)
        {
            Take = testTakeInfo;
            DataIndex = index;
        }
    }
    
    /// <summary>
    /// Mirrors the force plate overload: refuses other identifier types and reads PressureDataList
    /// at the stored index from the shared driver's take.
    /// </summary>
    public IPressurePadStreamer? TryCreateStreamer(PressurePadIdentifier identifier)
    {
        if (identifier is not PressurePadIdentifierTake pressurePadIdentifierTake)
        {
            return null;
        }

        var take = pressurePadIdentifierTake.Take;
        var index = pressurePadIdentifierTake.DataIndex;
        
        var driver = GetCachedTakePlaybackDriver(take);
        
        var pressureDataWithPlateId = driver.Take.DataFromFiles.PressureDataList[index];
        Log.Collect.Debug($"Creating streamer for test take ({take.Name}) with path ({take.TakeFilepath}) for data index {index}");
        return new PressurePadStreamerTakeDriven(_clockFactory, driver, pressureDataWithPlateId.Data);
    }
    
    #endregion

    #region Disposal
    
    /// <summary>
    /// Later calls do nothing; the finally block marks the service disposed even if one of the
    /// Dispose calls throws, so a failed teardown is not retried.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _subs.Dispose();
            // The clock factory passed to the constructor is disposed here together with the
            // service.
            _clockFactory.Dispose();
            _forcePlateDevices.Dispose();
            _forcePlateDevicesEntry.Dispose();
            _pressurePadDevices.Dispose();
            _pressurePadDevicesEntry.Dispose();
            _videoDevices.Dispose();
            _takes.Dispose();
            // Each cached playback driver is disposed before the cache is emptied.
            foreach (var v in _takeInfoToDriver)
            {
                v.Value.Dispose();
            }
            _takeInfoToDriver.Clear();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// The parameterless default has both parts null, which the pipeline uses to mean no take is
    /// loaded.
    /// </summary>
    private readonly struct LoadedTake
    {
        public LoadedTake(TestTakeInfo? testTakeInfo, ITakeWithData? takeWithData)
        {
            TestTakeInfo = testTakeInfo;
            TakeWithData = takeWithData;
        }
        public TestTakeInfo? TestTakeInfo { get; }
        public ITakeWithData? TakeWithData { get; }
    }

    [DebuggerDisplay("{Type} {Identifier}")]
    [Serializable]
    private sealed class VideoSourceIdentifierTake : VideoSourceIdentifier
    {
        /// <summary>
        /// Packs the path and angle into one identifier string, which CreateVideoSource splits on
        /// '#'.
        /// </summary>
        public VideoSourceIdentifierTake(string dstFilePath, string angle) : base($"{dstFilePath}#{angle}", VideoSourceTypeEnum.VideoFile) { }
    }

    /// <summary>
    /// Equality and hashing use ID alone and ignore Take, which is what the keyed caches and the
    /// pressure pad EditDiff rely on.
    /// </summary>
    private readonly struct DeviceEntry<T> : IEquatable<DeviceEntry<T>>
    {
        public DeviceEntry(T id, ITakeWithData? take)
        {
            ID = id;
            Take = take;
        }
        public T ID { get; }
        public ITakeWithData? Take { get; }

        public bool Equals(DeviceEntry<T> other)
        {
            return EqualityComparer<T>.Default.Equals(ID, other.ID);
        }

        public override bool Equals(object? obj)
        {
            if (obj is null)
            {
                return false;
            }
            return obj is DeviceEntry<T> a && Equals(a);
        }

        public override int GetHashCode()
        {
            return EqualityComparer<T>.Default.GetHashCode(ID!);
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

    #endregion

    /// <summary>
    /// Picks the last take whose override version and swing type both match: if takes at positions
    /// 1 and 4 match, position 4 is selected. A take without an override version does not match any
    /// version number. When no take matches, a warning is logged and the selection is left as it
    /// was.
    /// </summary>
    public void FindAndSelectMatchingTake(int motionPlateVersion, TestTakeSwingType takeSwingType)
    {
        var index = _takes.Items.LastIndexBy(t => 
        t.OverrideSensorPlateVersion == motionPlateVersion && t.TakeSwingType == takeSwingType);
        if (index < 0)
        {
            Log.Collect.Warn($"Could not find take with MP({motionPlateVersion}) and swing type ({takeSwingType}).");
            return;
        }
        SetTake(index);
    }

    /// <summary>
    /// An index outside the list is ignored without a message; the list is snapshotted with ToArray
    /// for the range check and again for the lookup.
    /// </summary>
    public void SetTake(int index)
    {
        if (index < 0 || index >= _takes.Items.ToArray().Length)
        {
            return;
        }
        var take = _takes.Items.ToArray()[index];
        if (Equals(take, null))
        {
            return;
        }
        Log.Collect.Debug($"Setting test take ({take.Name}) with path ({take.TakeFilepath}).");
        SelectedTake = take;
    }

    /// <summary>
    /// Creates a driver from the take's file and override version on the first request and returns
    /// the same one afterwards, until Dispose.
    /// </summary>
    private TakePlaybackDriver GetCachedTakePlaybackDriver(TestTakeInfo take)
    {
        {
            if (!_takeInfoToDriver.TryGetValue(take, out var driver))
            {
                driver = new TakePlaybackDriver(_hardwareSettings, take.TakeFilepath, _fileDeleteHelper,
                    _fileStorageService, _takeDataFilesService, take.OverrideSensorPlateVersion);
                _takeInfoToDriver[take] = driver;
            }
            return driver;
        }
    }

    /// <summary>
    /// Appends takes without changing the selection.
    /// </summary>
    public void AddTakes(IEnumerable<TestTakeInfo> take)
    {
        _takes.AddRange(take);
    }

    /// <summary>
    /// Appends one take without changing the selection.
    /// </summary>
    public void AddTake(TestTakeInfo take)
    {
        _takes.Add(take);
    }
}
