/*
 * Keeps a reactive list of video sources in step with the devices the connectivity model reports,
 * merging them with the sources stored in capture settings. Each change in the set of available
 * devices, or in the product's camera count, runs UpdateVideoSourcesAsync, one run at a time. That
 * method sets the connection, availability, licensing and enable flags, saves newly found sources
 * and applies a diff to the list. A second pipeline watches how many sources are available,
 * connected and enabled, and runs UpdateListStateAsync, which caps enabled cameras at the allowed
 * number and sets CanBeEnabled. Dispose and both update methods share one async lock and a
 * disposed flag, so no update runs on disposed state.
 */
using DynamicData;
using DynamicData.Binding;
using MelraLin.Collect.Core.Video;
using MelraLin.Collect.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Video;
using Nito.AsyncEx;
using TelnoRen.Model.Collect.Video;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.Licensing;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

namespace TelnoRen.Model.Collect.Video;

public sealed class VideoSourceManagementService : IDisposable
{
    #region Members

    private readonly DebugSettings _debugSettings;
    /// <summary>
    /// Starts as every VideoSourceTypeEnum value. The constructor removes the high-speed types when
    /// a license service is given that lacks high-speed support and is not a MicroClub license.
    /// UpdateVideoSourcesAsync uses this list to set IsLicensed.
    /// </summary>
    private readonly List<VideoSourceTypeEnum> _licenseAllowsCameraTypes;
    private readonly ILicensedProductModel? _productModel;
    private readonly VideoCaptureSettings _videoCaptureSettings;
    private readonly IVideoDeviceConnectivityModel _videoDeviceConnectivityModel;
    private bool _isDisposed;
    /// <summary>
    /// Holds the pipeline that recomputes enable limits; it is disposed together with the other
    /// subscription in Dispose.
    /// </summary>
    private readonly DisposableGroup _subscriptions = new([]);
    private readonly IDisposable _updateSubscription;
    /// <summary>
    /// Serializes Dispose, UpdateVideoSourcesAsync and UpdateListStateAsync. A Nito AsyncLock is
    /// not reentrant, so a method holding it must release it before calling another method that
    /// takes it.
    /// </summary>
    private readonly AsyncLock _syncRoot = new();
    /// <summary>
    /// Backing list of every known source: the ones from settings plus ones created this session.
    /// UpdateVideoSourcesAsync replaces its contents by diff.
    /// </summary>
    private readonly SourceList<VideoSource> _videoSources;

    #endregion

