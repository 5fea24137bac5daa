using TelnoRen.Collect.Interfaces;
using TelnoRen.Collect.Interfaces.Events.LaunchMonitor;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB.Entities.LaunchMonitor;

namespace TelnoRen.Model.Hardware.LaunchMonitor
{
    #region Events

    /// <summary>
    /// Raised with the data of one stroke from the launch monitor.
    /// </summary>
    public delegate void StrokeDelegate(LaunchMonitorData launchMonitorData);

    #endregion Events
}
