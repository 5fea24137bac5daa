/*
 * Stands in for the launch-monitor setup page at design time, and its empty constructor leaves
 * everything at defaults: SelectedReceiver and both commands are null, and IsConnected, CanGoNext
 * and the three device flags are false. SelectedReceiver, the commands and IsConnected have
 * private setters that nothing here calls, so they never change. CanGoNext and the device flags
 * have public setters that a binding can toggle.
 */
using System.Windows.Input;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel;
using TelnoRen.ViewModel.Interfaces.SetupWizard;

namespace TelnoRen.ViewModel.Design.SetupWizard
{
    public sealed class SetupLaunchMonitorDesignVM : ISetupLaunchMonitorVM
    {
        public SetupLaunchMonitorDesignVM()
        {
            
        }

        public ILaunchMonitorReceiver SelectedReceiver
        {
            get;
            private set;
        }

        public ICommand HitTestShotCommand
        {
            get;
            private set;
        }

        public bool CanGoNext
        {
            get;
            set;
        }

        public ICommand ConnectCommand
        {
            get;
            private set;
        }
        
        public bool IsConnected
        {
            get;
            private set;
        }

        public bool IsTrackManSelected
        {
            get;
            set;
        }

        public bool IsBriteTixSelected
        {
            get;
            set;
        }

        public bool IsGaldaRioSelected
        {
            get;
            set;
        }
    }
}
