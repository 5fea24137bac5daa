/*
 * Declares the delegate type for callbacks that receive launch monitor data for a stroke.
 */
using TelnoRen.Collect.Interfaces;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Hardware.LaunchMonitor
{
    #region Events

    public delegate void StrokeDelegate(LaunchMonitorData launchMonitorData);

    #endregion Events
}
