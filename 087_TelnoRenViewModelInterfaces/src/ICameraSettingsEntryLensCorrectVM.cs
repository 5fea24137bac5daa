/*
 * Contract for a lens-correction view model: three float coefficients, each with minimum and
 * maximum bounds, a grid toggle, an enable toggle and a command that restores defaults.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ICameraSettingsEntryLensCorrectVM
    {
        SettingsEntryMinMaxValueVM<float> K1 { get; }
        SettingsEntryMinMaxValueVM<float> K2 { get; }
        SettingsEntryMinMaxValueVM<float> K3 { get; }
        bool ShowGrid { get; set; }
        bool Enable { get; set; }
        ICommand ResetToDefaultsCommand { get; }
    }
}
