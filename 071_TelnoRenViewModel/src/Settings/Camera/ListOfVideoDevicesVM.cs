/*
 * Builds a sorted, UI-thread list of per-camera view models from the model's live device
 * collection, and shows a localized toast whenever a device is added or removed. Each device is
 * wrapped in a VideoDeviceVM whose config-dialog requests are forwarded through the
 * ShowConfigDialog event. DisposeMany disposes each wrapper when its device leaves the source. The
 * toast format strings are reloaded on every culture change, so toasts use the current language.
 */
using DynamicData;
using DynamicData.Binding;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;
using System;
using System.Reactive.Linq;

namespace TelnoRen.ViewModel.Settings.Camera
{
    public sealed class ListOfVideoDevicesVM : IListOfVideoDevicesVM
    {
        /// <summary>
        /// The no-op default handler lets ShowConfigDialog(v) be raised without a null check, even
        /// when nobody has subscribed.
        /// </summary>
        public event Action<IVideoDeviceConfigDialogVM> ShowConfigDialog = _ => { };

        private readonly DisposableGroup _subscriptions = new();

        // camera toast formats (localized)
        private string _cameraDisconnectedFormat = string.Empty;
        private string _cameraConnectedFormat = string.Empty;

        private readonly IObservableList<IVideoDeviceVM> _videoSourcesListVm;

        private readonly IMessageDialogService _messageDialogService;

        public ListOfVideoDevicesVM(IVideoDevicesModel videoDevicesModel, ISettingsModel settings, IToastVM toastVM, IShaderCompiler shaderCompiler, ISchedulers schedulers, IMessageDialogService messageDialogService)
        {
            _messageDialogService = messageDialogService;
            ArgumentNullException.ThrowIfNull(settings);
            ArgumentNullException.ThrowIfNull(toastVM);
            ArgumentNullException.ThrowIfNull(settings);

            // Runs before the pipeline is built, because the add and remove callbacks format with
            // these fields; otherwise they would still hold string.Empty.
            UpdateLocalizedStrings();
            Loc.Service.CultureChanged += (_, _) => UpdateLocalizedStrings();

            // The toast callbacks and list changes run after ObserveOn, so they happen on the UI
            // scheduler. Name and camera angle are passed as format arguments 0 and 1. Two cameras
            // with the same Name are ordered by Identifier.
            _videoSourcesListVm = videoDevicesModel
                .Devices
                .Connect()
                .ObserveOn(ThreadingDiscipline.UiScheduler)
                .OnItemRemoved(v =>
                    toastVM.ShowToast(string.Format(_cameraDisconnectedFormat, v.VideoSource.Name, v.VideoSource.CameraAngle)))
                .OnItemAdded(v =>
                    toastVM.ShowToast(string.Format(_cameraConnectedFormat, v.VideoSource.Name, v.VideoSource.CameraAngle)))
                .Transform(videoDevice => (IVideoDeviceVM)new VideoDeviceVM(videoDevice, settings.Video, settings.General, settings.Debug, settings.Gui, v => ShowConfigDialog(v), shaderCompiler, schedulers, _messageDialogService))
                .DisposeMany()
                .Sort(SortExpressionComparer<IVideoDeviceVM>.Ascending(t => t.VideoSource.Name).ThenByAscending(t => t.VideoSource.Identifier))
                .AsObservableList();
        }

        private void UpdateLocalizedStrings()
        {
            _cameraDisconnectedFormat = Loc.Service.GetString("Toast.CameraDisconnected");
            _cameraConnectedFormat = Loc.Service.GetString("Toast.CameraConnected");
        }

        public IObservableList<IVideoDeviceVM> VideoSourcesList => _videoSourcesListVm;

        private bool _isDisposed;


        /// <summary>
        /// Repeated calls do nothing. The flag is set in finally, so a disposal that throws is not
        /// attempted again.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) return;
            try
            {
                _subscriptions.Dispose();
                _videoSourcesListVm.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
