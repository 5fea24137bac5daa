/*
 * Supplies the camera-settings page with state derived reactively from the device list and the
 * video source management service. The constructor builds several streams: the device view models
 * bound into a read-only collection on the UI scheduler, an empty-list flag, warning and error
 * text with their has-any flags, and a count of usable cameras. Each stream that feeds a property
 * logs an exception and then ends with an empty sequence, so the property keeps its last value and
 * stops updating. Dispose tears down the property helpers and the binding subscription, and
 * CloseAllCamerasAsync closes every listed camera before saving the video settings.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Common;
using ReactiveUI;
using TelnoRen.Licensing;
using TelnoRen.Model.Collect.Video;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Video;
using TelnoRen.Installation.Info;
using TelnoRen.Utilities.Threads;
using TelnoRen.Services.Logging;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels
{
    public sealed class CameraSettingsVM : ReactiveObject, ICameraSettingsVM
    {
        private readonly ObservableAsPropertyHelper<int> _enabledCamerasProp;
        private readonly LicenseService _licensingService;
        private readonly ISettingsModel _settings;
        private readonly ReadOnlyObservableCollection<IVideoDeviceVM> _videoSourcesListVm;
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private bool _disposed;
        private ObservableAsPropertyHelper<string> _errorsProperty;
        private ObservableAsPropertyHelper<bool> _hasErrorsProperty;
        private ObservableAsPropertyHelper<bool> _hasWarningsProperty;
        private ObservableAsPropertyHelper<bool> _noCamerasAvailableProp;
        private ObservableAsPropertyHelper<string> _warningsProperty;

        public CameraSettingsVM(ISettingsModel settings, LicenseService licenseService,
            VideoSourceManagementService videoSourceManagementService,
            IDeviceConnectivityVideo deviceConnectivityVideoDevice, IApplicationPaths applicationPaths,
            IVideoDevicesModel videoDevicesModel,
            IToastVM toastVM, IListOfVideoDevicesVM listOfVideoDevicesVM)
        {
            if (videoSourceManagementService == null)
            {
                throw new ArgumentNullException(nameof(videoSourceManagementService));
            }

            if (deviceConnectivityVideoDevice == null)
            {
                throw new ArgumentNullException(nameof(deviceConnectivityVideoDevice));
            }

            if (applicationPaths == null)
            {
                throw new ArgumentNullException(nameof(applicationPaths));
            }

            if (videoDevicesModel == null)
            {
                throw new ArgumentNullException(nameof(videoDevicesModel));
            }

            if (toastVM == null)
            {
                throw new ArgumentNullException(nameof(toastVM));
            }

            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _licensingService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));

            // The changes are moved to the UI scheduler before Bind, because the bound collection
            // is read by the UI; 25 is DynamicData's reset threshold, so a larger batch of changes
            // is applied as one reset.
            _subscriptions.Add(listOfVideoDevicesVM.VideoSourcesList.Connect().ObserveOn(ThreadingDiscipline.UiScheduler)
                .Bind(out _videoSourcesListVm, 25).Subscribe());

            // Count() emits the list size on every change set, so the flag is true only while the
            // list is empty.
            _noCamerasAvailableProp = listOfVideoDevicesVM.VideoSourcesList.Connect().Count().Select(v => v <= 0)
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when determining whether any cameras are available");
                    return Observable.Empty<bool>();
                })
                .ToProperty(this, v => v.NoCamerasAvailable);

            // ToCollection emits the full current list on each change, so the text is rebuilt from
            // all warnings, one explanation per line.
            _warningsProperty = videoSourceManagementService.Warnings.Connect().ToCollection().Select(v =>
                    { return string.Join("\n", v.Select(x => x.FriendlyExplanation)); })
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when retrieving warnings");
                    return Observable.Empty<string>();
                })
                .ToProperty(this, v => v.Warnings);

            // Uses the list's count stream instead of the text, so the flag follows the number of
            // warnings and not their content.
            _hasWarningsProperty = videoSourceManagementService.Warnings.CountChanged.Select(v => v > 0)
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when determining whether there are any warnings or not");
                    return Observable.Empty<bool>();
                })
                .ToProperty(this, vm => vm.HasWarnings);

            _errorsProperty = videoSourceManagementService.Errors.Connect().ToCollection().Select(
                    v => { return string.Join("\n", v.Select(x => x.FriendlyExplanation)); })
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when retrieving the error text");
                    return Observable.Empty<string>();
                })
                .ToProperty(this, v => v.Errors);

            _hasErrorsProperty = videoSourceManagementService.Errors.CountChanged.Select(v => v > 0)
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when determining whether there are any errors");
                    return Observable.Empty<bool>();
                })
                .ToProperty(this, vm => vm.HasErrors);

            // AutoRefresh re-runs the following filter when that property changes, so the count
            // covers only sources that are enabled, available and connected at once; e.g. with
            // three such sources, one disconnecting drops the count from 3 to 2.
            _enabledCamerasProp = videoSourceManagementService.VideoSources.Connect()
                .AutoRefresh(v => v.IsEnabled).Filter(v => v.IsEnabled)
                .AutoRefresh(v => v.IsAvailable).Filter(v => v.IsAvailable)
                .AutoRefresh(v => v.IsConnected).Filter(v => v.IsConnected)
                .AsObservableList()
                .CountChanged
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when determining the number of enabled cameras");
                    return Observable.Empty<int>();
                })
                .ToProperty(this, v => v.EnabledCameras, 0);
        }

        public int EnabledCameras => _enabledCamerasProp.Value;

        public string Errors => _errorsProperty.Value;

        public bool HasErrors => _hasErrorsProperty.Value;

        public bool HasWarnings => _hasWarningsProperty.Value;

        /// <summary>
        /// Read from the license information on each access, not cached.
        /// </summary>
        public int LicensedCameras => _licensingService.LicenseInformation.AddonFunctions.CameraSupport;

        public bool NoCamerasAvailable => _noCamerasAvailableProp.Value;

        public ReadOnlyObservableCollection<IVideoDeviceVM> VideoSources => _videoSourcesListVm;

        public string Warnings => _warningsProperty.Value;


        /// <summary>
        /// The cameras are closed concurrently; if any close task fails, WhenAll rethrows and the
        /// settings are not saved.
        /// </summary>
        public async Task CloseAllCamerasAsync()
        {
            if (_videoSourcesListVm != null)
            {
                await Task.WhenAll(_videoSourcesListVm.Select(v => v.CloseCameraAsync()));
                _settings.Video.Save();
            }
        }

        /// <summary>
        /// Repeated calls return at once.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            try
            {
                _errorsProperty?.Dispose();
                _errorsProperty = null;

                _warningsProperty?.Dispose();
                _warningsProperty = null;

                _hasWarningsProperty?.Dispose();
                _hasWarningsProperty = null;

                _hasErrorsProperty?.Dispose();
                _hasErrorsProperty = null;

                _noCamerasAvailableProp?.Dispose();
                _noCamerasAvailableProp = null;

                _subscriptions.Dispose();
            }
            finally
            {
                // Set in finally, so even if a disposal throws, the object counts as disposed and
                // a second call does not retry.
                _disposed = true;
            }
        }
    }
}
