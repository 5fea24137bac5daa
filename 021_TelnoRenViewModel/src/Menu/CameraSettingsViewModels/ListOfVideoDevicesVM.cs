/*
 * Keeps a list of per-camera view models, sorted for the UI, in step with the model's live device
 * list. The constructor builds one DynamicData pipeline. It moves each change to the UI scheduler,
 * shows a toast for every connect and disconnect, and wraps each device in a VideoDeviceVM whose
 * config request is raised through ShowConfigDialog. It then disposes wrappers as they are removed
 * and orders the rest by source name, then identifier. Dispose tears down the materialised list,
 * which ends the pipeline.
 */
using System;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using MelraLin.Utils.Rx;
using ReactiveUI;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels
{
    public sealed class ListOfVideoDevicesVM : IListOfVideoDevicesVM, IDisposable
    {
        private readonly IObservableList<IVideoDeviceVM> _videoSourcesListVm;
        private bool _isDisposed;

        /// <summary>
        /// Starting with an empty handler means the event always has a subscriber, so it can be
        /// raised without a null check even when no view listens.
        /// </summary>
        public event Action<IVideoDeviceConfigDialogVM> ShowConfigDialog = (a) => { };

        #region Subscriptions

        private readonly System.Reactive.Disposables.CompositeDisposable _subscriptions = new();

        #endregion

        public ListOfVideoDevicesVM(
            IVideoDevicesModel videoDevicesModel,
            ISettingsModel settings,
            IToastVM toastVM,
            ISchedulers schedulers,
            IApplicationPaths applicationPaths)
        {
            if (settings == null) throw new ArgumentNullException(nameof(settings));
            if (toastVM == null) throw new ArgumentNullException(nameof(toastVM));
            if (schedulers == null) throw new ArgumentNullException(nameof(schedulers));
            if (settings == null) throw new ArgumentNullException(nameof(settings));

            // DisposeMany comes after Transform, so it disposes the VideoDeviceVM wrappers when
            // their devices are removed, and the rest when the list is disposed. Sort comes last,
            // so devices named "A" with identifiers 2 and 1 appear as A/1, then A/2.
            _videoSourcesListVm = videoDevicesModel.Devices.Connect()
                .ObserveOn(ThreadingDiscipline.UiScheduler) // We are going to dispose the ViewModels in the stream so we need try to keep all viewmodels operations on one thread.
                .OnItemRemoved(v => toastVM.ShowToast($"Camera {v.VideoSource.Name} ({v.VideoSource.CameraAngle}) was disconnected"))
                .OnItemAdded(v => toastVM.ShowToast($"Camera {v.VideoSource.Name} ({v.VideoSource.CameraAngle}) was connected"))
                .Transform(videoDevice => (IVideoDeviceVM)new VideoDeviceVM(
                    videoDevice,
                    settings.Video,
                    settings.General,
                    v =>
                    {
                        ShowConfigDialog(v);
                    },
                    schedulers,
                    applicationPaths))
                .DisposeMany()
                .Sort(SortExpressionComparer<IVideoDeviceVM>.Ascending(t => t.VideoSource.Name)
                    .ThenByAscending(t => t.VideoSource.Identifier))
                .AsObservableList();
        }

        #region IListOfVideoDevicesVM

        public IObservableList<IVideoDeviceVM> VideoSourcesList => _videoSourcesListVm;

        #endregion
                
        #region IDisposable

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
                // The flag is set in finally, so a failed disposal is not retried by a later call.
                _isDisposed = true;
            }
        }

        #endregion
    }
}
