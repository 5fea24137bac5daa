/*
 * Groups the denoise filter parameters: five bounded float values, a bounded integer window
 * radius, an on/off switch, and a command that resets them all to defaults.
 */
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
	public interface ICameraSettingsEntryDenoiseVM
	{
		SettingsEntryMinMaxValueVM<float> NoiseLevel { get; }
		SettingsEntryMinMaxValueVM<float> LerpCoefficient { get; }
		SettingsEntryMinMaxValueVM<float> WeightThreshold { get; }
		SettingsEntryMinMaxValueVM<float> CounterThreshold { get; }
		SettingsEntryMinMaxValueVM<float> GaussianSigma { get; }
		bool Enable { get; set; }
		ICommand ResetToDefaultsCommand { get; }

		SettingsEntryMinMaxValueVM<Int32> WindowRadius { get; }
	}
}
