/*
 * Design-time settings for the Qualisys Track Manager connection. The options panel and the
 * trigger are switched on, and the constructor sets a sample server address, a password and a
 * not-connected label. The connect and discover commands are never assigned and stay null.
 */
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Menu.HardwareSettings;

namespace TelnoRen.ViewModel.Design
{
    public class QualisysTrackManagerSettingsDesignVM : IQualisysTrackManagerSettingsVM

    {
        public bool ShowQualisysTrackManagerOptions { get; set; }
        public string Password { get; set; }
        public string ServerIP { get; set; }

        public bool UseQualisysTrackManagerTrigger { get; set; }

        public ICommand ConnectCommand { get; private set; }
        public ICommand DiscoverCommand { get; private set; }
        public QualisysTrackManagerSettingsDesignVM()
        {
            ShowQualisysTrackManagerOptions = true;
            UseQualisysTrackManagerTrigger = true;
            Password = "password123";
            ServerIP = "127.0.0.1";
            ConnectivityLabelText = "(Not connected)";
        }
        public string ConnectivityLabelText { get; }
    }
}
