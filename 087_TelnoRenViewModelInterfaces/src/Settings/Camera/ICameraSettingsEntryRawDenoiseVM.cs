/*
 * Exposes the controls of a raw denoise filter: a settable Enable flag, an integer radius, two
 * boolean switches, eight float tuning entries and a typed profile selection, plus a reset command
 * and disposal.
 */
using MelraLin.Video.Core;
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera
{
    public interface ICameraSettingsEntryRawDenoiseVM : IDisposable
    {
        bool Enable { get; set; }

        // Control filter parameters
        SettingsEntryIntVM Radius { get; }

        SettingsEntryBoolVM UseSigmaMap { get; }

        SettingsEntryBoolVM UseLumaGating { get; }

        // Denoise filter parameters
        SettingsEntryFloatVM NoiseSigma { get; }

        SettingsEntryFloatVM EpsK { get; }

        SettingsEntryFloatVM EdgeThreshold { get; }

        SettingsEntryFloatVM GreenWeight { get; }

        SettingsEntryFloatVM GreenDenoise { get; }

        SettingsEntryFloatVM StrengthRB { get; }

        SettingsEntryFloatVM StrengthG { get; }

        SettingsEntryFloatVM SaturationGuard { get; }

        /// <summary>
        /// Choosing a profile here and running ApplyProfileCommand are separate members, so
        /// selecting a profile and applying it are distinct actions at the interface level.
        /// </summary>
        SettingsEntryEnumerationVM<DenoiseProfile> Profile { get; }

        ICommand ResetToDefaultsCommand { get; }

        ICommand ApplyProfileCommand { get; }
    }
}
