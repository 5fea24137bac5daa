/*
 * Holds launch-monitor connection and trigger options. Only IsEnabled, IsSkyTrakLicensed,
 * LaunchMonitorType and UseAsTrigger raise SettingsChanged, and only when the assigned value
 * differs from the stored one. The addresses, ports, trigger delay and Foresight flags change
 * without raising anything.
 */
using MelraLin.Collect.Core.LaunchMonitor;

namespace TelnoRen.Model.ProgramSettings.Hardware
{
    public class LaunchMonitorSettings
    {
        /// <summary>
        /// No handler is attached at construction, so the null-conditional call in FireChanged is
        /// what keeps early raises from throwing.
        /// </summary>
        public event System.Action SettingsChanged;

        private bool _isEnabled;
        private bool _useAsTrigger;
        private bool _isSkyTrakLicensed;
        private LaunchMonitorType _launchMonitorType;

        /// <summary>
        /// These assignments go through the raising setters, but with no subscribers yet they only
        /// store values. LaunchMonitorType, both custom ports and TriggerDelayMs keep their default
        /// of 0.
        /// </summary>
        public LaunchMonitorSettings()
        {
            IsEnabled = false;
            IsSkyTrakLicensed = true;

            BriteTixIP = "127.0.0.1";
            BriteTixPort = 2492;
            BriteTixProStudioPort = 2459;
            CustomGaldaRioIP = string.Empty;
            CustomTrackmanIP = string.Empty;
            UseAsTrigger = true;
            ForesightSimWaitForShotFile = true;
            ForesightGCQuadEnableSDKLogging = false;
        }

        public string CustomGaldaRioIP { get; set; }
        public int CustomGaldaRioPort { get; set; }
        public string CustomTrackmanIP { get; set; }
        public int CustomTrackmanPort { get; set; }

        /// <summary>
        /// Assigning the current value returns early, so repeated writes of one value produce at
        /// most one event.
        /// </summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value)
                {
                    return;
                }

                _isEnabled = value;
                FireChanged();
            }
        }

        public bool IsSkyTrakLicensed
        {
            get => _isSkyTrakLicensed;
            set
            {
                if (_isSkyTrakLicensed == value)
                {
                    return;
                }

                _isSkyTrakLicensed = value;
                FireChanged();
            }
        }

        public string BriteTixIP { get; set; }
        public LaunchMonitorType LaunchMonitorType
        {
            get => _launchMonitorType;
            set
            {
                if (_launchMonitorType == value)
                {
                    return;
                }

                _launchMonitorType = value;
                FireChanged();
            }
        }
        public int BriteTixProStudioPort { get; set; }
        public int BriteTixPort { get; set; }

        public bool UseAsTrigger
        {
            get => _useAsTrigger;
            set
            {
                if (_useAsTrigger == value)
                {
                    return;
                }

                _useAsTrigger = value;
                FireChanged();
            }
        }

        public bool UseCustomGaldaRioAddress { get; set; }
        public bool UseCustomTrackmanAddress { get; set; }
        //For Foresight
        public bool ForesightSimWaitForShotFile { get; set; }
        public int TriggerDelayMs { get; set; }
        public bool ForesightGCQuadEnableSDKLogging { get; set; }

        private void FireChanged()
        {
            SettingsChanged?.Invoke();
        }
    }
}
