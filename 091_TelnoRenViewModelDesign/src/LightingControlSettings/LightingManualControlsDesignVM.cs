/*
 * Design-time manual lighting controls whose three commands are never assigned, so each stays
 * null.
 */
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

namespace TelnoRen.ViewModel.Design.LightingControlSettings;

public class LightingManualControlsDesignVM : ILightingManualControlsVM
{
    public ICommand TurnLightsOnCommand { get; private set; }

    public ICommand TurnLightsOffCommand { get; private set; }

    public ICommand DimLightsCommand { get; private set; }

}
