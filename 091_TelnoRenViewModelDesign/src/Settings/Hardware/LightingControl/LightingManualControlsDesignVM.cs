/*
 * Exposes three lighting commands that are never assigned, so each one is null; the constructor is
 * empty.
 */
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

namespace TelnoRen.ViewModel.Design.Settings.Hardware.LightingControl;

public sealed class LightingManualControlsDesignVM : ILightingManualControlsVM
{
    public ICommand? TurnLightsOnCommand { get; private set; }
    public ICommand? TurnLightsOffCommand { get; private set; }
    public ICommand? DimLightsCommand { get; private set; }

    public LightingManualControlsDesignVM()
    {
    }
}