    public VideoSourceManagementService(VideoCaptureSettings videoCaptureSettings, IVideoDeviceConnectivityModel videoDeviceConnectivityModel, ISchedulers schedulers, DebugSettings debugSettings, ILicensedProductModel? productModel = null, TelnoRen.Licensing.ILicenseService? licenseService = null)
    {
        ArgumentNullException.ThrowIfNull(videoCaptureSettings);
        ArgumentNullException.ThrowIfNull(debugSettings);
        _debugSettings = debugSettings;
        _productModel = productModel;
        _videoCaptureSettings = videoCaptureSettings ?? throw new ArgumentNullException(nameof(videoCaptureSettings));
        _videoDeviceConnectivityModel = videoDeviceConnectivityModel ?? throw new ArgumentNullException(nameof(videoDeviceConnectivityModel));
        _licenseAllowsCameraTypes = EnumExtensions.GetValues<VideoSourceTypeEnum>().ToList();

        // A null license service leaves every camera type allowed.
        if (licenseService is not null && !licenseService.LicenseInformation.AddonFunctions.HighSpeedSupport && licenseService.LicenseInformation.Type != TelnoRen.Licensing.Core.MotionCatalystLicense.LicenseType.MicroClub)
        {
            foreach (VideoSourceTypeEnum licenseType in VideoSourceTypeExtensions.HighSpeedTypes)
            {
                _licenseAllowsCameraTypes.Remove(licenseType);
            }
        }

        _videoSources = new SourceList<VideoSource>();

        // Each AutoRefresh re-runs the following filter when an item raises a property change.
        // Without it, flipping IsAvailable, IsConnected or IsEnabled on an existing item would not
        // move it in or out of this view. Only this view's count is used below.
        IObservableList<VideoSource> results = _videoSources.Connect()
            .AutoRefresh()
            .Filter(v => v.IsAvailable)
            .AutoRefresh()
            .Filter(v => v.IsConnected)
            .AutoRefresh()
            .Filter(v => v.IsEnabled)
            .AsObservableList();

        IObservable<IReadOnlyCollection<VideoSourceIdentifier>> availableDevices = videoDeviceConnectivityModel.AvailableDevices.Connect().ToCollection();

        // Null when no product model is given; CombineLatest then pairs with a single 0 so device
        // changes still flow.
        var featureRequestObs = _productModel?.Features.Hardware.NumberOfVideoCameras;

        // CombineLatest reruns the update when the allowed camera count changes, but only the
        // device collection is passed on. Defer plus Concat starts each update only after the
        // previous one has finished, so updates run in arrival order and never overlap.
        _updateSubscription = availableDevices.CombineLatest(featureRequestObs ?? Observable.Return(0), (devices, _) => devices)
            .ObserveOn(schedulers.Default)
            .Select(v => Observable.Defer(() => UpdateVideoSourcesAsync(v).ToObservable())).Concat()
        .SubCatchLog()
        ;

        // StartWith pushes the current count at once, so limits are applied at construction rather
        // than only after the first change.
        _subscriptions.Add(results.CountChanged.StartWith(results.Count)
            .ObserveOn(schedulers.Default)
            .Select(_ => Observable.Defer(() => UpdateListStateAsync().ToObservable())).Concat()
        .SubCatchLog());
    }

    public IObservableList<VideoSource> VideoSources => _videoSources;
    public IObservableList<VideoError> Errors => _videoDeviceConnectivityModel.Errors;
    public IObservableList<VideoError> Warnings => _videoDeviceConnectivityModel.Warnings;

