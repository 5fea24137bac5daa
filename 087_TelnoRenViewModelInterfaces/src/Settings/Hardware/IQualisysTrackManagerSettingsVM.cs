/*
 * Holds track manager connection settings: a settable password, server IP and trigger flag,
 * connect and discover commands, a connectivity label, a flag for showing the options, and
 * disposal.
 */
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings.Hardware
{
    public interface IQualisysTrackManagerSettingsVM : IDisposable
    {
        bool ShowQualisysTrackManagerOptions { get; }

        string Password { get; set; }

        string ServerIP { get; set; }

        bool UseQualisysTrackManagerTrigger { get; set; }

        ICommand ConnectCommand { get; }

        ICommand DiscoverCommand { get; }

        string ConnectivityLabelText { get; }
    }
}
