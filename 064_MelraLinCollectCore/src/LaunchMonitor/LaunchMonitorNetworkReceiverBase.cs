/*
 * Keeps a TCP connection to a launch monitor open and hands whatever text arrives on it to a
 * derived class's MessageReceived. Connect gets a client from the connection factory and starts a
 * long-running worker. The worker polls the socket every 50 ms, reads all waiting bytes as UTF-8,
 * and reconnects through the same factory after a failure. Derived classes assign the protected
 * state properties, and each property raises its own event only when its value changes. _syncRoot
 * guards the client, which the worker, Connect, Disconnect and Dispose all touch.
 */
using MotionCatalyst.Logging;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Utils.Extensions;
using LiquidState;
namespace MelraLin.Collect.Core.LaunchMonitor;

public abstract partial class LaunchMonitorNetworkReceiverBase : ILaunchMonitorReceiver
{
    /// <summary>
    /// A default UTF8Encoding substitutes a replacement character for invalid byte sequences
    /// instead of throwing.
    /// </summary>
    private static readonly UTF8Encoding Encoding = new();
    private readonly ILaunchMonitorNetworkClientConnectionFactory _connectionFactory;
    private readonly TimeProvider _timeProvider;
    private bool _isDisposed;
    /// <summary>
    /// Guards _tcpClient, _cts and _dataTask, which Connect, Disconnect and Dispose change from
    /// caller threads; the worker also replaces _tcpClient when it reconnects.
    /// </summary>
    private readonly System.Threading.Lock _syncRoot = new();
    private IValuedDisposable<TcpClient>? _tcpClient;
    private CancellationTokenSource? _cts;
    private Task? _dataTask;
    private LaunchData? _launchData;
    private SensorState? _sensorState;
    private StrokeConditions? _strokeConditions;
    private StrokeData? _strokeData;
    private TrackerState _trackerState;

    protected LaunchMonitorNetworkReceiverBase(
        LaunchMonitorIdentifier identifier,
        LaunchMonitorAddress address,
        ILaunchMonitorNetworkClientConnectionFactory connectionFactory,
        LaunchMonitorMetadata metadata,
        TimeProvider? timeProvider = null
        )
    {
        Identifier = identifier;
        Address = address;
        // The field is already null, so this assignment raises no OnStrokeConditionsChanged event.
        StrokeConditions = null;
        _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
        Metadata = metadata;
        _timeProvider = timeProvider ?? TimeProvider.System;
    }

    public LaunchMonitorMetadata Metadata { get; }

    public void Arm()
    {
    }

    public void Disarm()
    {
    }

    public void Connect()
    {
        // The factory call blocks and may throw; if it throws, the fields keep their earlier
        // values and no worker starts.
        using (_syncRoot.EnterScope())
        {
            _tcpClient = _connectionFactory.Connect(Identifier, Address);
            _cts = new CancellationTokenSource();

            // LongRunning gives the polling loop its own thread instead of a pool thread.
            _dataTask = Task.Factory.StartNew(
                            () => DataLoopAsync(_tcpClient.Value, _cts.Token),
                            _cts.Token,
                            TaskCreationOptions.LongRunning,
                            TaskScheduler.Default);
        }
    }

    public void Disconnect()
    {
        Task? dataTask;
#pragma warning disable CA1849
        using (_syncRoot.EnterScope())
#pragma warning restore CA1849
        {
            // With no connection there is nothing to stop, and no Disconnected event is raised.
            if (_tcpClient is null)
            {
                return;
            }

            // The token is cancelled before the connection is disposed, so the worker treats the
            // resulting read or socket failure as a requested stop rather than a lost connection.
            _cts!.Cancel();
            _tcpClient.Dispose();

            dataTask = _dataTask;
        }

        // The wait happens outside the lock because the worker's reconnect branch takes the same
        // lock before it checks the token.
        try
        {
            dataTask?.Wait();
        }
        catch
        {
            // Ignore propagated task exceptions
        }
        finally
        {
            // Raised even if the wait fails. The worker's own finally also raises Disconnected,
            // with DisconnectByUser once the token is cancelled.
            Disconnected?.Invoke(DisconnectReasonEnum.DisconnectByUser);
        }
    }

    public event Action<DisconnectReasonEnum>? Disconnected;

    public event Action? OnLaunchData;

    public event Action<string>? OnRawDataReceived;

    public event Action? OnSensorStateChanged;

    public event Action? OnStrokeConditionsChanged;

    public event Action? OnStrokeData;

    public event Action? OnTrackerStateChanged;

