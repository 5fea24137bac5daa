/*
 * Combines a receiving launch monitor device with a data device model; both Receiver and Error may
 * be null.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Collect;

namespace MelraLin.Collect.Core.LaunchMonitor {
    public interface ILaunchMonitorDevice 
        : IHardwareDeviceReceiving<LaunchMonitorIdentifier,LaunchMonitorAddress>, IDataDeviceModel
    {
        ILaunchMonitorReceiver? Receiver { get; }
        Exception? Error { get; }
    }
}
