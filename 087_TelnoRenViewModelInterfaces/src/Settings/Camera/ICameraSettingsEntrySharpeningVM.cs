/*
 * Holds sharpening settings as a mode enumeration with one strength value. A custom set gives luma
 * and chroma amounts, each with separate X and Y integer sizes. Settable Enable and UseCustom
 * flags and a reset command complete it.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera
{
    public interface ICameraSettingsEntrySharpeningVM
    {
        SettingsEntryFloatVM CustomChromaAmount { get; }

        SettingsEntryIntVM CustomChromaSizeX { get; }

        SettingsEntryIntVM CustomChromaSizeY { get; }

        SettingsEntryFloatVM CustomLumaAmount { get; }

        SettingsEntryIntVM CustomLumaSizeX { get; }

        SettingsEntryIntVM CustomLumaSizeY { get; }

        SettingsEntryFloatVM DefaultModeStrength { get; }

        bool Enable { get; set; }

        SettingsEntryEnumerationVM Modes { get; }

        ICommand ResetToDefaultsCommand { get; }

        bool UseCustom { get; set; }
    }
}
