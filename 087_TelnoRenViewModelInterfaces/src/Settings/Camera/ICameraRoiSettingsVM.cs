/*
 * Exposes a region of interest as four unsigned entries (X, Y, width and height) and a command
 * that applies it.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public interface ICameraRoiSettingsVM
{
    ICommand ApplyROICommand { get; }
    SettingsEntryUIntVM RegionHeightValue { get; }
    SettingsEntryUIntVM RegionWidthValue { get; }
    SettingsEntryUIntVM RegionXValue { get; }
    SettingsEntryUIntVM RegionYValue { get; }
}
