/*
 * Exposes an enable flag, a float saturation entry and a reset-to-defaults command.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public interface ICameraSettingsEntryColorSaturationVM
{
    SettingsEntryFloatVM<string> Saturation { get; }
    bool Enable { get; set; }
    ICommand ResetToDefaultsCommand { get; }
}
