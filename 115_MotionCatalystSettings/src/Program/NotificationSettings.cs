using System;
using System.Collections.Generic;

namespace MotionCatalyst.Settings.Program;

[Serializable]
public class NotificationSettings : SettingsFile<NotificationSettings>
{
    public NotificationSettings()
    {
        NotifyBetaVersions = false;
    }

    public bool NotifyBetaVersions { get; set; }

    /// <summary>
    /// When true, suppress the launch-monitor-disconnected alert for the user.
    /// </summary>
    public bool SuppressLaunchMonitorDisconnected { get; set; }

    /// <summary>
    /// The setter is internal, so outside this assembly entries are changed through the list rather
    /// than by replacing it.
    /// </summary>
    public List<HighlightFeatureSetting> HighlightedFeatures { get; internal set; } = [];
}