    public LaunchMonitorAddress Address { get; }

    public LaunchMonitorIdentifier Identifier { get; }

    /// <summary>
    /// Each state setter compares the new value with the stored one and raises its event only on a
    /// change. The four nullable properties compare with ReferenceEquals, so a new object with
    /// equal contents still raises the event; TrackerState compares with ==.
    /// </summary>
    public LaunchData? LaunchData
    {
        get => _launchData;
        protected set
        {
            if (ReferenceEquals(_launchData, value))
            {
                return;
            }

            _launchData = value;
            OnLaunchData?.Invoke();
        }
    }

    public SensorState? SensorState
    {
        get => _sensorState;
        protected set
        {
            if (ReferenceEquals(_sensorState, value))
            {
                return;
            }

            _sensorState = value;
            OnSensorStateChanged?.Invoke();
        }
    }

    public StrokeConditions? StrokeConditions
    {
        get => _strokeConditions;
        protected set
        {
            if (ReferenceEquals(_strokeConditions, value))
            {
                return;
            }

            _strokeConditions = value;
            OnStrokeConditionsChanged?.Invoke();
        }
    }

    public StrokeData? StrokeData
    {
        get => _strokeData;
        protected set
        {
            if (ReferenceEquals(_strokeData, value))
            {
                return;
            }

            _strokeData = value;
            OnStrokeData?.Invoke();
        }
    }

    public TrackerState TrackerState
    {
        get => _trackerState;
        protected set
        {
            if (_trackerState == value)
            {
                return;
            }

            _trackerState = value;
            OnTrackerStateChanged?.Invoke();
        }
    }

    /// <summary>
    /// Read under the lock because the worker may replace the client during a reconnect; the result
    /// is null before Connect and after Dispose.
    /// </summary>
    protected IPEndPoint? ConnectedEndPoint
    {
        get
        {
            using (_syncRoot.EnterScope())
            {
                return (IPEndPoint?)_tcpClient?.Value.Client.RemoteEndPoint;
            }
        }
    }

    /// <summary>
    /// Stops the worker and releases the connection without raising Disconnected itself. The flag
    /// is set in finally, so later calls do nothing even if this one threw.
    /// </summary>
    public void Dispose()
    {
        try
        {
            if (_isDisposed)
            {
                return;
            }

            _cts?.Cancel();

            try
            {
                _dataTask?.Wait();
            }
            catch
            {
                // Ignore propagated task exceptions
            }

            using (_syncRoot.EnterScope())
            {
                _tcpClient?.Dispose();
                _tcpClient = null;
            }

            _cts?.Dispose();
            _cts = null;
        }
        finally
        {
            _isDisposed = true;
        }
    }

    private static void LogMessage(string? message, IPEndPoint? remoteEndPoint)
    {
        if (message is null || remoteEndPoint is null)
        {
            return;
        }

        Log.Collect.Trace($"Endpoint [{message.StringFormatEscape()}]: {remoteEndPoint.ToString().StringFormatEscape()}");
    }

