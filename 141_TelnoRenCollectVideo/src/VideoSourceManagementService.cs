/*
 * Keeps one list of video sources, merged from the cameras saved in the capture settings and the
 * cameras a connectivity service reports as present, with filtered views by connection, enabled
 * state and license. The constructor works out the license-allowed types, builds the views over
 * AllVideoSources, then calls Create. Create starts the connectivity service, runs a first merge
 * and subscribes to its change event. Each merge adds unseen settings cameras as disconnected and
 * unseen system cameras as connected, then recomputes IsConnected for every source, writes new
 * sources back into settings and raises the events. Dispose unsubscribes and disposes the
 * connectivity service under _syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TelnoRen.Common;
using TelnoRen.Licensing;
using TelnoRen.Licensing.Interfaces;
using TelnoRen.Model.ProgramSettings.Video;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Video;
using TelnoRen.Video.Common.Interfaces;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Collect.Video
{
    public class VideoSourceManagementService : IDisposable
    {
        /// <summary>
        /// Guards the Create/Destroy pair and the Add calls that put new sources into
        /// AllVideoSources.
        /// </summary>
        private readonly object _syncRoot = new object();

        private readonly LicenseService _licenseService;
        private readonly VideoCaptureSettings _videoCaptureSettings;
        private bool _created;
        private bool _disposed;

        private VideoSourceConnectivityService _videoSourceConnectivityService;

        /// <summary>
        /// Starts as every VideoSourceType value and loses the types the license rules out; the
        /// filter lambdas read it each time they are evaluated.
        /// </summary>
        private List<VideoSourceType> _licenseAllowsCameraTypes;

        public VideoSourceManagementService(VideoCaptureSettings videoCaptureSettings, LicenseService licenseService = null)
        {
            if (videoCaptureSettings == null)
            {
                throw new ArgumentNullException("videoCaptureSettings");
            }

            _licenseService = licenseService;
            _videoCaptureSettings = videoCaptureSettings;

            _licenseAllowsCameraTypes = EnumExtensions.ConvertEnumToList<VideoSourceType>();

            // With no license service every type stays allowed; with HighSpeedSupport false and a
            // type other than CollectMotionPackage, GigE, PointGrey and uEye are dropped, so those
            // cameras appear only in the unlicensed views.
            if (_licenseService != null && _licenseService.LicenseInformation.AddonFunctions.HighSpeedSupport == false &&
                        _licenseService.LicenseInformation.Type != LicenseType.CollectMotionPackage)
            {
                _licenseAllowsCameraTypes.Remove(VideoSourceType.GigE);
                _licenseAllowsCameraTypes.Remove(VideoSourceType.PointGrey);
                _licenseAllowsCameraTypes.Remove(VideoSourceType.uEye);
            }

            AllVideoSources = new ObservableCollection<VideoSource>();
            ConnectedVideoSources = new FilteredObservableCollection<VideoSource>(AllVideoSources)
            {
                Filter = (vs) => vs.IsConnected
            };
            EnabledAndConnectedVideoSources = new FilteredObservableCollection<VideoSource>(AllVideoSources)
            {
                Filter = (vs) => vs.IsEnabled && vs.IsConnected
            };

            LicensedVideoSources = new FilteredObservableCollection<VideoSource>(AllVideoSources)
            {
                Filter = (vs) => _licenseAllowsCameraTypes.Contains(vs.Type)
            };

            LicensedAndEnabledAndConnectedVideoSources = new FilteredObservableCollection<VideoSource>(AllVideoSources)
            {
                Filter = (vs) => _licenseAllowsCameraTypes.Contains(vs.Type) && vs.IsEnabled && vs.IsConnected
            };

            // Runs inside the constructor, so the first merge's VideoSourceAdded and Updated
            // events fire before any caller can subscribe and reach no handler.
            Create();
        }

        public ObservableCollection<VideoSource> AllVideoSources { get; private set; }
        public FilteredObservableCollection<VideoSource> ConnectedVideoSources { get; private set; }
        public FilteredObservableCollection<VideoSource> EnabledAndConnectedVideoSources { get; private set; }
        public FilteredObservableCollection<VideoSource> LicensedVideoSources { get; private set; }
        public FilteredObservableCollection<VideoSource> LicensedAndEnabledAndConnectedVideoSources { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public event Action Updated;
        public event Action<VideoSource> VideoSourceAdded;
        public event Action<VideoSource> VideoSourceRemoved;
        public event Action<VideoSource> VideoSourceChanged;

        /// <summary>
        /// Each source in AllVideoSources that is missing from the settings lists is added to the
        /// list for its type. DirectShow, Analog, BadSample and WinVideo all share the DirectShow
        /// list, so the cast there must match the object. An unhandled type throws, which ends the
        /// merge before Updated is raised.
        /// </summary>
        private void UpdateSettings()
        {
            var count = 0;

            var settingsCameras = SettingsCameras();
            // add video sources that aren't listed in settings
            foreach (var addedVideoSource in AllVideoSources)
            {
                if (!settingsCameras.Contains(addedVideoSource))
                {
                    switch (addedVideoSource.Type)
                    {
                        case VideoSourceType.DirectShow:
                        case VideoSourceType.Analog:
                        case VideoSourceType.BadSample:
                        case VideoSourceType.WinVideo:
                            _videoCaptureSettings.VideoSourcesDirectShow.Add((VideoSourceDirectShow)addedVideoSource);
                            break;
                        case VideoSourceType.GigE:
                            _videoCaptureSettings.VideoSourcesProsilicaGigE.Add((VideoSourceProsilicaGigE)addedVideoSource);
                            break;
                        case VideoSourceType.PointGrey:
                            _videoCaptureSettings.VideoSourcesPointGrey.Add((VideoSourcePointGrey)addedVideoSource);
                            break;
                        case VideoSourceType.uEye:
                            _videoCaptureSettings.VideoSourcesUEye.Add((VideoSourceUEye)addedVideoSource);
                            break;
                        case VideoSourceType.Xi:
                            _videoCaptureSettings.VideoSourcesXimea.Add((VideoSourceXimea)addedVideoSource);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    count++;
                }
            }

            // Saves only when something was added, so a pass that finds nothing new writes
            // nothing.
            if (count > 0)
            {
                _videoCaptureSettings.Save();
            }
        }

        /// <summary>
        /// Builds a new read-only snapshot of the five settings lists in a fixed order; later edits
        /// to the settings do not show in a snapshot already taken.
        /// </summary>
        private ReadOnlyCollection<VideoSource> SettingsCameras()
        {
            var ret = new List<VideoSource>();
            ret.AddRange(_videoCaptureSettings.VideoSourcesDirectShow);
            ret.AddRange(_videoCaptureSettings.VideoSourcesPointGrey);
            ret.AddRange(_videoCaptureSettings.VideoSourcesProsilicaGigE);
            ret.AddRange(_videoCaptureSettings.VideoSourcesUEye);
            ret.AddRange(_videoCaptureSettings.VideoSourcesXimea);
            return ret.AsReadOnly();
        }

        ~VideoSourceManagementService()
        {
            Dispose(false);
        }

        /// <summary>
        /// The finalizer passes false, so Destroy runs only from an explicit Dispose; _disposed
        /// turns repeated calls into no-ops.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    Destroy();
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// The _created flag makes a second call do nothing. Subscription comes after the first
        /// merge, which already uses the service's current Cameras() list.
        /// </summary>
        private void Create()
        {
            lock (_syncRoot)
            {
                if (!_created)
                {
                    _videoSourceConnectivityService = new VideoSourceConnectivityService();
                    UpdateVideoSources(SettingsCameras(), _videoSourceConnectivityService.Cameras());
                    _videoSourceConnectivityService.ConnectedCamerasChanged += HandleSystemCamerasChanged;
                    _created = true;
                }
            }
        }

        /// <summary>
        /// Unsubscribes before disposing and nulling the service, because a handler run after that
        /// would call UpdateVideoSourceDetails on a null field.
        /// </summary>
        private void Destroy()
        {
            lock (_syncRoot)
            {
                if (_created)
                {
                    _videoSourceConnectivityService.ConnectedCamerasChanged -= HandleSystemCamerasChanged;
                    _videoSourceConnectivityService.Dispose();
                    _videoSourceConnectivityService = null;
                    _created = false;
                }
            }
        }

        /// <summary>
        /// Uses the camera list carried by the event as the system list instead of querying the
        /// service again.
        /// </summary>
        private void HandleSystemCamerasChanged(ReadOnlyCollection<VideoSource> readOnlyCollection)
        {
            UpdateVideoSources(SettingsCameras(), readOnlyCollection);
        }

        /// <summary>
        /// Ignores the argument and runs the merge again with a fresh Cameras() query.
        /// </summary>
        private void HandleCameraConnected(VideoSource obj)
        {
            UpdateVideoSources(SettingsCameras(), _videoSourceConnectivityService.Cameras());
        }

        private void HandleCameraDisconnected(VideoSource obj)
        {
            UpdateVideoSources(SettingsCameras(), _videoSourceConnectivityService.Cameras());
        }

        /// <summary>
        /// Merges in three passes: settings cameras, then new system cameras, then a connection
        /// refresh for every source.
        /// </summary>
        private void UpdateVideoSources(ReadOnlyCollection<VideoSource> settingsCameras, ReadOnlyCollection<VideoSource> systemCameras)
        {
            // A settings camera is first marked disconnected. If the system also reports it, its
            // details are refreshed with false, and the third pass then sets its real state.
            foreach (var settingsCamera in settingsCameras.Where(settingsCamera => !AllVideoSources.Contains(settingsCamera)))
            {
                settingsCamera.IsConnected = false;
                    
                if (systemCameras.Contains(settingsCamera))
                {
                    _videoSourceConnectivityService.UpdateVideoSourceDetails(settingsCamera, false);
                }

                lock (_syncRoot)
                {
                    AllVideoSources.Add(settingsCamera);
                }

                if (VideoSourceAdded != null)
                {
                    VideoSourceAdded.Invoke(settingsCamera);
                }
            }

            // Settings cameras the system also reports were already added by the first loop, so
            // only cameras known just to the system are added here, as connected.
            foreach (var systemCamera in systemCameras.Where(videoSource => !AllVideoSources.Contains(videoSource)))
            {
                _videoSourceConnectivityService.UpdateVideoSourceDetails(systemCamera, true);
                systemCamera.IsConnected = true;

                lock (_syncRoot)
                {
                    AllVideoSources.Add(systemCamera);
                }

                if (VideoSourceAdded != null)
                {
                    VideoSourceAdded.Invoke(systemCamera);
                }
            }

            // Iterates a ToList copy because the body removes and re-adds items in
            // AllVideoSources. Example: a settings camera added as disconnected that is in
            // systemCameras flips to true here. It is then removed and appended at the end, which
            // raises collection notifications, and VideoSourceChanged fires for it.
            foreach (var videoSource in AllVideoSources.ToList())
            {
                // A null system list leaves every connection state as it is.
                if (videoSource != null && systemCameras != null)
                {
                    var isConnected = videoSource.IsConnected;
                    videoSource.IsConnected = systemCameras.Contains(videoSource);
                    if (videoSource.IsConnected != isConnected)
                    {
                        if (AllVideoSources.Contains(videoSource))
                            AllVideoSources.Remove(videoSource);
                        AllVideoSources.Add(videoSource);
                        if (VideoSourceChanged != null)
                        {
                            VideoSourceChanged.Invoke(videoSource);
                        }
                    }
                }
            }

            // Persists newly seen sources to settings before Updated tells listeners the merge is
            // done.
            UpdateSettings();

            if (Updated != null)
            {
                Updated.Invoke();
            }
        }

        /// <summary>
        /// Example: null or empty with i 0 gives "Camera"; "Cam" with i 2 gives "Cam 2".
        /// </summary>
        private string GetSafeCameraName(string originalName, int i)
        {
            originalName = string.IsNullOrEmpty(originalName) ? "Camera" : originalName;
            return i == 0 ? originalName : string.Concat(originalName, " ", i);
        }


    }
}
