/*
 * Design-time launch monitor setup step that offers three launch monitor types in a fixed order.
 * No device is selected, the commands are null and IsConnected stays false. Only the list of
 * choices and the settable selection flags carry content.
 */
using System.Collections.Generic;
using System.Windows.Input;
using TelnoRen.Collect.Interfaces;
using TelnoRen.ViewModel.Interfaces.SetupWizard;
namespace TelnoRen.ViewModel.Interfaces.DesignTime.SetupWizard
{
    public class SetupLaunchMonitorDesignVM : ISetupLaunchMonitorVM
    {
        public SetupLaunchMonitorDesignVM()
        {
            // The order of these additions is the order in which a bound list shows the choices.
            AvailableLaunchMonitors = new List<LaunchMonitorType>();
            AvailableLaunchMonitors.Add(LaunchMonitorType.TrackMan);
            AvailableLaunchMonitors.Add(LaunchMonitorType.BriteTix);
            AvailableLaunchMonitors.Add(LaunchMonitorType.GaldaRio);
        }

        public List<LaunchMonitorType> AvailableLaunchMonitors { get; set; }

        public ILaunchMonitorDevice SelectedDevice { get; private set; }

        public ICommand HitTestShotCommand { get; private set; }

        public bool CanGoNext { get; set; }

        public ICommand ConnectCommand { get; private set; }

        public bool IsConnected { get; private set; }

        public bool IsTrackManSelected { get; set; }

        public bool IsBriteTixSelected { get; set; }

        public bool IsGaldaRioSelected { get; set; }
    }
}
