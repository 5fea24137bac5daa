namespace TelnoRen.ViewModel.Interfaces.LightingControlSettings.DesignTime
{
	using System.ComponentModel;
	using System.Windows.Input;

	/// <summary>
	/// Design-time view model for the Lighting Semi Automatic Mode
	/// </summary>
	public class LightingSemiAutomaticModeDesignVM : ILightingSemiAutomaticModeVM, INotifyPropertyChanged
	{
		/// <summary>
		/// Gets the ToggleTrigger1Command.
		/// </summary>
		/// <value>
		/// The toggle trigger1 command.
		/// </value>
		public ICommand ToggleTrigger1Command { get; private set; }

		/// <summary>
		/// Gets the ToggleTrigger2Command.
		/// </summary>
		/// <value>
		/// The toggle trigger2 command.
		/// </value>
		public ICommand ToggleTrigger2Command { get; private set; }

		/// <summary>
		/// Gets if the Trigger 1 is enabled field.
		/// </summary>
		public bool IsTrigger1Enabled { get; set; }

		/// <summary>
		/// Gets if the Trigger 2 is enabled field.
		/// </summary>
		public bool IsTrigger2Enabled { get; set; }

		/// <summary>
		/// A parameterless constructor lets XAML create this view model at design time; the toggle
		/// commands are never assigned here and stay null.
		/// </summary>
		public LightingSemiAutomaticModeDesignVM()
		{
			// Trigger 1 starts on and trigger 2 off, so the preview shows one toggle in each
			// state.
			IsTrigger1Enabled = true;
			IsTrigger2Enabled = false;
		}

		/// <summary>
		/// Resets to defaults.
		/// </summary>
		public void ResetToDefaults()
		{
		}

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
	}
}
