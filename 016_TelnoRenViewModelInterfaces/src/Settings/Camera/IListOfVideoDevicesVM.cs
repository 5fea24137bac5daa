/*
 * Observable list of video device view models. The ShowConfigDialog event hands a config dialog
 * view model to whichever handler displays it.
 */
using System;
using DynamicData;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public interface IListOfVideoDevicesVM : IDisposable
{
    event Action<IVideoDeviceConfigDialogVM> ShowConfigDialog;

    IObservableList<IVideoDeviceVM> VideoSourcesList { get; }
}
