/*
 * Presents recorded takes as virtual force plates, pressure pads and video sources, so collection
 * code can play a take back as if it were live hardware. Setting SelectedTake, while take-based
 * mode is enabled in the debug settings, loads that take once into a replayed observable. Three
 * projections share that load and rebuild the force plate cache, the pressure pad cache and the
 * video source list. Each TryCreateStreamer overload maps an identifier back to its take and data
 * index. The force plate and pressure pad streamers share one cached playback driver per take, and
 * Dispose releases those drivers after the subscriptions and lists.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reactive.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using TelnoRen.Collect.HardwareVersions;
using DynamicData;
using DynamicData.Kernel;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Entities.Forces;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using IFileDeleteHelper = MelraLin.MotionCatalyst.Services.Files.Interfaces.IFileDeleteHelper;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using MelraLin.Collect.Video.VideoFileCam;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using UnitsNet;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.Model.Persistence.Export;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Time;
using ReactiveUI;

namespace TelnoRen.Model.Collect;

/// <summary>
/// The class that configures the hardware system in TakeDriven mode.
/// </summary>
public sealed class HardwareSystemTakesConnectivityService :
    ReactiveObject,
    IHardwareSystemTakesConnectivityService,
    IHardwareSystemConnectivityServiceVideo, IHardwareSystemStreamerFactory<VideoSourceIdentifier, IVideoSourceStreamer>
{
    /// <summary>
    /// Candidate takes, in the order they were added. SetTake and FindAndSelectMatchingTake select
    /// by position in this list, and the SelectedTake setter stores the chosen take's position.
    /// </summary>
    private readonly SourceList<TestTakeInfo> _takes = new();
    /// <summary>
    /// One playback driver per take, created on the first streamer request and kept until Dispose.
    /// Lookups use the take's own equality.
    /// </summary>
    private readonly ConcurrentDictionary<TestTakeInfo, TakePlaybackDriver> _takeInfoToDriver = new();

    private readonly DebugSettings _debugSettings;
    private readonly IFileDeleteHelper _fileDeleteHelper;

    /// <summary>
    /// Keyed by device identifier, so TryGetAddress can find the loaded take that a force plate
    /// identifier came from.
    /// </summary>
    private readonly IObservableCache<DeviceEntry<ForcePlateIdentifier>, ForcePlateIdentifier>
        _forcePlateDevicesEntry;

    private readonly IObservableCache<DeviceEntry<PressurePadIdentifier>, PressurePadIdentifier>
        _pressurePadDevicesEntry;

    /// <summary>
    /// Identifier-only views of the two caches above, exposed through the explicit Devices
    /// implementations.
    /// </summary>
    private readonly IObservableList<ForcePlateIdentifier> _forcePlateDevices;
    private readonly IObservableList<PressurePadIdentifier> _pressurePadDevices;

    private readonly IPrecisionClockFactory _clockFactory;
    private readonly IPrecisionTimerFactory _timerFactory;

    /// <summary>
    /// This group is never added to in this class, but it is still disposed first in Dispose.
    /// </summary>
    private readonly DisposableGroup _subs = new();

    private bool _isDisposed;
    /// <summary>
    /// Backing field for SelectedTake. The constructor pipeline watches it through WhenAnyValue.
    /// </summary>
    private TestTakeInfo _selectedTake;

    /// <summary>
    /// Initializes a new instance of the <see cref="HardwareSystemTakesConnectivityService"/> class.
    /// </summary>
    /// <param name="debugSettings">The debug settings.</param>
    /// <param name="fileDeleteHelper">The file delete helper.</param>
    /// <param name="clockFactory">The clock factory.</param>
    /// <param name="timerFactory">The timer factory.</param>
    /// <param name="fileStorageService">The file storage service.</param>
    /// <param name="takeDataFilesService">The take data files service.</param>
    /// <param name="hardwareSettings">The hardware settings.</param>
    /// <param name="deviceLayoutSettings">The device layout settings.</param>
    /// <param name="schedulers">The schedulers.</param>
    /// <param name="applicationPaths">The application paths.</param>
    /// <exception cref="System.ArgumentNullException">
    /// debugSettings
    /// or
    /// fileDeleteHelper
    /// or
    /// fileStorageService
    /// or
    /// takeDataFilesService
    /// or
    /// hardwareSettings
    /// </exception>
    public HardwareSystemTakesConnectivityService(DebugSettings debugSettings, IFileDeleteHelper fileDeleteHelper,
        IPrecisionClockFactory clockFactory, IPrecisionTimerFactory timerFactory, IFileStorageService fileStorageService,
        ITakeDataFilesService takeDataFilesService, HardwareSettings hardwareSettings, 
        DeviceLayoutSettings deviceLayoutSettings,
        ISchedulers schedulers, TelnoRen.Installation.Info.IApplicationPaths applicationPaths)
    {
        // These three are checked up front. The rest are checked as they are assigned, except
        // timerFactory, which is stored without a check.
        ArgumentNullException.ThrowIfNull(schedulers);
        ArgumentNullException.ThrowIfNull(applicationPaths);
        ArgumentNullException.ThrowIfNull(deviceLayoutSettings);

        _debugSettings = debugSettings ?? throw new ArgumentNullException(nameof(debugSettings));
        _fileDeleteHelper = fileDeleteHelper ?? throw new ArgumentNullException(nameof(fileDeleteHelper));
        _fileStorageService = fileStorageService ?? throw new ArgumentNullException(nameof(fileStorageService));
        _takeDataFilesService = takeDataFilesService ?? throw new ArgumentNullException(nameof(takeDataFilesService));
        _hardwareSettings = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));
        _deviceLayoutSettings = deviceLayoutSettings;

        _schedulers = schedulers;
        _clockFactory = clockFactory ?? throw new ArgumentNullException(nameof(clockFactory));
        _timerFactory = timerFactory;

        // A single importer serves every selection. Each new selection loads its take again
        // through this importer.
        var importer = TakeImporterFactory.Create(fileDeleteHelper, takeDataFilesService, fileStorageService);

        var takeBased = debugSettings.GetReactiveProperty(v => v.EnableTakeBasedHardwareSystem);

        // Replay(1).RefCount lets the force, pressure and video projections share one load per
        // selection instead of importing the file three times.
        var e = this
            .WhenAnyValue(v => v.SelectedTake)
            .DistinctUntilChanged()
            .CombineLatest(takeBased, (a, b) => new { sel = a, enabled = b })
            .Select(x =>
            {
                var selected = x.sel;
                // With take mode off or nothing selected, the default LoadedTake has both fields
                // null. Each projection then yields an empty result, which clears all devices.
                if(x.enabled == false || Equals(selected, null))
                    return default(LoadedTake);

                ITakeWithData takeWithData = null;
                
                // Video files are not imported, so they get no force or pressure data. The
                // extension match is ordinal, so a file ending ".MP4" matches only if that exact
                // casing is listed.
                if (!ProductGlobals.SupportedImportFileTypesVideo.SelectMany(a => a.Extensions)
                    .Any(c =>
                        selected.TakeFilepath.FullName.EndsWith(c,
                            StringComparison.Ordinal)))
                {
                    takeWithData = importer.Load(selected.TakeFilepath);

                    // Layout auto-configuration runs only when a CLI take path is set in the debug
                    // settings, and only after a successful import.
                    if (takeWithData != null && !string.IsNullOrEmpty(_debugSettings.TakeDrivenCliFilePath))
                    {
                        AutoConfigureFromTake(takeWithData);
                    }
                }

                if (takeWithData?.Entity.Data.SensorPlate != null)
                {
                    // An override version replaces the take's recorded sensor plate version. Data
                    // for any device type that the chosen version lacks is then discarded, so
                    // those devices do not appear.
                    if (selected.OverrideSensorPlateVersion is not null)
                    {
                        takeWithData.Entity.Data.SensorPlate.Version = selected.OverrideSensorPlateVersion.Value;

                        var version =
                            SensorPlateVersions.GetFromVersionNumber(takeWithData.Entity.Data.SensorPlate
                                .Version);

                        if (version.ForcePlate == null)
                        {
                            takeWithData.DataFromFiles.ForceDataList.Clear();
                        }

                        if (version.PressurePad == null)
                        {
                            takeWithData.DataFromFiles.PressureDataList.Clear();
                        }

                        return new LoadedTake(selected, takeWithData);
                    }
                }

                // Reached for video files too, with takeWithData still null. The video projection
                // still needs TestTakeInfo for these.
                return new LoadedTake(selected, takeWithData);
            })
            .Replay(1)
            .RefCount();

        var forcePlatesInTakeObs =
#pragma warning disable IDE0305
            e.Select<LoadedTake, IReadOnlyList<DeviceEntry<ForcePlateIdentifier>>>(v =>
                {
                    // A take without force data empties the force cache. A version without force
                    // plates instead returns null, as the comment below explains.
                    if(v.TakeWithData == null || !v.TakeWithData.HasForceData())
                        return Array.Empty<DeviceEntry<ForcePlateIdentifier>>();

                    var version = SensorPlateVersions.GetFromVersionNumber(v.TakeWithData.Entity.Data.SensorPlate?.Version);

                    // Null is dropped by the null filter below, so for this take the cache keeps its
                    // previous contents instead of being emptied.
                    if (version.ForcePlate == null)
                        return null;

                    var results = new List<DeviceEntry<ForcePlateIdentifier>>();
                    for (var i = 0; i < v.TakeWithData.DataFromFiles.ForceDataList.Count; i++)
                    {
                        // The list index is stored in the identifier so that TryCreateStreamer can
                        // find the same entry in the playback driver's data list.
                        var fpi = new ForcePlateIdentifierTake(v.TakeWithData.DataFromFiles.ForceDataList[i],
                            v.TestTakeInfo, i);
                        results.Add(new DeviceEntry<ForcePlateIdentifier>(fpi, v.TakeWithData));
                    }

                    return results;
                })
                .Where(x => x != null);
#pragma warning restore IDE0305

        // Each emission clears and refills the list in one Edit, so subscribers see a single
        // changeset per selection. AddKey then keys the entries by identifier for lookups.
        _forcePlateDevicesEntry = ObservableChangeSet.Create<DeviceEntry<ForcePlateIdentifier>>(list =>
            forcePlatesInTakeObs.Subscribe(v =>
            {
                list.Edit(l =>
                {
                    l.Clear();
                    if (!v.Equals(null))
                        l.AddRange(v);
                });
            })).AddKey(v => v.ID).AsObservableCache();

        // Drops the take reference and the key, leaving a plain list of identifiers for the
        // Devices property.
        _forcePlateDevices = _forcePlateDevicesEntry.Connect().Transform(v => v.ID)
            .RemoveKey().AsObservableList();

        var pressurePadsInTakeObs =
#pragma warning disable IDE0305
            e.Select<LoadedTake, IReadOnlyList<DeviceEntry<PressurePadIdentifier>>>(v =>
                {
                    // Same rules as the force projection: no pressure data gives an empty list,
                    // and a version without pressure pads gives null, which the filter drops.
                    if(v.TakeWithData == null || !v.TakeWithData.HasPressureData())
                        return Array.Empty<DeviceEntry<PressurePadIdentifier>>();

                    var version = SensorPlateVersions.GetFromVersionNumber(v.TakeWithData.Entity.Data.SensorPlate?.Version);

                    if (version.PressurePad == null)
                        return null;

                    var results = new List<DeviceEntry<PressurePadIdentifier>>();
                    for (var i = 0; i < v.TakeWithData.DataFromFiles.PressureDataList.Count; i++)
                    {
                        var ppi = new PressurePadIdentifierTake(v.TakeWithData.DataFromFiles.PressureDataList[i],
                            v.TestTakeInfo, i);
                        results.Add(new DeviceEntry<PressurePadIdentifier>(ppi, v.TakeWithData));
                    }

                    return results;
                })
                .Where(x => x != null);
#pragma warning restore IDE0305

        // The pressure list is replaced as a whole in one edit, so entries always refer to the
        // currently loaded take.
        _pressurePadDevicesEntry = ObservableChangeSet.Create<DeviceEntry<PressurePadIdentifier>>(list =>
            pressurePadsInTakeObs.Subscribe(v =>
            {
                list.Edit(l =>
                {
                    l.Clear();
                    l.AddRange(v);
                });
            })).AddKey(v => v.ID).AsObservableCache();

        _pressurePadDevices = _pressurePadDevicesEntry.Connect().Transform(v => v.ID)
            .RemoveKey().AsObservableList();

        // Built from a video-file take directly, or from the videos listed inside an imported
        // take's archive.
        var videoDevices = e
            .Select(v =>
            {
                var items = new List<VideoSourceIdentifier>();
                if(v.TestTakeInfo == null)
                    return items;

                if (ProductGlobals.SupportedImportFileTypesVideo.SelectMany(a => a.Extensions).Any(x =>
                        v.TestTakeInfo.TakeFilepath.FullName.EndsWith(x,
                            StringComparison.Ordinal)))
                {
                    // A standalone video file becomes one source with the fixed angle "Freehand".
                    items.Add(new VideoSourceIdentifierTake(v.TestTakeInfo.TakeFilepath.FullName, "Freehand"));
                }
                else
                {
                    // An archive that failed to import has no video list, so it yields no sources.
                    if (v.TakeWithData == null) 
                        return items;

                    // Each archived entry whose name ends with a take video's file name is
                    // extracted to a folder for this archive under the temp folder. For N entries
                    // and M videos this is N×M name checks.
                    using var archive = ZipFile.OpenRead(v.TestTakeInfo.TakeFilepath.FullName);
                    // The folder name is the hex SHA-256 of the archive's full path. The same
                    // archive therefore maps to the same 64-character folder on every load.
                    var takeTempDir = Directory.CreateDirectory(Path.Combine(applicationPaths.TempDir.FullName,
                        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(v.TestTakeInfo.TakeFilepath.FullName)))));
                    foreach (var entry in archive.Entries)
                    {
                        foreach (var video in v.TakeWithData.Entity.Data.Videos)
                        {
                            // The destination keeps only the video's file name, so any directory
                            // in VideoFilePathAbsolute is dropped.
                            var dstFilePath = Path.Combine(takeTempDir.FullName,
                                new FileInfo(video.VideoFilePathAbsolute).Name);

                            if (!entry.FullName.EndsWith(new FileInfo(video.VideoFilePathAbsolute).Name,
                                StringComparison.Ordinal)) continue;

                            // An existing file of the same name in this archive's folder is reused,
                            // not overwritten. Each archive has its own folder, so takes whose
                            // videos share a file name do not collide.
                            if (!File.Exists(dstFilePath))
                                entry.ExtractToFile(dstFilePath);

                            // A video with an empty angle is listed as "Unknown". This matters
                            // because the angle becomes part of the identifier string.
                            var angle = !video.Angle.IsEmpty() ? video.Angle : "Unknown";
                            items.Add(new VideoSourceIdentifierTake(dstFilePath, angle));
                        }
                    }
                }

                return items;
            });

        // Replaces the whole video list on each selection in one edit, like the device caches.
        _videoDevices = ObservableChangeSet.Create<VideoSourceIdentifier>(list =>
            videoDevices.Subscribe(v =>
            {
                list.Edit(l =>
                {
                    l.Clear();
                    l.AddRange(v);
                });
            })).AsObservableList();
    }

    /// <inheritdoc />
    public TestTakeInfo SelectedTake
    {
        get { return _selectedTake; }
        set
        {
            // Raising the change here is what starts the load pipeline in the constructor.
            this.RaiseAndSetIfChanged(ref _selectedTake, value);

            // The selected take's position in Takes is saved to the debug settings as
            // TestDeviceTakeIndex. The save runs after every assignment, even when the value has
            // not changed.
            var index = _takes.Items.IndexOf(value);
            _debugSettings.UpdateAndSaveIfNeeded(v => v.TestDeviceTakeIndex, index);
        }
    }

    /// <inheritdoc />
    public IObservableList<TestTakeInfo> Takes => _takes;

    /// <summary>
    /// Explicit interface members keep pressure, force and video Devices apart, because they share
    /// a name but differ in element type.
    /// </summary>
    IObservableList<PressurePadIdentifier>
        IHardwareSystemConnectivityService<PressurePadDeviceType, PressurePadIdentifier, PressurePadAddress
        >.Devices => _pressurePadDevices;

    /// <inheritdoc />
    public VideoSourceAddress? TryGetAddress(VideoSourceIdentifier identifier)
    {
        // File-based video sources have no address, so this always returns null.
        return null;
    }

    IObservableList<ForcePlateIdentifier>
        IHardwareSystemConnectivityService<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress
        >.Devices => _forcePlateDevices;

    /// <inheritdoc />
    public IObservableList<VideoSourceIdentifier> Devices => _videoDevices;

    /// <summary>
    /// Pressure and force report every value of their device-type enums. Video reports only File.
    /// </summary>
    PressurePadDeviceType[] IHardwareSystemConnectivityService<PressurePadDeviceType, PressurePadIdentifier,
        PressurePadAddress>.Types => EnumExtensions.GetValues<PressurePadDeviceType>().ToArray();

    ForcePlateDeviceType[] IHardwareSystemConnectivityService<ForcePlateDeviceType, ForcePlateIdentifier,
        ForcePlateAddress>.Types => EnumExtensions.GetValues<ForcePlateDeviceType>().ToArray();

    /// <inheritdoc />
    public VideoSourceTypeEnum[] Types { get; } = [VideoSourceTypeEnum.File];

    /// <inheritdoc />
    public IPressurePadStreamer TryCreateStreamer(PressurePadIdentifier identifier)
    {
        // Only identifiers built by this class carry a take and a data index. Any other identifier
        // returns null.
        if (identifier is not PressurePadIdentifierTake padIdentifierTake)
            return null;

        var testTakeInfo = padIdentifierTake.Take;
        var idx = padIdentifierTake.DataIndex;

        // The driver may be created here on the first request for this take. Later streamers for
        // the same take share it.
        var driver = GetCachedTakePlaybackDriver(testTakeInfo);
        // DataIndex indexes the driver's own loaded pressure list, which is separate from the list
        // the identifier was built from.
        var data = driver.Take.DataFromFiles.PressureDataList[idx];

        Log.Collect.Debug($"Creating streamer for test take ({testTakeInfo.Name}) with path ({testTakeInfo.TakeFilepath}) for data index {idx}");

        // The null-conditional passes null data to the streamer when the indexed entry is null.
        return new PressurePadStreamerTakeDriven(_clockFactory, driver, data?.Data);
    }

    /// <inheritdoc />
    public IForcePlateStreamer TryCreateStreamer(ForcePlateIdentifier identifier)
    {
        // Mirrors the pressure overload, using the force data list and a force plate streamer.
        if (identifier is not ForcePlateIdentifierTake fpIdentifierTake)
            return null;

        var testTakeInfo = fpIdentifierTake.Take;
        var dataIndex = fpIdentifierTake.DataIndex;

        var driver = GetCachedTakePlaybackDriver(testTakeInfo);
        var data = driver.Take.DataFromFiles.ForceDataList[dataIndex];

        Log.Collect.Debug($"Creating streamer for test take ({testTakeInfo.Name}) with path ({testTakeInfo.TakeFilepath}) for data index {dataIndex}");

        return new ForcePlateStreamerTakeDriven(_clockFactory, driver, data?.Data);
    }

    /// <inheritdoc cref="IDisposable.Dispose"/>
    public void Dispose()
    {
        // A second call does nothing. Because the flag is set in finally, a Dispose that throws
        // part way is not retried.
        if (_isDisposed)
            return;

        try
        {
            // Subscriptions go first, then the injected clock factory. Each derived list is
            // disposed before the cache it reads from.
            _subs.Dispose();

            _clockFactory.Dispose();

            _forcePlateDevices.Dispose();
            _forcePlateDevicesEntry.Dispose();

            _pressurePadDevices.Dispose();
            _pressurePadDevicesEntry.Dispose();

            _videoDevices.Dispose();

            _takes.Dispose();

            // Drivers are disposed last and the map is emptied, so no driver outlives the service.
            foreach (var kvp in _takeInfoToDriver)
                kvp.Value.Dispose();

            _takeInfoToDriver.Clear();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <inheritdoc />
    public PressurePadAddress? TryGetAddress(PressurePadIdentifier identifier)
    {
        // Non-take identifiers and identifiers missing from the current cache both return null.
        if (identifier is not PressurePadIdentifierTake)
            return null;

        var result = _pressurePadDevicesEntry.Lookup(identifier);
        if (!result.HasValue)
            return null;

        // Combines the loaded take's Id with the device identifier. For example, take Id 7 and
        // identifier "FP1" give the address "7-FP1".
        return new PressurePadAddress($"{result.Value.Take.Id}-{identifier.Identifier}",
                identifier.Type);
    }

    /// <inheritdoc />
    public ForcePlateAddress? TryGetAddress(ForcePlateIdentifier identifier)
    {
        // Same lookup and address format as the pressure overload, using the force plate cache.
        if (identifier is not ForcePlateIdentifierTake)
            return null;

        var result = _forcePlateDevicesEntry.Lookup(identifier);
        if (!result.HasValue)
            return null;

        return new ForcePlateAddress($"{result.Value.Take.Id}-{identifier.Identifier}",
                identifier.Type);
    }

    /// <inheritdoc />
    public void FindAndSelectMatchingTake(int motionPlateVersion, TestTakeSwingType takeSwingType)
    {
        // Matches on both the override sensor plate version and the swing type. A negative index
        // means no take matched; that case is logged and the selection is left as it was.
        var foundTakeIndex = _takes.Items.LastIndexBy(t =>
            t.OverrideSensorPlateVersion == motionPlateVersion && t.TakeSwingType == takeSwingType);

        if (foundTakeIndex < 0)
        {
            Log.Collect.Warn($"Could not find take with MP({motionPlateVersion}) and swing type ({takeSwingType}).");
            return;
        }

        SetTake(foundTakeIndex);
    }

    /// <inheritdoc />
    public void SetTake(int index)
    {
        // An out-of-range index is ignored silently. Items is copied to an array here and again on
        // the next line.
        if (index < 0 || index >= _takes.Items.ToArray().Length)
            return;

        var testTakeInfo = _takes.Items.ToArray()[index];

        if (Equals(testTakeInfo, null))
            return;

        Log.Collect.Debug($"Setting test take ({testTakeInfo.Name}) with path ({testTakeInfo.TakeFilepath}).");
        // Going through the property raises the change and saves the index, which starts loading
        // the take.
        SelectedTake = testTakeInfo;
    }

    /// <summary>
    /// These fields are used when building playback drivers. The layout settings are used only by
    /// AutoConfigureFromTake.
    /// </summary>
    private readonly IFileStorageService _fileStorageService;
    private readonly ITakeDataFilesService _takeDataFilesService;
    private readonly HardwareSettings _hardwareSettings;
    private readonly DeviceLayoutSettings _deviceLayoutSettings;

    private TakePlaybackDriver GetCachedTakePlaybackDriver(TestTakeInfo take)
    {
        // Architectural decision:
        // Create a single TakePlaybackDriver for this take so that it can
        // be shared across all the hardware streamers. Otherwise, creating
        // individual drivers for each request would cause it to attempt to open
        // the same file multiple times, which could result in out-of-memory errors.

        if (!_takeInfoToDriver.TryGetValue(take, out var existing))
        {
            // The driver gets the take's path and override version and loads the file itself,
            // separately from the importer in the constructor.
            existing = new TakePlaybackDriver(_hardwareSettings, take.TakeFilepath, _fileDeleteHelper, _fileStorageService,
                _takeDataFilesService, take.OverrideSensorPlateVersion);
            // TryGetValue followed by this assignment is two separate steps on the concurrent
            // dictionary.
            _takeInfoToDriver[take] = existing;
        }

        return existing;
    }

    /// <inheritdoc />
    public void AddTakes(IEnumerable<TestTakeInfo> take)
    {
        // Adding takes does not change the selection or persist anything.
        _takes.AddRange(take);
    }

    /// <inheritdoc />
    public void AddTake(TestTakeInfo take)
    {
        _takes.Add(take);
    }

    /// <inheritdoc />
    public IVideoSourceStreamer TryCreateStreamer(VideoSourceIdentifier identifier)
    {
        // Builds a file-camera streamer for any identifier, without checking its type, using the
        // shared clock and timer factories and a placeholder initializer.
        return new VideoStreamerFileCam(identifier, _clockFactory, _timerFactory,
            new HardwareSystemTakes.DummyInitializer(), _schedulers);
    }

    /// <summary>
    /// Used by the video streamers. _videoDevices is filled by the constructor's video projection.
    /// </summary>
    private readonly ISchedulers _schedulers;
    private readonly IObservableList<VideoSourceIdentifier> _videoDevices;

    /// <inheritdoc />
    public VideoSource CreateVideoSource(VideoSourceIdentifier identifier)
    {
        // Non-file sources return null.
        if (identifier.Type != VideoSourceTypeEnum.File)
            return null;

        // Reverses the "path#angle" format of VideoSourceIdentifierTake. For example,
        // "C:\t\a.mp4#Face" gives the path "C:\t\a.mp4" and the angle "Face". A path that itself
        // contains '#' splits into more than two parts, so it returns null.
        var content = identifier.Identifier.Split("#", StringSplitOptions.None);
        if (content.Length != 2)
            return null;

        var filePath = content[0];
        var angle = content[1];

        return new VideoSourceFile(new FileInfo(filePath))
        {
            Angle = angle
        };
    }

    /// <inheritdoc />
    public Task UpdateVideoSourceAsync(VideoSource videoSource, bool deepUpdate)
    {
        // Only the processing transforms are refreshed. deepUpdate makes no difference here, and
        // the task is already complete on return.
        videoSource.UpdateProcessingTransforms();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Makes the take's device layout active. If the layout is not already in settings, it is built
    /// from the sensor plate version first. Every path that stops early logs why.
    /// </summary>
    private void AutoConfigureFromTake(ITakeWithData takeWithData)
    {
        var sensorPlateData = takeWithData.Entity.Data.SensorPlate;
        var takeDeviceLayoutId = sensorPlateData?.DeviceLayoutId;

        // A missing or empty layout id means there is nothing to match, so the settings are left
        // unchanged.
        if (takeDeviceLayoutId is null || takeDeviceLayoutId == Guid.Empty)
        {
            Log.Collect.Info("CLI take-driven: Take has no DeviceLayoutId, skipping layout auto-configuration");
            return;
        }

        // Found the layout in settings - just activate it
        var existingLayout = _deviceLayoutSettings.Layouts
            .FirstOrDefault(l => l.DeviceLayoutId == takeDeviceLayoutId.Value);

        if (existingLayout != null)
        {
            // Activating an existing layout only changes the active id and saves. No layout is
            // added.
            _deviceLayoutSettings.ActiveLayoutId = takeDeviceLayoutId.Value;
            _deviceLayoutSettings.Save();
            Log.Collect.Info(
                $"CLI take-driven: Activated existing layout '{existingLayout.Name}' (ID: {takeDeviceLayoutId.Value})");
            return;
        }

        // Layout not in settings - need to create it from sensor plate version info
        var sensorPlateVersion =
            SensorPlateVersions.TryGetFromVersionNumber(sensorPlateData.Version);
        
        // Unknown versions cannot supply layout definitions, so the method stops without changing
        // the settings.
        if (sensorPlateVersion == null)
        {
            Log.Collect.Warn(
                $"CLI take-driven: Unknown sensor plate version {sensorPlateData.Version}, cannot auto-configure layout");
            return;
        }

        if (sensorPlateVersion is ISensorPlateWithLayout versionWithLayout)
        {
            var takeLayout = versionWithLayout.LayoutDeviceIds
                .FirstOrDefault(l => l.ID == takeDeviceLayoutId.Value);

            // The take's layout id must match one of the version's layout ids before a new setting
            // is created.
            if (takeLayout != default)
            {
                // A missing gap is treated as 0 cm. The new setting takes the sport from the take
                // and the name from the matched version layout.
                var layoutSetting = DeviceLayoutSettingFactory.Create(
                    sensorPlateVersion,
                    takeWithData.Entity.SportID,
                    Length.FromCentimeters(sensorPlateData.Gap ?? 0),
                    takeLayout.Name);

                // The setting is added, made active and saved in that order, so the saved settings
                // already contain the active layout.
                _deviceLayoutSettings.Layouts.Add(layoutSetting);
                _deviceLayoutSettings.ActiveLayoutId = layoutSetting.DeviceLayoutId;
                _deviceLayoutSettings.Save();

                Log.Collect.Info(
                    $"CLI take-driven: Created and activated new layout '{layoutSetting.Name}' from take (Gap: {sensorPlateData.Gap}cm)");
            }
            else
            {
                Log.Collect.Warn(
                    $"CLI take-driven: Take's DeviceLayoutId {takeDeviceLayoutId.Value} not found in sensor plate version layouts");
            }
        }
        else
        {
            Log.Collect.Info(
                $"CLI take-driven: Sensor plate version {sensorPlateVersion.Name} doesn't support layouts");
        }
    }

    /// <summary>
    /// The take and DataIndex let TryCreateStreamer go from a device identifier back to its take
    /// data. Device identity comes from the recorded device id passed to the base class.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{Type} {Identifier}")]
    internal sealed class ForcePlateIdentifierTake(
        ForceDataWithId forceDataWithId,
        TestTakeInfo testTakeInfo,
        int index)
        : ForcePlateIdentifier(forceDataWithId.DeviceId.Identifier, forceDataWithId.DeviceId.Type)
    {
        public TestTakeInfo Take { get; } = testTakeInfo;

        public int DataIndex { get; } = index;
    }

    /// <summary>
    /// Pressure counterpart of ForcePlateIdentifierTake, carrying the take and the index into the
    /// pressure data list.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{Type} {Identifier}")]
    private sealed class PressurePadIdentifierTake(
        PressureDataWithPlateId pressureDataWithPlateId,
        TestTakeInfo testTakeInfo,
        int index)
        : PressurePadIdentifier(pressureDataWithPlateId.DeviceId.Identifier, pressureDataWithPlateId.DeviceId.Type)
    {
        public TestTakeInfo Take { get; } = testTakeInfo;

        public int DataIndex { get; } = index;
    }

    /// <summary>
    /// Packs the extracted file path and the angle into one "path#angle" identifier string, which
    /// CreateVideoSource splits apart again.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{Type} {Identifier}")]
    private sealed class VideoSourceIdentifierTake(string dstFilePath, string angle)
        : VideoSourceIdentifier($"{dstFilePath}#{angle}", VideoSourceTypeEnum.File);

    /// <summary>
    /// One selection's result. The default value, with both fields null, stands for nothing loaded.
    /// </summary>
    private readonly struct LoadedTake(
        TestTakeInfo testTakeInfo,
        ITakeWithData takeWithData)
    {
        public TestTakeInfo TestTakeInfo { get; } = testTakeInfo;
        public ITakeWithData TakeWithData { get; } = takeWithData;
    }

    /// <summary>
    /// Equality and hashing use only the identifier, so entries from different loads of the same
    /// device compare equal.
    /// </summary>
    private readonly struct DeviceEntry<T>(T id, ITakeWithData take) : IEquatable<DeviceEntry<T>>
    {
        /// <summary>
        /// The identifier is the cache key, set by AddKey in the constructor.
        /// </summary>
        public T ID { get; } = id;
        /// <summary>
        /// The loaded take this device came from. TryGetAddress reads its Id.
        /// </summary>
        public ITakeWithData Take { get; } = take;

        public bool Equals(DeviceEntry<T> other) => EqualityComparer<T>.Default.Equals(ID, other.ID);

        public override bool Equals(object obj)
        {
            // Null or any object that is not a DeviceEntry of the same T is never equal.
            if (obj is null)
                return false;
            return obj is DeviceEntry<T> other && Equals(other);
        }

        public override int GetHashCode() => EqualityComparer<T>.Default.GetHashCode(ID);

        /// <summary>
        /// The operators forward to Equals, so they also compare only the identifiers.
        /// </summary>
        public static bool operator ==(DeviceEntry<T> left, DeviceEntry<T> right) => left.Equals(right);
        public static bool operator !=(DeviceEntry<T> left, DeviceEntry<T> right) => !left.Equals(right);
    }
}
