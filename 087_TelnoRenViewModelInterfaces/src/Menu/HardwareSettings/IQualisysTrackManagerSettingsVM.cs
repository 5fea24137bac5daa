/*
 * Holds settings for a track manager server connection: whether the options are shown, password,
 * server IP and trigger use, plus connect and discover commands and a connectivity label text.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Menu.HardwareSettings
{
    public interface IQualisysTrackManagerSettingsVM
    {
        bool ShowQualisysTrackManagerOptions { get; set; }
        string Password { get; set; }
        string ServerIP { get; set; }
        bool UseQualisysTrackManagerTrigger { get; set; }

        ICommand ConnectCommand { get; }
        ICommand DiscoverCommand { get; }
        
        string ConnectivityLabelText { get; }
    }
}
