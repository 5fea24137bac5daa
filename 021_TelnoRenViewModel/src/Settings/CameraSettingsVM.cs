/*
 * Turns reactive streams from the video source management service, the device list view model and
 * the licensed product model into bindable properties for a camera settings view. The device list
 * is mirrored onto the UI scheduler as a read-only collection. Warnings and errors become
 * newline-joined text plus has-any flags, and the enabled-camera count tracks sources that are
 * enabled, available and connected at once. The warning, error and count streams are logged and
 * completed if they fail, so their properties keep their last value. CloseAllCamerasAsync closes
 * the listed cameras together and then saves video settings, and Dispose tears everything down
 * once.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Common;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Video;
using ReactiveUI;
using TelnoRen.Model.Collect.Video;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using Threads = TelnoRen.Utilities.Threads;

namespace TelnoRen.ViewModel.Settings;

public sealed class CameraSettingsVM : ReactiveObject, ICameraSettingsVM, IDisposable
    {
        private readonly ObservableAsPropertyHelper<int> _enabledCamerasProp;
        private readonly ISettingsModel _settings;
        private readonly ReadOnlyObservableCollection<IVideoDeviceVM> _videoSourcesListVm;

        private readonly DisposableGroup _subscriptions = new();

        private bool _disposed;
        private ObservableAsPropertyHelper<string> _errorsProperty;
        private ObservableAsPropertyHelper<bool> _hasErrorsProperty;
        private ObservableAsPropertyHelper<bool> _hasWarningsProperty;
        private ObservableAsPropertyHelper<string> _warningsProperty;
        private readonly ObservableAsPropertyHelper<int> _licensedCamerasProp;

        public CameraSettingsVM(ISettingsModel settings,
                                ILicensedProductModel productModel,
                                VideoSourceManagementService videoSourceManagementService,
                                IListOfVideoDevicesVM listOfVideoDevicesVM)
        {
            ArgumentNullException.ThrowIfNull(videoSourceManagementService);

            _settings = settings ?? throw new ArgumentNullException(nameof(settings));

            // Bind assigns the read-only collection field from inside the constructor, and
            // ObserveOn makes its change notifications arrive on the UI thread where views read
            // it; the subscription is kept in the group so Dispose stops the mirroring.
            _subscriptions.Add(
                listOfVideoDevicesVM.VideoSourcesList.Connect()
                                    .ObserveOn(Threads.ThreadingDiscipline.UiScheduler)
                                    .Bind(out _videoSourcesListVm)
                                    .Subscribe());

            // ToCollection emits the whole current warning set on every change, so the text is
            // rebuilt each time: two warnings explained as A and B give "A\nB", and an empty set
            // gives an empty string.
            _warningsProperty = videoSourceManagementService.Warnings
                                                            .Connect()
                                                            .ToCollection()
                                                            .Select(v => string.Join("\n", v.Select(x => x.FriendlyExplanation)))
                                                            .Catch((Exception e) =>
                                                            {
                                                                Log.VM.Error(e, $"Error when retrieving warnings");
                                                                return Observable.Empty<string>();
                                                            })
                                                            .ToProperty(this, v => v.Warnings);

            // The flag follows the live count, so a count of 0 gives false and any count of 1 or
            // more gives true.
            _hasWarningsProperty = videoSourceManagementService.Warnings
                                                               .CountChanged.Select(v => v > 0)
                                                               .Catch((Exception e) =>
                                                               {
                                                                   Log.VM.Error(e, $"Error when determining whether there are any warnings or not");
                                                                   return Observable.Empty<bool>();
                                                               })
                                                               .ToProperty(this, vm => vm.HasWarnings);

            // Built the same way as the warning text, one line per error explanation.
            _errorsProperty = videoSourceManagementService.Errors
                                                          .Connect()
                                                          .ToCollection()
                                                          .Select(v => string.Join("\n", v.Select(x => x.FriendlyExplanation)))
                                                          .Catch((Exception e) =>
                                                          {
                                                              Log.VM.Error(e, $"Error when retrieving the error text");
                                                              return Observable.Empty<string>();
                                                          })
                                                          .ToProperty(this, v => v.Errors);

            _hasErrorsProperty = videoSourceManagementService.Errors
                                                             .CountChanged.Select(v => v > 0)
                                                             .Catch((Exception e) =>
                                                             {
                                                                 Log.VM.Error(e, $"Error when determining whether there are any errors");
                                                                 return Observable.Empty<bool>();
                                                             })
                                                             .ToProperty(this, vm => vm.HasErrors);

            // Each AutoRefresh before its Filter re-checks that flag when it changes on an item,
            // so a camera that later disconnects or is disabled leaves the count. For example,
            // three enabled and available sources with two connected give 2. AsObservableList
            // holds the filtered result so its CountChanged can feed the property.
            _enabledCamerasProp = videoSourceManagementService
                                  .VideoSources.Connect()
                                  .AutoRefresh(v => v.IsEnabled)
                                  .Filter(v => v.IsEnabled)
                                  .AutoRefresh(v => v.IsAvailable)
                                  .Filter(v => v.IsAvailable)
                                  .AutoRefresh(v => v.IsConnected)
                                  .Filter(v => v.IsConnected)
                                  .AsObservableList()
                                  .CountChanged
                                  .Catch((Exception e) =>
                                  {
                                      Log.VM.Error(e, $"Error when determining the number of enabled cameras");
                                      return Observable.Empty<int>();
                                  })
                                  .ToProperty(this, v => v.EnabledCameras);

            // Unlike the other properties, this one has no Catch and takes the product model's
            // camera allowance as it is emitted.
            _licensedCamerasProp = productModel.Features.Hardware.NumberOfVideoCameras.ToProperty(this, vm => vm.LicensedCameras);
        }

        public int EnabledCameras => _enabledCamerasProp.Value;
        public string Errors => _errorsProperty.Value;
        public bool HasErrors => _hasErrorsProperty.Value;
        public bool HasWarnings => _hasWarningsProperty.Value;
        public int LicensedCameras => _licensedCamerasProp.Value;

        public ReadOnlyObservableCollection<IVideoDeviceVM> VideoSources => _videoSourcesListVm;

        public string Warnings => _warningsProperty.Value;

        public async Task CloseAllCamerasAsync()
        {
            // Once the collection has been bound, every listed camera is closed concurrently; if
            // any close faults, WhenAll rethrows and the save below does not run.
            if (_videoSourcesListVm is not null)
            {
                await Task.WhenAll(_videoSourcesListVm.Select(v => v.CloseCameraAsync()));
                // Saving only after all closes finish lets the stored video settings reflect the
                // closed cameras.
                _settings.Video.Save();
            }
        }

        public void Dispose()
        {
            // Makes a second Dispose call a no-op.
            if (_disposed)
                return;

            try
            {
                // Each helper is disposed and then nulled, so its subscription to the service
                // stream ends and the reference is released.
                _errorsProperty?.Dispose();
                _errorsProperty = null;

                _warningsProperty?.Dispose();
                _warningsProperty = null;

                _hasWarningsProperty?.Dispose();
                _hasWarningsProperty = null;

                _hasErrorsProperty?.Dispose();
                _hasErrorsProperty = null;

                // Ends the device-list binding, so the collection no longer receives updates.
                _subscriptions.Dispose();

                _licensedCamerasProp?.Dispose();
                _enabledCamerasProp.Dispose();
            }
            finally
            {
                // Set in finally so the object counts as disposed even if one of the disposals
                // above throws, and a later call will not try again.
                _disposed = true;
            }
        }
    }
