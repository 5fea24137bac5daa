/*
 * Exposes a simple tone map as four float entries for brightness, shadow lift, highlight recovery
 * and local contrast, with a settable preset value, an enable flag and a reset command.
 */
using MelraLin.Video.Core;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera
{
    public interface ICameraSettingsEntryToneMapSimpleVM
    {
        bool Enable { get; set; }

        SettingsEntryFloatVM Brightness { get; }

        SettingsEntryFloatVM ShadowLift { get; }

        SettingsEntryFloatVM HighlightRecovery { get; }

        SettingsEntryFloatVM LocalContrast { get; }

        ToneMapSimplePreset SelectedPreset { get; set; }

        ICommand ResetToDefaultsCommand { get; }
    }
}
