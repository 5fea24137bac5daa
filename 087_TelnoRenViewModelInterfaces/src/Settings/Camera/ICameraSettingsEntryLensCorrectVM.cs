/*
 * Exposes lens correction as three bounded float coefficients, K1 to K3, plus grid and enable
 * flags and a reset command.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public interface ICameraSettingsEntryLensCorrectVM
{
    SettingsEntryMinMaxValueVM<float> K1 { get; }
    SettingsEntryMinMaxValueVM<float> K2 { get; }
    SettingsEntryMinMaxValueVM<float> K3 { get; }
    bool ShowGrid { get; set; }
    bool Enable { get; set; }
    ICommand ResetToDefaultsCommand { get; }
}
