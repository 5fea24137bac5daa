/*
 * Holds one bounded float gamma value, an enable switch and a reset command.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
	public interface ICameraSettingsEntryGammaVM
	{
		SettingsEntryMinMaxValueVM<float> Gamma { get; }
		bool Enable { get; set; }
		ICommand ResetToDefaultsCommand { get; }
	}
}
