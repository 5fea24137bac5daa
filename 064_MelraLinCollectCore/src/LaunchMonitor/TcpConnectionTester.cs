/*
 * Tests whether a TCP connection to an endpoint can be opened by connecting and closing at once;
 * any exception counts as failure.
 */
namespace MelraLin.Collect.Core.LaunchMonitor;

using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

public sealed class TcpConnectionTester : ITcpConnectionTester
{
    public bool TryConnect(IPEndPoint ipEndPoint)
    {
        try
        {
            using var tcpClient = new TcpClient();
            tcpClient.Connect(ipEndPoint);
            tcpClient.Close();

            return true;
        }
        catch (Exception)
        {
            // ignored
        }

        return false;
    }

    /// <summary>
    /// Async variant that returns the endpoint itself on success and null on any failure, so
    /// results can be filtered by non-null.
    /// </summary>
    public async Task<IPEndPoint?> TryConnectAsync(IPEndPoint ipEndPoint)
    {
        try
        {
            using var tcpClient = new TcpClient();
            await tcpClient.ConnectAsync(ipEndPoint);
            tcpClient.Close();

            return ipEndPoint;
        }
        catch (Exception)
        {
            // ignored
        }
        return null;
    }

    public void Dispose()
    {
    }
}
