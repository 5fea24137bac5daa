/*
 * Builds the UI-facing, sorted list of video device view models from the device model's live
 * collection. Changes are moved onto the UI scheduler, announced with connect and disconnect
 * toasts, turned into VideoDeviceVM instances, disposed on removal and ordered by name and then by
 * identifier.
 */
using System;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using MelraLin.Video.Filtering.DirectX;
using MotionCatalyst.Settings;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera;

public sealed class ListOfVideoDevicesVM : IListOfVideoDevicesVM
{
    /// <summary>
    /// The event starts with an empty handler so raising it never needs a null check. Each device
    /// VM raises it through the callback passed in the Transform.
    /// </summary>
    public event Action<IVideoDeviceConfigDialogVM> ShowConfigDialog = _ => { };
    private readonly IObservableList<IVideoDeviceVM> _videoSourcesListVm;

    private bool _isDisposed;

    private readonly DisposableGroup _subscriptions = new();

    public ListOfVideoDevicesVM(IVideoDevicesModel videoDevicesModel, ISettingsModel settings, IToastVM toastVM, IShaderCompiler shaderCompiler)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(toastVM);
        ArgumentNullException.ThrowIfNull(settings);

        // The true flag on OnItemRemoved also runs the removal action for the remaining items when
        // the pipeline is unsubscribed. DisposeMany disposes each VM as it leaves the list or when
        // the pipeline is disposed. A batch of more than 50 changes makes the sort reset instead
        // of moving items one by one.
        _videoSourcesListVm = videoDevicesModel.Devices.Connect().ObserveOn(ThreadingDiscipline.UiScheduler)
            .OnItemRemoved(v => toastVM.ShowToast($"Camera {v.VideoSource.Name} ({v.VideoSource.CameraAngle}) was disconnected"), true)
            .OnItemAdded(v => toastVM.ShowToast($"Camera {v.VideoSource.Name} ({v.VideoSource.CameraAngle}) was connected"))
            .Transform<IVideoDeviceModelDevice, IVideoDeviceVM>(videoDevice => new VideoDeviceVM(videoDevice, settings.Video, settings.General, v => ShowConfigDialog(v), shaderCompiler), false)
            .DisposeMany()
            .Sort(SortExpressionComparer<IVideoDeviceVM>.Ascending(t => t.VideoSource.Name)
                .ThenByAscending(t => t.VideoSource.Identifier), SortOptions.None, resetThreshold: 50).AsObservableList();
    }

    public IObservableList<IVideoDeviceVM> VideoSourcesList => _videoSourcesListVm;

    public void Dispose()
    {
        // The flag is set in finally, so a second call returns even if the first one threw.
        if (_isDisposed)
            return;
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