    public void Dispose()
    {
        // Takes the lock synchronously, so Dispose waits for a running update to let go of it.
        // Updates that start later see _isDisposed and return.
        using var lck = _syncRoot.Lock();
        if (_isDisposed)
        {
            return;
        }
        try
        {
            _subscriptions.Dispose();
            _updateSubscription.Dispose();
            _videoSources.Dispose();
        }
        finally
        {
            // Set in finally so that later calls return early even if disposing a member throws.
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Adds each source not already found in settings (by VideoSource equality) to the settings
    /// collection for its type. It saves only if at least one was added; for example, 4 sources
    /// with 1 new give counter 1 and one Save. A type with no case throws before Save.
    /// </summary>
    private void UpdateSettings(List<VideoSource> allVideoSource)
    {
        int counter = 0;
        var allCached = _videoCaptureSettings.AllVideoSources().ToList();
        foreach (VideoSource vs in allVideoSource)
        {
            if(!allCached.Contains(vs))
            {
                switch (vs.Type)
                {
                    case VideoSourceTypeEnum.DirectShow:
                    case VideoSourceTypeEnum.DirectShowExt:
                    case VideoSourceTypeEnum.DirectShowHighSpeed:
                        _videoCaptureSettings.VideoSourcesDirectShow.Add((VideoSourceDirectShow)vs);
                        break;
                    case VideoSourceTypeEnum.PGrIEEE1394:
                        _videoCaptureSettings.VideoSourcesProsilicaGigE.Add((VideoSourceProsilicaGigE)vs);
                        break;
                    case VideoSourceTypeEnum.PointGrey:
                        _videoCaptureSettings.VideoSourcesPointGrey.Add((VideoSourcePointGrey)vs);
                        break;
                    case VideoSourceTypeEnum.UEye:
                        _videoCaptureSettings.VideoSourcesUEye.Add((VideoSourceUEye)vs);
                        break;
                    case VideoSourceTypeEnum.Ximea:
                        _videoCaptureSettings.VideoSourcesXimea.Add((VideoSourceXimea)vs);
                        break;
                    case VideoSourceTypeEnum.Halcon:
                        _videoCaptureSettings.VideoSourcesHalcon.Add((VideoSourceHalcon)vs);
                        break;
                    case VideoSourceTypeEnum.DebugCam:
                        _videoCaptureSettings.VideoSourcesDebugCam.Add((VideoSourceDebugCam)vs);
                        break;
                    case VideoSourceTypeEnum.File:
                        _videoCaptureSettings.VideoSourcesFile.Add((VideoSourceFile)vs);
                        break;
                    case VideoSourceTypeEnum.Spinnaker:
                        _videoCaptureSettings.VideoSourcesSpinnaker.Add((VideoSourceSpinnaker)vs);
                        break;
                    case VideoSourceTypeEnum.MVS:
                        _videoCaptureSettings.VideoSourcesMVS.Add((VideoSourceMVS)vs);
                        break;
                    case VideoSourceTypeEnum.MobileCamera:
                        _videoCaptureSettings.VideoSourcesMobileCamera.Add((VideoSourceMobileCamera)vs);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                ++counter;
            }
        }
        if (counter > 0)
        {
            _videoCaptureSettings.Save();
        }
    }

    /// <summary>
    /// Returns null after logging when creation throws, so one bad device does not stop the others;
    /// the caller drops the nulls.
    /// </summary>
    private VideoSource? TryCreateVideoSource(VideoSourceIdentifier id)
    {
        try
        {
            return _videoDeviceConnectivityModel.CreateVideoSource(id);
        }
        catch (Exception e)
        {
            Log.Video.Error(e, $"Failed to create video source for {id}");
            return null;
        }
    }

    /// <summary>
    /// Works under the lock: it matches connected identifiers against settings, refreshes matched
    /// sources, marks the rest disconnected, creates new ones, then sets availability, licensing
    /// and enable flags and diffs the list. The limit check runs after the lock is released.
    /// </summary>
    private async Task UpdateVideoSourcesAsync(IReadOnlyCollection<VideoSourceIdentifier> connected)
    {
        using (var lck = await _syncRoot.LockAsync())
        {
            if (_isDisposed)
            {
                return;
            }
            IEnumerable<VideoSource> allFromSettings = _videoCaptureSettings.AllVideoSources();
            // ToDictionary throws ArgumentException if two settings sources map to the same
            // identifier.
            Dictionary<VideoSourceIdentifier, VideoSource> settingsIdentifiers = allFromSettings.ToDictionary(VideoSource.ToIdentifier);
            // Snapshots the input so the many set operations below all see the same items.
            connected = connected.ToList();
            // file devices
            var settingsFileIdentifiers = settingsIdentifiers.Where(kvp => kvp.Key.Type == VideoSourceTypeEnum.File)
                .ToDictionary(kvp =>
                {
                    // fixup/migrate for settings that we can't match when base file is not a clip
                    return new VideoSourceIdentifier(kvp.Value.Identifier, kvp.Value.Type);
                }, kvp => kvp.Value);
            // Maps each connected file identifier to its base path, the text before the first '#';
            // "clip.avi#3" gives "clip.avi". Split always returns at least one element. When
            // several clips share a base path, only the first is kept.
            var matchFileBasePaths = connected.Where(id => id.Type == VideoSourceTypeEnum.File).Select(id =>
            {
                var parts = id.Identifier.Split('#'); //Clip file paths include clip id?
                return (new VideoSourceIdentifier(parts.Length >= 1 ? parts[0] : id.Identifier, id.Type), id);
            }).GroupBy(x => x.Item1).Select(g => (g.Key, g.First().Item2)).ToDictionary(x => x.Key, x => x.Item2);
            // Settings file sources whose identifier equals the base path of a connected file.
            // These count as connected even though their full identifiers differ.
            var matchFileBasePathsIntersecting = settingsFileIdentifiers.Keys.Intersect(matchFileBasePaths.Keys).Select(baseId => settingsFileIdentifiers[baseId]).ToList();

            // Exact matches first; the loop below adds the base-path matches without duplicates.
            var intersected = settingsIdentifiers.Keys.Intersect(connected).ToList();
            foreach (var videoSource in matchFileBasePathsIntersecting)
            {
                var identifier = VideoSource.ToIdentifier(videoSource);
                if(!intersected.Contains(identifier))
                    intersected.Add(identifier);
            }
            // Each matched source is refreshed through the connectivity model; on success it is
            // marked connected, and on failure the error is logged and it is marked disconnected.
            foreach (VideoSourceIdentifier identifier in intersected)
            {
                var vs = settingsIdentifiers[identifier];
                try
                {
                    await _videoDeviceConnectivityModel.UpdateVideoSourceAsync(vs);
                }
                catch (Exception e)
                {
                    Log.Video.Error(e, $"Failed to update {vs}");
                    vs.IsConnected = false;
                    continue;
                }
                vs.IsConnected = true;
            }

            // Settings sources that are neither connected nor matched.
            List<VideoSourceIdentifier> disconnectedIds = settingsIdentifiers.Keys.Except(connected).Except(intersected).ToList();

            // File sources from settings whose base path has no connected file are also counted as
            // disconnected, skipping any already listed.
            var remainingFileMatches = settingsFileIdentifiers.Keys.Except(matchFileBasePaths.Keys).Select(baseId => settingsFileIdentifiers[baseId]).ToList();
            // Base paths that already have a settings file source; the discovery filter below uses
            // this to skip them.
            var newFileBasePaths = matchFileBasePaths.Keys.Intersect(settingsFileIdentifiers.Keys).ToHashSet();
            disconnectedIds.AddRange(remainingFileMatches.Select(VideoSource.ToIdentifier).Where(id => !disconnectedIds.Contains(id)));

            foreach (VideoSourceIdentifier disconnectedId in disconnectedIds)
            {
                settingsIdentifiers[disconnectedId].IsConnected = false;
            }

            // discover new sources to add
            var discovered = connected.Except(settingsIdentifiers.Keys).Where(id =>
            {
                if (id.Type != VideoSourceTypeEnum.File)
                {
                    return true;
                }
                var parts = id.Identifier.Split('#'); //Clip file paths include clip id?
                var idKey = new VideoSourceIdentifier(parts.Length >= 1 ? parts[0] : id.Identifier, id.Type);
                return !newFileBasePaths.Contains(idKey);
            });
            var newVideoSources = discovered.Select(TryCreateVideoSource).Where(v => v != null).ToList();
            // New sources start as connected and lose the flag only if the update throws.
            foreach (VideoSource vs in newVideoSources)
            {
                vs.IsConnected = true;
                try
                {
                    await _videoDeviceConnectivityModel.UpdateVideoSourceAsync(vs);
                }
                catch (Exception e)
                {
                    Log.Video.Error(e, $"Failed to update {vs}");
                    vs.IsConnected = false;
                }
            }

            List<VideoSource> all = new List<VideoSource>();
            all.AddRange(settingsIdentifiers.Values);
            all.AddRange(newVideoSources);

            // Availability is checked per source type; an unavailable source is also disabled.
            foreach (VideoSource videoSource in all)
            {
                videoSource.IsAvailable = _videoDeviceConnectivityModel.CheckIsAvailable(videoSource.Type);
                if (!videoSource.IsAvailable)
                {
                    videoSource.IsEnabled = false;
                }
            }

            // Save any new devices we find
            UpdateSettings(all);

            // After saving known settings, update licensing and finalize state.
            foreach (VideoSource vs in all)
            {
                // A type missing from the license list forces IsEnabled off. This runs after
                // UpdateSettings, so licensing is applied last over what was saved.
                vs.IsLicensed = _licenseAllowsCameraTypes.Contains(vs.Type);
                if (!vs.IsLicensed)
                {
                    vs.IsEnabled = false;
                }
            }

            // CLI take-driven mode: disable all real cameras, enable virtual camera
            var cliTakeDrivenPath = _debugSettings.TakeDrivenCliFilePath;
            Log.Video.Debug($"CLI take-driven check: path='{cliTakeDrivenPath ?? "(null)"}', all.Count={all.Count}, FileCount={all.Count(v => v.Type == VideoSourceTypeEnum.File)}");
            // Any non-empty take-driven path turns this on. File sources are enabled only if
            // available and licensed, and every other source that is enabled is disabled.
            if (!string.IsNullOrEmpty(cliTakeDrivenPath))
            {
                Log.Video.Info($"CLI take-driven mode active, processing {all.Count} cameras");
                foreach (var vs in all)
                {
                    if (vs.Type == VideoSourceTypeEnum.File)
                    {
                        // This is the created virtual camera
                        Log.Video.Debug($"CLI take-driven: File camera {vs.Identifier}: IsAvailable={vs.IsAvailable}, IsLicensed={vs.IsLicensed}");
                        if (vs.IsAvailable && vs.IsLicensed)
                        {
                            vs.IsEnabled = true;
                            Log.Video.Info($"CLI take-driven: Enabled virtual camera {vs.Identifier}");
                        }
                        else
                        {
                            Log.Video.Warn($"CLI take-driven: Cannot enable camera {vs.Identifier} - IsAvailable={vs.IsAvailable}, IsLicensed={vs.IsLicensed}");
                        }
                    }
                    else
                    {
                        // Disable real cameras
                        if (vs.IsEnabled)
                        {
                            vs.IsEnabled = false;
                            Log.Video.Info($"CLI take-driven: Disabled real camera {vs.Identifier} ({vs.Type})");
                        }
                    }
                }
            }

            // EditDiff turns the list into exactly these items, emitting only the adds and
            // removes. Flag changes on kept items reach the filtered view through AutoRefresh.
            _videoSources.EditDiff(all);
        }

        // Called outside the using block because the lock is not reentrant and this method takes
        // it again.
        await UpdateListStateAsync();
    }

    /// <summary>
    /// Enforces the allowed camera count. Below the limit, every licensed source may be enabled. At
    /// or above it, the last enabled connected sources are disabled until the count fits, and only
    /// the sources still enabled may stay enabled.
    /// </summary>
    private async Task UpdateListStateAsync()
    {
        using (await _syncRoot.LockAsync())
        {
            if (_isDisposed)
            {
                return;
            }

            int numEnabled = _videoSources.Items.Count(v => v.IsConnected && v.IsEnabled);
            int? productNumberOfCameras = _productModel?.Features.Hardware.NumberOfVideoCameras.Value;
            // With no product model the limit is 0, so every connected enabled source gets
            // disabled below.
            int numAllowed = productNumberOfCameras ?? 0;
            // Below the limit, CanBeEnabled follows IsLicensed for all sources, and the method
            // returns before the limiting steps.
            if (numEnabled < numAllowed)
            {
                foreach (var vs in _videoSources.Items.ToArray())
                {
                    vs.CanBeEnabled = vs.IsLicensed; // when we disable we take a while to disconnect so we consider it
                }

                return; // do this before the check so the UI can enable
            }

            if (numEnabled > numAllowed)
            {
                Log.Video.Info($@"Too many video sources enabled (for license), disabling some");
            }

            foreach (var vs in _videoSources.Items
                         .Where(a => a.IsConnected && a.IsEnabled)
                         .ToArray())
            {
                vs.CanBeEnabled = vs.IsLicensed;
            }

            // Max(0, n - numAllowed) > 0 holds exactly while n exceeds the limit. Each pass
            // disables the last enabled connected item in list order. With 3 enabled and 2
            // allowed, one pass disables the third and the loop ends at 2.
            while (Math.Max(0, _videoSources.Items.Count(a => a.IsEnabled && a.IsConnected) - numAllowed) > 0)
            {
                var toDisable = _videoSources.Items.LastOrDefault(a => a.IsEnabled && a.IsConnected);
                if (toDisable != null)
                {
                    toDisable.IsEnabled = false;  // this can set IsEnabled to false;
                }
            }

            // At the limit, CanBeEnabled equals IsEnabled. With 2 allowed and 2 enabled, only
            // those 2 keep CanBeEnabled and every other source loses it.
            foreach (var vs in _videoSources.Items.ToArray())
            {
                vs.CanBeEnabled = vs.IsEnabled; // we can't use vs.IsLicensed because not all licenses are the same
            }
        }
    }
}
