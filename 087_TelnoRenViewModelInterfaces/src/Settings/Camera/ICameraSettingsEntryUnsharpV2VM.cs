/*
 * Exposes an unsharp filter's settings: five float entries, separate integer tap counts for X and
 * Y, a typed profile selection, settable Enable and IsExpanded flags and a reset command.
 */
using MelraLin.Video.Core;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera
{
    public interface ICameraSettingsEntryUnsharpV2VM
    {
        SettingsEntryFloatVM Sharpness { get; }

        SettingsEntryFloatVM EdgeStop { get; }

        SettingsEntryFloatVM HaloClamp { get; }

        SettingsEntryFloatVM NoiseSigma { get; }

        SettingsEntryFloatVM SaturationGuard { get; }

        SettingsEntryIntVM TapsX { get; }

        SettingsEntryIntVM TapsY { get; }

        SettingsEntryEnumerationVM<VideoUnsharpV2ProfileEnum> Profile { get; }

        bool Enable { get; set; }

        bool IsExpanded { get; set; }

        ICommand ResetToDefaultsCommand { get; }
    }
}
