using MelraLin.Collect.Core.LaunchMonitor;

namespace TelnoRen.Model.Interfaces;

/// <summary>
/// The live list of launch monitor devices found by the connectivity model.
/// </summary>
public interface ILaunchMonitorDevicesModel : IHardwareDevicesModel<ILaunchMonitorDevice>
{
}
