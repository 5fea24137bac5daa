/*
 * The launch monitor setup page: the selected receiver, connect and test-shot commands, connection
 * state, a settable CanGoNext flag, and three settable receiver-kind selection flags.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.SetupWizard;

using ILaunchMonitorReceiver = MelraLin.Collect.Core.LaunchMonitor.ILaunchMonitorReceiver;

public interface ISetupLaunchMonitorVM
{
    ILaunchMonitorReceiver SelectedReceiver { get; }

    ICommand HitTestShotCommand { get; }
    ICommand ConnectCommand { get; }

    bool CanGoNext { get; set; }
    bool IsConnected { get; }

    bool IsTrackManSelected { get; set; }
    bool IsBriteTixSelected { get; set; }
    bool IsGaldaRioSelected { get; set; }
}