    /// <summary>
    /// The poll has a zero timeout. If it reports readable while a one-byte peek returns 0, the
    /// peer has closed the connection; peeking leaves any waiting data in place for the next read.
    /// </summary>
    private static bool TestConnection(TcpClient tcpClient)
    {
        // Poll returns true if
        // 1. There is some data available at the receiver side
        // 2. The connection is closed, reset or terminated
        if (tcpClient.Client.Poll(0, SelectMode.SelectRead)
            && tcpClient.Client.Receive([0], SocketFlags.Peek) == 0)
        {
            Log.Collect.Warn("Connection closed, reset or terminated");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Reads every byte already waiting on the stream and decodes them as one string; null when no
    /// byte could be read.
    /// </summary>
    private static string? ReadStringOrDefault(NetworkStream stream, System.Text.Encoding encoding, CancellationToken token)
    {
        var buffer = new byte[4096];
        using var received = new System.IO.MemoryStream();

        // Bytes are read only while the stream reports data waiting, so one result can hold
        // several device messages or only part of one.
        while (!token.IsCancellationRequested && stream.DataAvailable)
        {
            int count = stream.Read(buffer, 0, buffer.Length);
            if (count == 0)
            {
                break;
            }

            received.Write(buffer, 0, count);
        }

        return received.Length == 0
            ? null
            : encoding.GetString(received.GetBuffer(), 0, (int)received.Length);
    }

    /// <summary>
    /// Runs on the worker thread until the token is cancelled, the client is gone or disconnected,
    /// or the peer closes the connection, and raises Disconnected once on the way out.
    /// </summary>
    private async Task DataLoopAsync(TcpClient? tcpClient, CancellationToken token)
    {
        // Shared by every reconnect and never reset, so the loop makes at most two attempts in
        // total. For example, if the first attempt fails and the second succeeds, the next loss
        // finds the count at 2 and gives up at once.
        int reconnectionTryCount = 0;

        try
        {
            while (!token.IsCancellationRequested && tcpClient is { Connected: true })
            {
                try
                {
                    string? data = null;
                    IPEndPoint? remoteEndPoint = null;

                    try
                    {
                        NetworkStream stream = tcpClient.GetStream();

                        // A closed connection ends the loop, and the finally reports it as
                        // ConnectionLost unless the token was cancelled.
                        if (!TestConnection(tcpClient))
                        {
                            return;
                        }

                        if (tcpClient.Available > 0)
                        {
                            data = ReadStringOrDefault(stream, Encoding, token);

                            if (!string.IsNullOrEmpty(data))
                            {
                                remoteEndPoint = (IPEndPoint?)tcpClient.Client.RemoteEndPoint;
                            }
                        }
                    }
                    catch (Exception e) when (token.IsCancellationRequested)
                    {
                        // A failure while a stop is under way, such as a read on a connection
                        // Disconnect has just disposed, ends the loop instead of starting a
                        // reconnect.
                        Log.Collect.Debug(e, "Connection call failed while the receiver was disconnecting.");
                        return;
                    }

                    if (!string.IsNullOrEmpty(data))
                    {
                        LogMessage(data, remoteEndPoint);
                        MessageReceived(data);
                        OnRawDataReceived?.Invoke(data);
                    }

                    // The 50 ms pause sets the polling rate; cancelling the token makes the delay
                    // throw OperationCanceledException, which ends the loop.
                    await Task.Delay(
                        TimeSpan.FromMilliseconds(50),
                        _timeProvider,
                        token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (SocketException socketException)
                {
                    // Socket errors and, below, all other exceptions take the same path. Under the
                    // lock, the loop gives up if a stop was requested; otherwise it drops the old
                    // connection and asks the factory again.
                    Log.Collect.Warn(socketException, "Lost connection. Trying to reconnect.");

                    using (_syncRoot.EnterScope())
                    {
                        if (token.IsCancellationRequested)
                        {
                            Log.Collect.Debug("Not reconnecting: the receiver is disconnecting.");
                            return;
                        }

                        _tcpClient?.Dispose();

                        // If reconnecting fails, _tcpClient is left null and continue returns to
                        // the loop test, which still holds the previous, disposed client.
                        if (!TryConnect(out _tcpClient))
                        {
                            Log.Collect.Debug("Failed to reconnect");
                            continue;
                        }

                        tcpClient = _tcpClient?.Value;
                    }
                }
                catch (Exception exception)
                {
                    Log.Collect.Error(exception, "Unknown exception occurred. Trying to reconnect.");

                    using (_syncRoot.EnterScope())
                    {
                        if (token.IsCancellationRequested)
                        {
                            Log.Collect.Debug("Not reconnecting: the receiver is disconnecting.");
                            return;
                        }

                        _tcpClient?.Dispose();

                        if (!TryConnect(out _tcpClient))
                        {
                            Log.Collect.Debug("Failed to reconnect");
                            continue;
                        }

                        tcpClient = _tcpClient?.Value;
                    }
                }
            }
        }
        finally
        {
            Log.Collect.Warn("Worker loop exiting.");
            // The reason depends on whether the stop was requested: a cancelled token counts as a
            // user request, any other exit as a lost connection.
            Disconnected?.Invoke(token.IsCancellationRequested
                ? DisconnectReasonEnum.DisconnectByUser
                : DisconnectReasonEnum.ConnectionLost);
        }


        // Calls the factory while the shared counter is below two, logging each failure at trace
        // level.
        bool TryConnect(out IValuedDisposable<TcpClient>? newClient)
        {
            const int maximumAttempts = 2;

            while (reconnectionTryCount++ < maximumAttempts)
            {
                try
                {
                    newClient = _connectionFactory.Connect(Identifier, Address);
                    return true;
                }
                catch (Exception e)
                {
                    Log.Collect.Trace(e, "Failed to connect");
                }
            }

            newClient = null;
            return false;
        }
    }

    /// <summary>
    /// Called on the worker thread with each non-empty decoded chunk, before OnRawDataReceived is
    /// raised.
    /// </summary>
    protected abstract void MessageReceived(string message);
}
