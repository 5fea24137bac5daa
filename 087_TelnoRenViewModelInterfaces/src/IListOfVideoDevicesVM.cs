/*
 * Contract for a disposable list of video device view models, held as a DynamicData observable
 * list, with an event that asks the view to show a config dialog.
 */
using DynamicData;
using System;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IListOfVideoDevicesVM : IDisposable
    {
        event Action<IVideoDeviceConfigDialogVM> ShowConfigDialog;

        IObservableList<IVideoDeviceVM> VideoSourcesList { get; }
    }
}
