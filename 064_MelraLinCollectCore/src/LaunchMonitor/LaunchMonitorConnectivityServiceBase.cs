/*
 * Makes the launch monitor connectivity service a hardware connectivity service that also builds
 * receivers, and leaves receiver creation to subclasses.
 */
using MotionCatalyst.Logging;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.TimeLine;
using MelraLin.Utils;
using DynamicData;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using System;
using System.Net.Sockets;
using System.Reactive.Disposables;
namespace MelraLin.Collect.Core.LaunchMonitor;

public abstract class LaunchMonitorConnectivityServiceBase
    : HardwareSystemConnectivityServiceBase<LaunchMonitorTypeEnum, LaunchMonitorIdentifier, LaunchMonitorAddress>,
      IHardwareSystemReceiverFactory<LaunchMonitorIdentifier, ILaunchMonitorReceiver>
{
    /// <summary>
    /// Passes an empty list of device types to the base class.
    /// </summary>
    protected LaunchMonitorConnectivityServiceBase()
        : base(Array.Empty<LaunchMonitorTypeEnum>())
    { }

    public abstract ILaunchMonitorReceiver? TryCreateReceiver(LaunchMonitorIdentifier identifier);
}
