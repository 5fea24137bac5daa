/*
 * Exposes three commands that forward directly to the lighting model's on, off and dim calls, plus
 * the dimming view model handed in by the caller. Each command is created on first access and
 * cached.
 */
using System.Windows.Input;
using ReactiveUI;
using TelnoRen.Model.Hardware.Lights;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

namespace TelnoRen.ViewModel.Settings.Hardware.LightingControl;

public sealed class LightingManualControlsVM : ReactiveObject, ILightingManualControlsVM
{
    private readonly LightingControlModel _lightingControlModel;

    private ICommand _turnLightsOnCommand;
    private ICommand _turnLightsOffCommand;
    private ICommand _dimLightsCommand;

    public LightingManualControlsVM(LightingControlModel lightingControlModel, ILightingDimmingVM lightingDimmingVM)
    {
        _lightingControlModel = lightingControlModel;
        LightingDimmingVM = lightingDimmingVM;
    }

    public ICommand TurnLightsOnCommand => _turnLightsOnCommand ??= ReactiveCommand.Create(TurnLightsOn);
    public ICommand TurnLightsOffCommand => _turnLightsOffCommand ??= ReactiveCommand.Create(TurnLightsOff);
    public ICommand DimLightsCommand => _dimLightsCommand ??= ReactiveCommand.Create(DimLights);
    public ILightingDimmingVM LightingDimmingVM { get; }

    /// <summary>
    /// The null-conditional call makes each command do nothing when no model was given, since the
    /// constructor accepts null.
    /// </summary>
    private void DimLights() { _lightingControlModel?.LightsDim(); }
    private void TurnLightsOn() { _lightingControlModel?.LightsOn(); }
    private void TurnLightsOff() { _lightingControlModel?.LightsOff(); }
}
