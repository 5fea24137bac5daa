/*
 * Exposes three commands a view binds to in order to turn the lights on, turn them off or dim
 * them.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.LightingControlSettings;

public interface ILightingManualControlsVM
{
    ICommand TurnLightsOnCommand { get; }
    ICommand TurnLightsOffCommand { get; }
    ICommand DimLightsCommand { get; }
}
