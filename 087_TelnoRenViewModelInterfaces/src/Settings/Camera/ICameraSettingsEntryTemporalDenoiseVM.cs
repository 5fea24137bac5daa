/*
 * Exposes a temporal denoise filter's settings: six float entries that include a minimum and
 * maximum blend pair, a boolean choice of filtered history, typed debug-mode and profile
 * selections, settable Enable and IsExpanded flags, and a reset command.
 */
using MelraLin.Video.Core;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera
{
    public interface ICameraSettingsEntryTemporalDenoiseVM
    {
        SettingsEntryFloatVM Strength { get; }

        SettingsEntryFloatVM SigmaMotion { get; }

        SettingsEntryFloatVM MinBlend { get; }

        SettingsEntryFloatVM MaxBlend { get; }

        SettingsEntryFloatVM ClampK { get; }

        SettingsEntryFloatVM EdgeStop { get; }

        SettingsEntryBoolVM UseFilteredHistory { get; }

        SettingsEntryEnumerationVM<VideoTemporalDenoiseDebugModeEnum> DebugMode { get; }

        SettingsEntryEnumerationVM<VideoTemporalDenoiseProfileEnum> Profile { get; }

        bool Enable { get; set; }

        bool IsExpanded { get; set; }

        ICommand ResetToDefaultsCommand { get; }
    }
}
