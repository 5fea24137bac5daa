using System.Net;
using System.Net.Quic;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using MelraLin.Video.MobileCamera.Security;
using MotionCatalyst.Logging;

namespace MelraLin.Video.MobileCamera.Transport;

/// <summary>
/// QUIC server for receiving camera streams from mobile clients.
/// Requires Windows 11 / Server 2022 or later.
/// </summary>
public sealed class QuicServer : IAsyncDisposable, IDisposable
{
    /// <summary>
    /// Default ALPN protocol for camera streaming.
    /// </summary>
    public const string AlpnProtocol = "camera-stream/1";

    /// <summary>
    /// Default maximum concurrent inbound bidirectional streams per connection.
    /// </summary>
    /// <remarks>
    /// The client opens at most a handful of streams per connection
    /// (control + video + audio + file transfer), and the low cap is
    /// defence-in-depth against a rogue / un-paired device trying to
    /// exhaust per-connection stream slots before authentication has
    /// a chance to reject it. #2861.
    /// </remarks>
    public const int MaxBidirectionalStreams = 10;

    /// <summary>
    /// Default maximum concurrent inbound unidirectional streams per connection.
    /// </summary>
    public const int MaxUnidirectionalStreams = 10;

    /// <summary>
    /// Event raised when a client connects.
    /// </summary>
    public event EventHandler<QuicClientConnection>? ClientConnected;

    /// <summary>
    /// Event raised when server status changes.
    /// </summary>
    public event EventHandler<string>? StatusChanged;

    /// <summary>
    /// Event raised when an error occurs.
    /// </summary>
    public event EventHandler<Exception>? Error;

    /// <summary>
    /// Gets whether the server is currently running.
    /// </summary>
    public bool IsRunning => _isRunning;

    /// <summary>
    /// Gets the port the server is listening on.
    /// </summary>
    public int Port => _port;

    private QuicListener? _listener;
    private CancellationTokenSource? _cts;
    private int _port;
    private X509Certificate2? _certificate;
    /// <summary>
    /// Set only after the listener has bound, and cleared first in both stop paths. That also ends
    /// AcceptConnectionsAsync's loop at its next check.
    /// </summary>
    private bool _isRunning;
    private bool _isDisposed;

    /// <summary>
    /// Sets the port used by the next [StartAsync].
    /// </summary>
    internal void UpdatePort(int port) => _port = port;

    /// <summary>
    /// Initializes a new QUIC server.
    /// </summary>
    /// <param name="port">Port to listen on.</param>
    public QuicServer(int port = 8765)
    {
        // UpdatePort can change this later; it takes effect on the next StartAsync.
        _port = port;
    }

    /// <summary>
    /// Checks if QUIC is supported on this platform.
    /// </summary>
    public static bool IsSupported => QuicListener.IsSupported;

    /// <summary>
    /// Starts the QUIC server.
    /// </summary>
    public async Task StartAsync()
    {
        // Repeat calls while running are no-ops, and the disposed check comes only after this one.
        if (_isRunning) return;
        ObjectDisposedException.ThrowIf(_isDisposed, this);

        if (!QuicListener.IsSupported)
        {
            throw new PlatformNotSupportedException(
                "QUIC is not supported on this platform. " +
                "Requires Windows 11/Server 2022 or later with TLS 1.3 support.");
        }

        try
        {
            // Get or create TLS certificate
            _certificate ??= TlsCertificateManager.GetOrCreateCertificate();

            // A fresh source on every start, because both stop paths dispose the previous one and
            // set the field to null.
            _cts = new CancellationTokenSource();

            // Create listener
            var options = new QuicListenerOptions
            {
                ListenEndPoint = new IPEndPoint(IPAddress.IPv6Any, _port),
                ApplicationProtocols = [new SslApplicationProtocol(AlpnProtocol)],
                ConnectionOptionsCallback = (connection, hello, _) =>
                    ValueTask.FromResult(CreateConnectionOptions())
            };

            // ListenAsync binds the UDP port here. A failure goes to the catch below, which logs
            // it, raises Error and rethrows.
            _listener = await QuicListener.ListenAsync(options, _cts.Token);
            _isRunning = true;

            StatusChanged?.Invoke(this, $"QUIC server started on port {_port}");

            // Start accepting connections
            _ = AcceptConnectionsAsync();
        }
        catch (Exception ex)
        {
            // The DiskFull helper decides how the failure is logged; the exception still reaches
            // the caller.
            DiskFull.ErrorUnlessDiskFull(Log.Video, ex, "Failed to start QUIC server");
            Error?.Invoke(this, ex);
            throw;
        }
    }

