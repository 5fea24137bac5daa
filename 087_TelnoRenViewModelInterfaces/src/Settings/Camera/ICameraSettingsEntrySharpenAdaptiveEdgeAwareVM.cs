/*
 * Gathers an adaptive edge-aware sharpen filter's parameters for binding. It has an integer
 * radius, eight float entries and typed selections for filter mode and profile, all get-only.
 * Settable Enable and IsExpanded flags and a reset command complete it.
 */
using MelraLin.Video.Core;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera
{
    public interface ICameraSettingsEntrySharpenAdaptiveEdgeAwareVM
    {
        SettingsEntryIntVM Radius { get; }

        SettingsEntryFloatVM SigmaSpatial { get; }

        SettingsEntryFloatVM SigmaRange { get; }

        SettingsEntryFloatVM Epsilon { get; }

        SettingsEntryFloatVM EdgeAdapt { get; }

        SettingsEntryFloatVM SlopeBoost { get; }

        SettingsEntryFloatVM Strength { get; }

        SettingsEntryFloatVM SaturationGuard { get; }

        SettingsEntryFloatVM NoiseSigma { get; }

        SettingsEntryEnumerationVM<AdaptiveFilterMode> FilterMode { get; }

        SettingsEntryEnumerationVM<AdaptiveEdgeAwareSharpenProfile> Profile { get; }

        bool Enable { get; set; }

        bool IsExpanded { get; set; }

        ICommand ResetToDefaultsCommand { get; }
    }
}
