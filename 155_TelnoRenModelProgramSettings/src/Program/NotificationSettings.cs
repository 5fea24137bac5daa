using System;

namespace TelnoRen.Model.ProgramSettings.Program {
    [Serializable]
    public class NotificationSettings : SettingsFile<NotificationSettings> {
        /// <summary>
        /// Beta notices are off by default. SuppressLaunchMonitorDisconnected starts false, so that
        /// notification shows until it is turned off.
        /// </summary>
        public NotificationSettings() {
            NotifyBetaVersions = false;
        }

        public bool NotifyBetaVersions { get; set; }

        /// <summary>
        /// This property is used to disable the 'Launch Monitor Disconnected' notification.
        /// </summary>
        public bool SuppressLaunchMonitorDisconnected { get; set; }
    }
}
