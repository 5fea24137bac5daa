/*
 * Lighting debug panel with on, dim and off commands. Connection state, lighting state, trigger
 * states and errors are exposed as preformatted read-only text.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface ILightingControlDebugViewVM
{
    string ErrorMessage { get; }
    string IsConnectedText { get; }
    string LightingStateText { get; }
    ICommand LightsDimCommand { get; }
    ICommand LightsOffCommand { get; }
    ICommand LightsOnCommand { get; }
    string Trigger1StatusText { get; }
    string Trigger2StatusText { get; }
}
