/*
 * Searches for launch monitors, publishes whether a search is running, tracks connectivity by
 * identifier, and creates receivers.
 */
using System;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.DomainModel.Collect;

namespace MelraLin.Collect.Core.LaunchMonitor {
    public interface ILaunchMonitorDeviceConnectivityModel : IDeviceConnectivity<LaunchMonitorIdentifier>, IDisposable
        , IReceiverFactory<LaunchMonitorIdentifier, ILaunchMonitorReceiver>
    {
        Task Search();
        
        IObservable<bool> IsSearching { get; }
    }
}
