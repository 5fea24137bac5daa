/*
 * Declares a disposable list of video devices as a DynamicData observable list, with an event that
 * hands subscribers a config dialog view model to show.
 */
using System;
using DynamicData;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public interface IListOfVideoDevicesVM : IDisposable
{
    IObservableList<IVideoDeviceVM> VideoSourcesList { get; }
    event Action<IVideoDeviceConfigDialogVM> ShowConfigDialog;

}
