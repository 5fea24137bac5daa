/*
 * Sensor plate version that also carries a set of named device layouts through LayoutDeviceIds.
 */
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel.Collect;

namespace MelraLin.Collect.Core.SensorPlate.Versions;

public interface ISensorPlateWithLayout : ISensorPlateVersion
{
    HashSet<DeviceLayoutWithName> LayoutDeviceIds { get; }
}
