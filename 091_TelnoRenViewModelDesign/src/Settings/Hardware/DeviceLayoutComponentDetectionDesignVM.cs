/*
 * Gives the component detection interface a fixed state: components already detected, no detection
 * running, and a command that does nothing.
 */
using System.Reactive.Linq;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Design.Settings.Hardware;

public sealed partial class DeviceLayoutComponentDetectionDesignVM : IDeviceLayoutComponentDetectionVM
{
    public DeviceLayoutComponentDetectionDesignVM()
    {
        // The command's body is empty, so running it changes neither flag.
        DetectComponentsCommand = ReactiveCommand.Create(() =>
        {

        });
        IsDetectingComponents = false;
        IsComponentsDetected = true;
    }

    public System.Windows.Input.ICommand DetectComponentsCommand { get; }
    public bool IsComponentsDetected { get; }
    public bool IsDetectingComponents { get; }

    public void Dispose()
    {
    }
}
