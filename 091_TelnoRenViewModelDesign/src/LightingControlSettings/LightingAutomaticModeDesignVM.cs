/*
 * Supplies fixed sample values for the automatic lighting mode so a designer can render it: two
 * slider view models are built once in the constructor, and resetting does nothing.
 */
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

namespace TelnoRen.ViewModel.Design.LightingControlSettings
{
	public class LightingAutomaticModeDesignVM : ILightingAutomaticModeVM
	{
		public LightingAutomaticModeDesignVM()
		{
			// Both sliders are created once here and never replaced, because the properties are
			// get-only; the constructor arguments are the only place to change the sample values.
			AutoDimDurationSeconds = new SliderDesignVM<double>(4, 20, 6, 2, true);
			AutoDimDelaySeconds = new SliderDesignVM<double>(0, 5, 1, .5, true);
		}

		public ISliderVM<double> AutoDimDurationSeconds { get; }
		public ISliderVM<double> AutoDimDelaySeconds { get; }

		public void ResetToDefaults()
		{
			// Dummy design implementation has nothing to do
		}
	}
}