    /// <summary>
    /// Creates connection options including TLS configuration.
    /// </summary>
    private QuicServerConnectionOptions CreateConnectionOptions()
    {
        // The listener callback calls this once per incoming connection, so _certificate is read
        // at handshake time. The stream caps limit concurrently open inbound streams, not the
        // total over the connection's life.
        return new QuicServerConnectionOptions
        {
            DefaultStreamErrorCode = 0,
            DefaultCloseErrorCode = 0,
            IdleTimeout = TimeSpan.FromMinutes(5),  // Long idle timeout
            HandshakeTimeout = TimeSpan.FromSeconds(30),  // Generous handshake timeout
            MaxInboundBidirectionalStreams = MaxBidirectionalStreams,
            MaxInboundUnidirectionalStreams = MaxUnidirectionalStreams,
            ServerAuthenticationOptions = new SslServerAuthenticationOptions
            {
                ApplicationProtocols = [new SslApplicationProtocol(AlpnProtocol)],
                ServerCertificate = _certificate,
                // No client certificate is requested during the TLS
                // handshake.
                ClientCertificateRequired = false,
                CertificateRevocationCheckMode = X509RevocationMode.NoCheck
            }
        };
    }

    /// <summary>
    /// Accepts incoming connections.
    /// </summary>
    private async Task AcceptConnectionsAsync()
    {
        // The source is captured once. The stop paths set _cts to null, but this loop keeps
        // testing the instance it started with.
        var cts = _cts;
        if (cts == null) return;

        while (_isRunning && !cts.Token.IsCancellationRequested)
        {
            try
            {
                // _listener is non-null while _isRunning is true. Disposing it in a stop path
                // makes this pending accept throw.
                var connection = await _listener!.AcceptConnectionAsync(cts.Token);

                // Create client connection wrapper
                var clientConnection = new QuicClientConnection(connection);

                StatusChanged?.Invoke(this, $"Client connected from {connection.RemoteEndPoint}");

                // Kick off the connection accept loop (consumes
                // streams until disconnect). Then gate ClientConnected
                // on the client's stream-0 control stream so the
                // UI / pipeline never sees a connection that hasn't
                // completed the application handshake. #2861.
                var startTask = clientConnection.StartAsync(cts.Token);

                // Not awaited, so a slow or silent client never holds up accepting the next
                // connection.
                _ = GateClientConnectedAsync(clientConnection, startTask, cts.Token);
            }
            catch (OperationCanceledException)
            {
                // Server is shutting down: exit the accept loop cleanly.
                break;
            }
            catch (Exception ex)
            {
                // A failure on a single connection does not end the loop; only cancellation does.
                if (LogAcceptFailure(ex, Port))
                    Error?.Invoke(this, ex);
            }
        }
    }

    /// <summary>
    /// Classify a QUIC accept-loop failure and log it with the right
    /// severity. A handshake timeout is not a server fault: a client that
    /// does not complete the QUIC handshake within the configured window
    /// is logged as a warning and skipped (#2911). Returning true means
    /// the caller should still raise an outward Error event; false means
    /// the graceful-skip rule suppressed the event. #2933.
    /// </summary>
    internal static bool LogAcceptFailure(Exception ex, int port)
    {
        // A handshake timeout is logged only as a warning, and Error is not raised for it.
        if (ex is QuicException qe && qe.QuicError == QuicError.ConnectionTimeout)
        {
            Log.Video.Warn(
                ex,
                $"A client did not finish the QUIC handshake on "
                + $"UDP port {port} in time; dropping that connection attempt");
            return false;
        }
        Log.Video.Error(ex, "Error accepting connection");
        return true;
    }

    /// <summary>
    /// Gates the <see cref="ClientConnected"/> event on the client's
    /// stream-0 control stream having opened (#2861). A client that
    /// establishes QUIC but never opens its control stream would
    /// otherwise surface empty "Connected" rows in the UI. We allow 5 s
    /// which is well above the realistic handshake RTT on a LAN but
    /// short enough that an abandoned connection doesn't leak for long.
    /// </summary>
    private async Task GateClientConnectedAsync(
        QuicClientConnection clientConnection,
        Task startTask,
        CancellationToken ct)
    {
        // Peer-label captured synchronously so it's available for the
        // pre-check log.
        var remoteLabel = clientConnection.RemoteEndPoint.ToString();
        Log.Video.Info(
            $"Gating client {remoteLabel} on control-stream-ready");
        // Returns false only if the control stream opened within 5 s and before the server token
        // was cancelled.
        var dropped = await GateOrTimeoutCoreAsync(
            clientConnection.ControlStreamReadyAsync,
            timeout: TimeSpan.FromSeconds(5),
            connection: clientConnection,
            remoteLabel: remoteLabel,
            ct: ct);
        Log.Video.Info(
            $"Gate result for {remoteLabel}: dropped={dropped}");
        // A dropped connection has already been disposed by the gate, and ClientConnected never
        // fires for it.
        if (!dropped)
        {
            // Only forward ClientConnected when the gate actually
            // completed because the client opened stream 0.
            ClientConnected?.Invoke(this, clientConnection);
        }
        // Await the start task so the [Disconnected] / [StatusChanged] events
        // still fire for the teardown case where the control stream
        // arrived but the client then disconnected.
        try { await startTask; } catch { /* already surfaced via events */ }
    }

