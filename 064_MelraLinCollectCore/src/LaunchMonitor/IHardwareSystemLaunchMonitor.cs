using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel;

namespace MelraLin.Collect.Core.LaunchMonitor {
    /// <summary>
    /// A launch monitor integration: its devices are found by the connectivity service and deliver
    /// shot data through receivers made by the receiver factory.
    /// </summary>
    public interface IHardwareSystemLaunchMonitor
        : IHardwareSystemReceiver<LaunchMonitorTypeEnum, LaunchMonitorIdentifier, LaunchMonitorAddress, ILaunchMonitorReceiver>,
          ISystemComponent
    {
    }
}
