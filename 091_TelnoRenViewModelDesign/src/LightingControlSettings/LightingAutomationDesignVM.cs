using System.Windows.Input;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

namespace TelnoRen.ViewModel.Design.LightingControlSettings
{
	/// <summary>
	/// Holds a fixed automation state for design-time display: automatic mode is switched on, and
	/// the other two modes are off. It also exposes sample sub-view-models for the automatic and
	/// semi-automatic settings. Nothing changes after construction, because every flag and child
	/// property is get-only.
	/// </summary>
	public class LightingAutomationDesignVM : ILightingAutomationVM
	{
		public LightingAutomationDesignVM()
		{
			// Only one of the three mode flags is true. They cannot be changed later, so the
			// preview always shows automatic mode as selected.
			IsAutomaticModeEnabled = true;
			IsSemiAutomaticModeEnabled = false;
			IsManualModeEnabled = false;

			// The semi-automatic child comes from a sibling design class; the automatic child is
			// the slider sample defined alongside this one.
			LightingAutomaticMode = new LightingAutomaticModeDesignVM();
			LightingSemiAutomaticMode = new LightingSemiAutomaticModeDesignVM();
		}

		// Initially start off with Automatic Mode ON
		public bool IsManualModeEnabled { get; }

		public bool IsSemiAutomaticModeEnabled { get; }

		public bool IsAutomaticModeEnabled { get; }

		public ILightingAutomaticModeVM LightingAutomaticMode { get; }

		public ILightingSemiAutomaticModeVM LightingSemiAutomaticMode { get; }

		public ICommand SetManualModeCommand { get; private set; }

		public ICommand SetSemiAutomaticModeCommand { get; private set; }

		public ICommand SetAutomaticModeCommand { get; private set; }

		public void ResetToDefaults()
		{
			// Dummy design implementation has nothing to do
		}
	}
}