    /// <summary>
    /// Core of the gate logic, split out so unit tests can drive the
    /// race without standing up a real QuicClientConnection. Waits for
    /// <paramref name="readySignal"/> to complete (transport's
    /// [TaskCompletionSource.TrySetResult] on stream=0 arrival) OR the
    /// <paramref name="timeout"/> OR the [ct] cancellation; otherwise
    /// disposes the supplied [IAsyncDisposable] so the connection
    /// loop's finally-block tears down without firing
    /// [ClientConnected]. Returns true if the gate dropped (i.e. the
    /// connection was torn down rather than established).
    /// </summary>
    internal static async Task<bool> GateOrTimeoutCoreAsync(
        Task readySignal,
        TimeSpan timeout,
        IAsyncDisposable connection,
        string remoteLabel,
        CancellationToken ct,
        TimeProvider? timeProvider = null)
    {
        // An injected TimeProvider lets tests advance time; the system clock is used otherwise.
        using var timeoutCts = new CancellationTokenSource(
            timeout, timeProvider ?? TimeProvider.System);
        // Either the server token or the timeout cancels the wait.
        using var gateCts = CancellationTokenSource.CreateLinkedTokenSource(
            ct, timeoutCts.Token);
        try
        {
            // If readySignal is itself cancelled by a connection dispose, awaiting it throws
            // TaskCanceledException. The first catch below handles that case.
            await readySignal.WaitAsync(gateCts.Token);
            return false;
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            // Not the outer [ct]: either the timeout fired or the
            // ready signal itself was cancelled.
            if (readySignal.IsCanceled)
            {
                // Client disconnected cleanly while we were awaiting
                // its control stream — [QuicClientConnection]
                // tore the gate down rather than faulting it.
                // Suppress the "never opened" line.
                Log.Video.Debug(
                    $"Client closed during control-stream gate for "
                    + $"{remoteLabel}");
            }
            else
            {
                Log.Video.Warn(
                    $"Control stream not opened within "
                    + $"{timeout.TotalSeconds:0}s for {remoteLabel}, "
                    + "dropping the connection");
            }
            // Tear down the connection without firing
            // [ClientConnected]. DisposeAsync cancels the
            // connection's [_lifetime], which causes the
            // accept loop to see the local cancellation and
            // exit silently rather than surfacing
            // [ObjectDisposedException].
            try { await connection.DisposeAsync(); } catch { }
            // Every path except the ready signal completing ends here or below with the connection
            // disposed.
            return true;
        }
        catch (OperationCanceledException)
        {
            // Outer [ct] cancelled while we were waiting. Same
            // teardown path as before for safety.
            try { await connection.DisposeAsync(); } catch { }
            return true;
        }
    }

    /// <summary>
    /// Stops the QUIC server.
    /// </summary>
    public async Task StopAsync()
    {
        // Calling this when already stopped, or never started, does nothing, including raising no
        // StatusChanged.
        if (!_isRunning) return;

        // Cleared before cancelling, so the accept loop cannot start another iteration.
        _isRunning = false;
        // Hard-shutdown contract: every bound resource in [_cts] /
        // [_listener] is disposed before [StopAsync] returns, so the
        // OS releases the UDP socket before a later [StartAsync]
        // re-binds it.
        var cts = _cts;
        _cts = null;
        if (cts != null)
        {
            // Cancelling makes the accept loop, and every client accept loop linked to this token,
            // throw and exit.
            try { await cts.CancelAsync(); } catch { /* ignored */ }
            try { cts.Dispose(); } catch { /* ignored */ }
        }

        if (_listener != null)
        {
            // Disposing the listener releases the UDP port, so a later StartAsync can bind it
            // again.
            await _listener.DisposeAsync();
            _listener = null;
        }

        StatusChanged?.Invoke(this, "QUIC server stopped");
    }

    /// <summary>
    /// Synchronous teardown for the test suite + the synchronous
    /// <see cref="Dispose"/> path. Cancels the accept loop, tears down
    /// the QuicListener, releases the port synchronously. #2861.
    /// </summary>
    public void Stop()
    {
        if (!_isRunning) return;
        _isRunning = false;
        var cts = _cts;
        _cts = null;
        if (cts != null)
        {
            // Bounded waits: at most 1 s for cancellation and 2 s for the listener dispose. After
            // that, Stop returns whether or not the dispose has finished.
            try { cts.CancelAsync().Wait(TimeSpan.FromSeconds(1)); } catch { }
            try { cts.Dispose(); } catch { }
        }
        var listener = _listener;
        _listener = null;
        if (listener != null)
        {
            // The async dispose runs on the thread pool, so the blocking Wait does not depend on
            // the caller's synchronization context.
            Task.Run(async () =>
            {
                try { await listener.DisposeAsync(); } catch { }
            }).Wait(TimeSpan.FromSeconds(2));
        }
        StatusChanged?.Invoke(this, "QUIC server stopped");
    }

    /// <summary>
    /// Synchronous full dispose. #2861.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;
        _isDisposed = true;
        Stop();
        // The certificate is released after the listener, and also when the server was never
        // started.
        _certificate?.Dispose();
    }

    /// <summary>
    /// Disposes the server.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_isDisposed) return;
        _isDisposed = true;

        // The flag is set first, so a second DisposeAsync or Dispose during this await returns at
        // once.
        await StopAsync();
        _certificate?.Dispose();
    }
}
