/*
 * Contract for an image sharpening view model with settable enable, show-edges and custom-mode
 * toggles, a list of modes and a reset-to-defaults command. It carries separate chroma and luma
 * amounts with integer X and Y sizes, plus a default-mode strength.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ICameraSettingsEntrySharpeningVM
    {
        SettingsEntryMinMaxValueVM<float> CustomChromaAmount { get; }
        SettingsEntryMinMaxValueVM<int> CustomChromaSizeX { get; }
        SettingsEntryMinMaxValueVM<int> CustomChromaSizeY { get; }
        SettingsEntryMinMaxValueVM<float> CustomLumaAmount { get; }
        SettingsEntryMinMaxValueVM<int> CustomLumaSizeX { get; }
        SettingsEntryMinMaxValueVM<int> CustomLumaSizeY { get; }
        /// <summary>
        /// This strength sits beside the Custom* entries, and UseCustom is the flag that picks
        /// between the two sets.
        /// </summary>
        SettingsEntryMinMaxValueVM<float> DefaultModeStrength { get; }
        bool Enable { get; set; }
        bool EnableShowEdges { get; set; }
        SettingsEntryListValueVM<string> Modes { get; }
        ICommand ResetToDefaultsCommand { get; }
        bool UseCustom { get; set; }
    }
}
