/*
 * Contract for a dialog view model that lists disconnected devices as text and offers commands to
 * disable a device or cancel, and that exposes whether the dialog is visible.
 */
using MelraLin.WpfFramework.VM;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IConnectivityDialogVM : IDialogVM
    {
        ICommand DisableDeviceCommand { get; }
        ICommand CancelCommand { get; }

        string DisconnectedDevicesText { get; set; }
        bool IsDialogVisible { get; }
    }
}
