/*
 * Fills the lighting debug view with constant status texts: trigger 1 enabled, trigger 2 disabled,
 * connected, and a sample error message. LightingStateText keeps its default null because nothing
 * in the class assigns it.
 */
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Design.DebugViewer;

public sealed class LightingControlDebugViewDesignVM : ILightingControlDebugViewVM
{
    public LightingControlDebugViewDesignVM()
    {
        Trigger1StatusText = "Enabled";
        Trigger2StatusText = "Disabled";
        IsConnectedText = "Connected";
        ErrorMessage = "Some error occurred.";
    }

    public string Trigger1StatusText { get; }
    public string Trigger2StatusText { get; }
    public string IsConnectedText { get; }
    public string ErrorMessage { get; }

    public ICommand LightsOnCommand { get; private set; }
    public ICommand LightsDimCommand { get; private set; }
    public ICommand LightsOffCommand { get; private set; }

    public string? LightingStateText { get; private set; }
}
