/*
 * Keeps a live list of video sources in step with the devices the connectivity model reports, the
 * saved capture settings, the camera types the license allows and the licensed camera count. Each
 * change to the device set or camera count is snapshotted and handed to UpdateVideoSourcesAsync,
 * one run at a time. That run marks sources as connected or not, creates sources for new devices,
 * saves newly seen ones to settings and pushes the result into the shared list. Changes in how
 * many sources are available, connected and enabled trigger UpdateListStateAsync, which enforces
 * the licensed camera count. Both updates and Dispose share one async lock and do nothing once
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using DynamicData;
using MelraLin.Collect.Core.Video;
using MelraLin.Collect.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Video.Core;
using MelraLin.Video.Common;
using MelraLin.Video.Filtering;
using Nito.AsyncEx;
using TelnoRen.Licensing;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.Utilities.ModelViewViewModel;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Video;
using System.Reactive.Concurrency;
namespace TelnoRen.Model.Collect.Video
{
    public sealed class VideoSourceManagementService : IDisposable
    {
        /// <summary>
        /// Starts as every VideoSourceTypeEnum value; the constructor may remove the high-speed
        /// types, and each update sets IsLicensed by checking membership here.
        /// </summary>
        private readonly List<VideoSourceTypeEnum> _licenseAllowsCameraTypes;
        private readonly ILicensedProductModel _productModel;
        private readonly VideoCaptureSettings _videoCaptureSettings;
        private readonly IVideoDeviceConnectivityModel _videoDeviceConnectivityModel;
        /// <summary>
        /// Serializes the two update methods and Dispose. AsyncLock is not reentrant, so a method
        /// holding it must not await another method that takes it.
        /// </summary>
        private readonly AsyncLock _syncRoot = new AsyncLock();

        private bool _isDisposed;
        /// <summary>
        /// Holds the subscription that re-checks list state when the filtered count changes.
        /// </summary>
        private readonly DisposableGroup _subscriptions = new DisposableGroup();
        private readonly IDisposable _updateSubscription;
        /// <summary>
        /// Holds every source, whether connected, available or enabled. The constructor builds a
        /// filtered view on top of it for counting.
        /// </summary>
        private readonly SourceList<VideoSource> _videoSources;

        public VideoSourceManagementService(
            VideoCaptureSettings videoCaptureSettings,
            IVideoDeviceConnectivityModel videoDeviceConnectivityModel, ISchedulers schedulers, 
            ILicensedProductModel productModel = null, ILicenseService licenseService = null)
        {
            if (videoCaptureSettings == null) throw new ArgumentNullException(nameof(videoCaptureSettings));
            _productModel = productModel;
            _videoCaptureSettings = videoCaptureSettings ??
                                    throw new ArgumentNullException(nameof(videoCaptureSettings));
            _videoDeviceConnectivityModel = videoDeviceConnectivityModel ??
                                            throw new ArgumentNullException(nameof(videoDeviceConnectivityModel));
            // Without a license service every type stays allowed. High-speed types are removed
            // only when the license lacks HighSpeedSupport and is not an Educational license.
            _licenseAllowsCameraTypes = EnumExtensions.GetValues<VideoSourceTypeEnum>().ToList();
            if (licenseService != null && !licenseService.LicenseInformation.AddonFunctions.HighSpeedSupport &&
                licenseService.LicenseInformation.Type != MotionCatalystLicense.LicenseType.Educational)
            {
                foreach (VideoSourceTypeEnum highSpeedType in VideoSourceTypeExtensions.HighSpeedTypes)
                {
                    _licenseAllowsCameraTypes.Remove(highSpeedType);
                }
            }

            _videoSources = new SourceList<VideoSource>();

            // AutoRefresh before each Filter re-evaluates a source when that property changes on
            // it. Without it, toggling IsEnabled on an existing item would not change the view's
            // count.
            IObservableList<VideoSource> filteredVideoSources = _videoSources.Connect()
                .AutoRefresh()
                .Filter(v => v.IsAvailable)
                .AutoRefresh()
                .Filter(v => v.IsConnected)
                .AutoRefresh()
                .Filter(v => v.IsEnabled)
                .AsObservableList();

            IObservable<IChangeSet<VideoSourceIdentifier>> videoSources =
                videoDeviceConnectivityModel.AvailableDevices.Connect();

            // Null when there is no product model; Observable.Return(0) then stands in so
            // CombineLatest still emits for device changes.
            IObservable<int> cameras = productModel?.Features.Hardware.NumberOfVideoCameras;
            // ToCollection turns each change set into a full snapshot of the current devices.
            // Defer postpones the async update until Concat subscribes to it, so updates run one
            // after another in arrival order instead of overlapping.
            _updateSubscription =
                Observable.Concat(
                        videoSources.CombineLatest(cameras ?? Observable.Return(0), (devices, _) => devices)
                            .ObserveOn(schedulers.Default).ToCollection().Select(v => Observable.Defer(() =>
                                UpdateVideoSourcesAsync(v).ToObservable())))
                    .SubCatchLog(Log.Video);

            // StartWith emits the current count so the license check also runs once at startup,
            // before any count change.
            _subscriptions.Add(
                Observable.Concat(
                        filteredVideoSources.CountChanged
                            .StartWith(filteredVideoSources.Count)
                            .ObserveOn(schedulers.Default).Select(_ => Observable.Defer(() =>
                                UpdateListStateAsync().ToObservable())))
                    .SubCatchLog(Log.Video));
        }
        public void Dispose()
        {
            // Taking the lock waits for any running update to finish before tearing down. The flag
            // makes a second Dispose a no-op.
            using (_syncRoot.Lock())
            {
                if (_isDisposed)
                    return;
                try
                {
                    _subscriptions.Dispose();
                    _updateSubscription.Dispose();
                    _videoSources.Dispose();
                }
                finally
                {
                    // Set in finally so a throw from one of the disposals still stops later
                    // updates from touching the disposed list.
                    _isDisposed = true;
                }
            }
        }

        /// <summary>
        /// Exposes the full, unfiltered list; consumers see disconnected and disabled sources too.
        /// </summary>
        public IObservableList<VideoSource> VideoSources => _videoSources;
        public IObservableList<VideoError> Errors => _videoDeviceConnectivityModel.Errors;
        public IObservableList<VideoError> Warnings => _videoDeviceConnectivityModel.Warnings;
        /// <summary>
        /// Appends each source that settings do not already contain to the settings list matching
        /// its type, casting it to that list's concrete class. It saves only when at least one
        /// source was added. A type not handled by the switch throws.
        /// </summary>
        private void UpdateSettings(IReadOnlyList<VideoSource> allVideoSource)
        {
            int count = 0;
            // Materialized once so each Contains check does not re-enumerate the settings.
            IReadOnlyList<VideoSource> settingsVideoSource = _videoCaptureSettings.AllVideoSources().ToList();
            foreach (VideoSource newSource in allVideoSource)
            {
                if (!settingsVideoSource.Contains(newSource))
                {
                    switch (newSource.Type)
                    {
                        case VideoSourceTypeEnum.IEEE1394:
                        case VideoSourceTypeEnum.USB:
                        case VideoSourceTypeEnum.Analog:
                            _videoCaptureSettings.VideoSourcesDirectShow.Add((VideoSourceDirectShow) newSource);
                            break;
                        case VideoSourceTypeEnum.ProsilicaGigE:
                            _videoCaptureSettings.VideoSourcesProsilicaGigE.Add((VideoSourceProsilicaGigE) newSource);
                            break;
                        case VideoSourceTypeEnum.PointGray:
                            _videoCaptureSettings.VideoSourcesPointGrey.Add((VideoSourcePointGrey) newSource);
                            break;
                        case VideoSourceTypeEnum.UEye:
                            _videoCaptureSettings.VideoSourcesUEye.Add((VideoSourceUEye) newSource);
                            break;
                        case VideoSourceTypeEnum.Ximea:
                            _videoCaptureSettings.VideoSourcesXimea.Add((VideoSourceXimea) newSource);
                            break;
                        case VideoSourceTypeEnum.Halcon:
                            _videoCaptureSettings.VideoSourcesHalcon.Add((VideoSourceHalcon) newSource);
                            break;
                        case VideoSourceTypeEnum.DebugCam:
                            _videoCaptureSettings.VideoSourcesDebugCam.Add((VideoSourceDebugCam) newSource);
                            break;
                        case VideoSourceTypeEnum.File:
                            _videoCaptureSettings.VideoSourcesFile.Add((VideoSourceFile) newSource);
                            break;
                        case VideoSourceTypeEnum.Spinnaker:
                            _videoCaptureSettings.VideoSourcesSpinnaker.Add((VideoSourceSpinnaker) newSource);
                            break;
                        case VideoSourceTypeEnum.MVS:
                            _videoCaptureSettings.VideoSourcesMVS.Add((VideoSourceMVS) newSource);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    ++count;
                }
            }

            if (count > 0)
                _videoCaptureSettings.Save();
        }
        private async Task UpdateVideoSourcesAsync(
            IReadOnlyCollection<VideoSourceIdentifier> checkedDevices)
        {
            using (await _syncRoot.LockAsync())
            {
                if (_isDisposed)
                    return;
                // Settings are the persistent record of known sources. ToDictionary throws if two
                // saved sources map to the same identifier.
                IEnumerable<VideoSource> sources =_videoCaptureSettings.AllVideoSources();
                Dictionary<VideoSourceIdentifier, VideoSource>
                    settingsIdentifiers = sources.ToDictionary(VideoSource.ToIdentifier);

                // Materialized because the set operations below enumerate it more than once.
                checkedDevices = checkedDevices.ToList();
                // Check settings identifiers that still exist
                foreach (VideoSourceIdentifier exists in settingsIdentifiers.Keys.Intersect(checkedDevices).ToArray())
                {
                    VideoSource vs = settingsIdentifiers[exists];
                    vs.IsConnected = true;
                    try
                    {
                        // A source whose refresh fails is logged and marked disconnected rather
                        // than aborting the whole update.
                        await _videoDeviceConnectivityModel.UpdateVideoSourceAsync(vs);
                    }
                    catch (Exception e)
                    {
                        Log.Video.Error(e, $"Failed to update {vs}");
                        vs.IsConnected = false;
                    }
                }

                // Settings identifiers that do not exist
                foreach (VideoSourceIdentifier remove in settingsIdentifiers.Keys.Except(checkedDevices).ToArray())
                {
                    // Sources missing from the current device snapshot stay in the list but are
                    // marked disconnected.
                    settingsIdentifiers[remove].IsConnected = false;
                }

                // Add new
                // Create new identifiers
                IEnumerable<VideoSourceIdentifier> newIdentifiers = checkedDevices.Except(settingsIdentifiers.Keys);

                // CreateVideoSource may return null for an identifier; such devices are dropped.
                List<VideoSource> newVideoSources =
                    newIdentifiers.Select(a => _videoDeviceConnectivityModel.CreateVideoSource(a))
                        .Where(v => v != null).ToList();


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

                // Saved sources followed by newly created ones. This order is the list order that
                // UpdateListStateAsync uses when it picks the last source to disable.
                List<VideoSource> videoSource = new List<VideoSource>();
                videoSource.AddRange(settingsIdentifiers.Values);
                videoSource.AddRange(newVideoSources);
                foreach (VideoSource source in  videoSource)
                {
                    // A source whose type the connectivity model reports as unavailable is forced
                    // off.
                    source.IsAvailable = _videoDeviceConnectivityModel.CheckIsAvailable(source.Type);
                    if (!source.IsAvailable)
                    {
                         source.IsEnabled = false;
                    }
                }
                // Runs before the license loop, so newly found sources are saved to settings even
                // if the license then disables them.
                UpdateSettings(videoSource);

                foreach (VideoSource source in videoSource)
                {
                    source.IsLicensed = _licenseAllowsCameraTypes.Contains(source.Type);
                    if(!source.IsLicensed)
                    {
                        source.IsEnabled = false;
                    }
                }

                // EditDiff adds and removes only the differing items, so existing subscribers see
                // changes instead of a full reset.
                _videoSources.EditDiff(videoSource);
            }
            
            // Called after the lock is released because UpdateListStateAsync takes the same
            // non-reentrant lock.
            await UpdateListStateAsync();
        }

        /// <summary>
        /// Compares connected, enabled sources with the licensed camera count and decides which
        /// sources may be enabled.
        /// </summary>
        private async Task UpdateListStateAsync()
        {
            using (await _syncRoot.LockAsync())
            {
                if (_isDisposed)
                    return;
                int enabledCount = _videoSources.Items.Count(v => v.IsConnected && v.IsEnabled);
                // With no product model the limit is 0, so every connected, enabled source gets
                // disabled below.
                int licensedCount = _productModel?.Features.Hardware.NumberOfVideoCameras.Value ?? 0;
                // Strictly below the limit: any licensed source may still be enabled. At exactly
                // the limit, execution falls through.
                if (enabledCount < licensedCount)
                {
                    // There are no licensing issues
                    foreach (VideoSource item in _videoSources.Items.ToArray())
                    {
                        item.CanBeEnabled = item.IsLicensed;
                    }

                    return;
                }

                if (enabledCount > licensedCount)
                {
                    Log.Video.Info("Too many video sources enabled (for license), disabling some");
                }

                foreach (VideoSource item in _videoSources.Items.Where(a => a.IsConnected && a.IsEnabled).ToArray())
                {
                    item.CanBeEnabled = item.IsLicensed;
                }

                // Disables the last connected, enabled source until the count fits. Example: limit
                // 2 with sources A, B, C enabled and connected leaves C disabled after one pass.
                // The loop only runs while such a source exists, so last is not null inside it.
                while ((_videoSources.Items.Count(a => a.IsEnabled && a.IsConnected) - licensedCount) > 0)
                {
                    VideoSource last = _videoSources.Items.LastOrDefault(a => a.IsEnabled && a.IsConnected);
                    if (last != null)
                    {
                        last.IsEnabled = false;
                    }
                }

                // At or over the limit, only sources that are still enabled may stay enabled.
                // Example: at 2 of 2, a disconnected or disabled source cannot be switched on
                // until an enabled one is turned off.
                foreach (VideoSource item in _videoSources.Items.ToArray())
                {
                    item.CanBeEnabled = item.IsEnabled;
                }
            }
        }
    }
}
