/*
 * Presents a pressure pad settings view model that is licensed, enabled and reported as connected,
 * with fixed status strings. StanceEnabledCheckBoxContent and ConnectCommand are not set by the
 * constructor and keep their null defaults.
 */
using TelnoRen.Common;
using TelnoRen.ViewModel.Interfaces;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    public class PressurePadSettingsDesignVM : IPressurePadSettingsVM
    {
        public PressurePadSettingsDesignVM()
        {
            LicenseStanceSensorsEnabled = true;
            StanceIsEnabled = true;
            IsConnected = true;

            StanceConnectionStatusDescription = "Connection Status: ";
            // The status value and its label carry the same text. Only the description carries the
            // "Connection Status: " prefix, and nothing is joined to it the way the force plate
            // model does.
            StanceConnectionStatus = "Connection status";
            StanceConnectionStatusLabel = "Connection status";

        }
        public bool LicenseStanceSensorsEnabled
        {
            get;
            set;
        }

        public bool StanceIsEnabled
        {
            get;
            set;
        }

        public string StanceEnabledCheckBoxContent
        {
            get;
            set;
        }

        public string StanceConnectionStatusLabel
        {
            get;
            set;
        }

        public string StanceConnectionStatusDescription
        {
            get;
            set;
        }

        public bool IsConnected
        {
            get;
            set;
        }

        public string StanceConnectionStatus
        {
            get;
            set;
        }

        public ICommand ConnectCommand
        {
            get;
            set;
        }
    }
}
