/*
 * Holds one launch monitor settings state for the designer, set in the constructor and editable
 * through public setters. IsTrackManConnected and IsTrackManSelectable are true while
 * IsTrackManSelected stays false. The IsForeSight flags all stay false, and both commands are left
 * null.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
	/// <summary>
	/// Design-time launch monitor settings where two devices are connected but only GaldaRio is
	/// selected and BriteTix cannot be chosen.
	/// </summary>
	public class LaunchMonitorSettingsDesignVM : ILaunchMonitorSettingsVM
	{
		public LaunchMonitorSettingsDesignVM()
		{
            // The license and capability flags are true while IsLaunchMonitorEnabled stays false,
            // so the designer sees enabling allowed but the monitor itself off.
            LicenseLaunchMonitorEnabled = true;
			CanEnableLaunchMonitor = true;

			IsTrackManConnected = true;
			IsTrackManSelectable = true;

			IsGaldaRioConnected = true;
			IsGaldaRioSelectable = true;
			IsGaldaRioSelected = true;

			IsBriteTixSelectable = false;
		}

        public bool LicenseLaunchMonitorEnabled { get; set; }
		public bool CanEnableLaunchMonitor { get; set; }
		public bool IsTrackManSelectable { get; set; }
		public bool IsTrackManSelected { get; set; }
		public bool IsTrackManConnected { get; set; }
		public bool IsGaldaRioSelectable { get; set; }
		public bool IsGaldaRioSelected { get; set; }
		public bool IsGaldaRioConnected { get; set; }
		public bool IsLaunchMonitorEnabled { get; set; }
        public ICommand ChangeTypeCommand { get; set; }
        public ICommand EnableDisableCommand { get; set; }

	    public bool IsBriteTixSelectable { get; set; }
		public bool IsBriteTixSelected { get; set; }
		public bool IsBriteTixConnected { get; set; }

		public bool IsForeSightSelectable { get; set; }
		public bool IsForeSightSelected { get; set; }
	    public bool IsForeSightConnected { get; set; }
    }
}
