/*
 * Pings an endpoint, either blocking with a boolean result or asynchronously returning an
 * IPEndPoint.
 */
using System;
using System.Net;
using System.Threading.Tasks;

namespace MelraLin.Collect.Core.LaunchMonitor {
    public interface IPingService : IDisposable {
        Task<IPEndPoint> TryPingAsync(IPEndPoint ipEndPoint);
        bool TryPing(IPEndPoint ipEndPoint);
    }
}
