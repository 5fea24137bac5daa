/*
 * Adds TCP handling to the launch monitor connectivity service. Subclasses supply the candidate
 * endpoints and the mappings between endpoints, addresses and identifiers, while this class parses
 * address text into an endpoint and opens and closes TcpClient connections. Connect chains
 * AddressToEndPoint, then SafeConnect, then a disposable wrapper whose disposal runs SafeClose, so
 * the caller owns the returned connection and ends it by disposing it.
 */
using MotionCatalyst.Logging;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.TimeLine;
using MelraLin.Utils;
using DynamicData;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Disposables;

namespace MelraLin.Collect.Core.LaunchMonitor;

public abstract class LaunchMonitorConnectivityServiceNetworkBase : LaunchMonitorConnectivityServiceBase,
    IDisposable, ILaunchMonitorNetworkClientConnectionFactory
{
    /// <summary>
    /// Set as TcpClient.ReceiveTimeout, so a blocking read on a client made here fails after 5
    /// seconds without data.
    /// </summary>
    private const int ReceiveTimeoutMilliseconds = 5000;
    protected abstract IObservableList<IPEndPoint> PossibleEndPoints { get; }

    public abstract override ILaunchMonitorReceiver? TryCreateReceiver(
        LaunchMonitorIdentifier identifier);

    public abstract override LaunchMonitorAddress? TryGetAddress(
        LaunchMonitorIdentifier identifier);

    protected abstract LaunchMonitorIdentifier AddressToIdentifier(
        LaunchMonitorAddress address);

    protected abstract LaunchMonitorAddress EndPointToAddress(
        IPEndPoint endPoint);

    /// <summary>
    /// Text of the form IP:port parses to that endpoint; null or unparsable text gives null, which
    /// SafeConnect then rejects with ArgumentNullException.
    /// </summary>
    public static IPEndPoint? AddressToEndPoint(LaunchMonitorAddress address)
    {
        if (address.Address is null)
        {
            return null;
        }

        if (!IPEndPoint.TryParse(address.Address, out IPEndPoint? endPoint))
        {
            return null;
        }

        return endPoint;
    }

    public IValuedDisposable<TcpClient> Connect(LaunchMonitorIdentifier id, LaunchMonitorAddress address)
    {
        // Throws when the address does not parse or the connection fails, so no wrapper is ever
        // made for a connection that was never opened.
        TcpClient tcpClient = SafeConnect(AddressToEndPoint(address));
        return new ValuedCompositeDisposable<TcpClient>(tcpClient, Disposable.Create(tcpClient, SafeClose));
    }

    protected static TcpClient SafeConnect(IPEndPoint? endPoint)
    {
        ArgumentNullException.ThrowIfNull(endPoint);

        TcpClient client = new() { ReceiveTimeout = ReceiveTimeoutMilliseconds };

        client.Connect(endPoint.Address, endPoint.Port);

        if (client.Client is null)
        {
            throw new InvalidOperationException("Client property was null after connecting.");
        }

        if (!client.Connected)
        {
            throw new InvalidOperationException("Connected property was false after connecting.");
        }

        // KeepAlive has the operating system probe an idle connection, so a silently dropped peer
        // eventually shows up as a socket error.
        client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);

        return client;
    }

    /// <summary>
    /// Failures are logged, not thrown, because this runs during the wrapper's disposal; a client
    /// that is no longer connected is returned from without being closed.
    /// </summary>
    protected static void SafeClose(TcpClient? tcpClient)
    {
        if (tcpClient is null)
        {
            return;
        }

        try
        {
            Socket socket = tcpClient.Client;

            if (!tcpClient.Connected || socket.RemoteEndPoint is null)
            {
                return;
            }

            Log.Collect.Debug($"Closing connection to [{socket.RemoteEndPoint}].");

            tcpClient.Close();
            tcpClient.Dispose();
        }
        catch (Exception e)
        {
            Log.Collect.Warn(e, "Exception occurred.");
        }
    }
}
