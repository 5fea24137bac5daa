/*
 * Models one lighting device as connected, with three fixed COM port names and the first one
 * selected; both commands stay null and ResetToDefaults does nothing.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

namespace TelnoRen.ViewModel.Design.Settings.Hardware.LightingControl;

public sealed class LightingControlDeviceDesignVM : ILightingControlDeviceVM
{
    public ICommand? RefreshComPortsCommand { get; private set; }

    public void ResetToDefaults() { }

    public ICommand? TestConnectionCommand { get; private set; }

    public bool IsConnected { get; }
    public ObservableCollection<string> AvailableComPorts { get; }
    public string StatusText { get; }
    public string SelectedComPort { get; set; }

    public LightingControlDeviceDesignVM()
    {
        IsConnected = true;
        // IsConnected was set to true just before, so this always takes the connected message.
        StatusText = IsConnected ? "Device is connected and ready." : "Not connected.";

        AvailableComPorts = new ObservableCollection<string>() 
            {"COM1", "COM2", "COM3" };

        // First() throws on an empty sequence, so the list must be filled before this line; here
        // it yields "COM1".
        SelectedComPort = AvailableComPorts.First();
    }

}
