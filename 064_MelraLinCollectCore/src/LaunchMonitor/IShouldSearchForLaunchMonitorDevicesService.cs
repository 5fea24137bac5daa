/*
 * Streams bool values on whether to search for launch monitor devices; TryConnect takes a receiver
 * and returns an IDisposable.
 */
namespace MelraLin.Collect.Core.LaunchMonitor;

public interface IShouldSearchForLaunchMonitorDevicesService : IObservable<bool>
{
    IDisposable TryConnect(ILaunchMonitorReceiver receiver);
}
