/*
 * Opens a TcpClient for a launch monitor identifier and address, and returns it inside a
 * disposable value holder.
 */
using System.Net.Sockets;
using MelraLin.Utils;

namespace MelraLin.Collect.Core.LaunchMonitor {
    public interface ILaunchMonitorNetworkClientConnectionFactory {
        IValuedDisposable<TcpClient> Connect(LaunchMonitorIdentifier id, LaunchMonitorAddress address);
    }
}
