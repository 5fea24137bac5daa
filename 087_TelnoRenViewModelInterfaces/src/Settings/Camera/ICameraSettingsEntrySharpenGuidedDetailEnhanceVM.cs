/*
 * Exposes a guided detail enhance filter's settings as four float entries, an integer radius and a
 * typed profile selection, with settable Enable and IsExpanded flags and a reset command.
 */
using MelraLin.Video.Core;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera
{
    public interface ICameraSettingsEntrySharpenGuidedDetailEnhanceVM
    {
        SettingsEntryFloatVM Strength { get; }

        SettingsEntryIntVM Radius { get; }

        SettingsEntryFloatVM Epsilon { get; }

        SettingsEntryFloatVM SaturationGuard { get; }

        SettingsEntryFloatVM NoiseSigma { get; }

        SettingsEntryEnumerationVM<GuidedDetailEnhanceProfile> Profile { get; }

        bool Enable { get; set; }

        bool IsExpanded { get; set; }

        ICommand ResetToDefaultsCommand { get; }
    }
}
