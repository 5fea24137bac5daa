/*
 * Tests TCP reachability of an endpoint, either synchronously as a bool or asynchronously as a
 * nullable endpoint.
 */
using System.Net;

namespace MelraLin.Collect.Core.LaunchMonitor;

public interface ITcpConnectionTester : IDisposable
{
    public Task<IPEndPoint?> TryConnectAsync(IPEndPoint ipEndPoint);
    bool TryConnect(IPEndPoint ipEndPoint);
}
