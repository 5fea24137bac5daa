using TelnoRen.Collect.Interfaces;

namespace TelnoRen.Model.Interfaces
{
    /// <summary>
    /// Signature for events reporting a launch monitor model swap, passing the old model and then
    /// the new one.
    /// </summary>
    public delegate void LaunchMonitorHandler(ILaunchMonitorModel oldModel, ILaunchMonitorModel newDevice);
}
