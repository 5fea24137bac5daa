using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace MelraLin.Collect.Core.LaunchMonitor;

public sealed class PingService : IPingService, IDisposable
{
    private readonly Ping _ping = new();
    private bool _isDisposed;

    public bool TryPing(IPEndPoint ipEndPoint)
    {
        try
        {
            // Loopback counts as reachable without sending a packet.
            if (IPAddress.IsLoopback(ipEndPoint.Address))
            {
                return true;
            }

            // A 100 ms timeout suits devices on the local network; slower hosts are reported as
            // unreachable.
            PingReply reply = _ping.Send(ipEndPoint.Address, 100);

            if (reply is not null && reply.Status == IPStatus.Success)
            {
                return true;
            }
        }
        catch (Exception)
        {
            // Ignore any exception here
        }

        return false;
    }
    /// <summary>
    /// Returns the endpoint itself on success so results from many parallel pings can be filtered
    /// by non-null. A single Ping instance rejects overlapping async sends, so each call uses its
    /// own instance.
    /// </summary>
    public async Task<IPEndPoint?> TryPingAsync(IPEndPoint ipEndPoint)
    {
        try
        {
            if (IPAddress.IsLoopback(ipEndPoint.Address))
            {
                return ipEndPoint;
            }

            using Ping ping = new();
            PingReply reply = await ping.SendPingAsync(ipEndPoint.Address, 100);

            if (reply is not null && reply.Status == IPStatus.Success)
            {
                return ipEndPoint;
            }
        }
        catch (Exception)
        {
            // Ignore any exception here
        }

        return null;
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            // Set in finally so a second Dispose is a no-op even if disposing the Ping threw.
            _ping.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
