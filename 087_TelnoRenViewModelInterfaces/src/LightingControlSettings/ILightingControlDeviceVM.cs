/*
 * Exposes COM port selection for the lighting control device: a mutable list of available ports, a
 * settable selected port string, refresh and test-connection commands, and read-only connection
 * state and status text.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.LightingControlSettings;

public interface ILightingControlDeviceVM
{
    ObservableCollection<string> AvailableComPorts { get; }
    string StatusText { get; }
    string SelectedComPort { get; set; }
    ICommand TestConnectionCommand { get; }
    bool IsConnected { get; }
    ICommand RefreshComPortsCommand { get; }
    void ResetToDefaults();
}
