using System.Net;
using System.Net.Quic;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MotionCatalyst.Logging;

namespace MelraLin.Video.MobileCamera.Transport;

/// <summary>
/// Represents a QUIC connection to a mobile camera client.
/// Manages multiple streams for control, preview, commands, and file transfer.
/// </summary>
public sealed class QuicClientConnection : IClientConnection, IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Keyed by QUIC stream id. Only the accept loop adds entries and only the dispose paths clear
    /// them; every access holds _syncRoot.
    /// </summary>
    private readonly Dictionary<long, QuicStreamHandler> _streams = new();
    private readonly System.Threading.Lock _syncRoot = new();
    private readonly IQuicConnectionTransport _connection;
    /// <summary>
    /// RunContinuationsAsynchronously keeps the server's gate continuation from running inline
    /// inside the accept loop when TrySetResult fires.
    /// </summary>
    private readonly TaskCompletionSource _controlStreamReady =
        new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly CancellationTokenSource _lifetime = new();
    /// <summary>
    /// Set by whichever dispose path runs first. Both dispose methods return early once it is true,
    /// and the accept loop checks it between accepts.
    /// </summary>
    private bool _isDisposed;
    private EventHandler<IStreamHandler>? _streamOpenedHandler;

    public string ConnectionId { get; }

    /// <summary>
    /// Remote IP and port of this connection. Used by
    /// [QuicServer.StartAsync] to pre-check the control-stream gate while
    /// the QUIC handshake runs.
    /// </summary>
    public System.Net.IPEndPoint RemoteEndPoint => _connection.RemoteEndPoint;

    // IClientConnection: consumers subscribe via this interface rather
    // than taking a direct dependency on QuicClientConnection. The
    // IClientConnection.StreamOpened subscription receives
    // every QuicStreamHandler (which already implements IStreamHandler)
    // as it opens. The handler type is erased at the interface level,
    // so consumers that want QUIC-specific methods (peer labels,
    // sequence tracking) cast back via `is QuicStreamHandler`.
    event EventHandler<IStreamHandler>? IClientConnection.StreamOpened
    {
        add
        {
            if (value == null) return;
            // Snapshot existing streams under lock, then deliver to
            // the new subscriber synchronously so they don't miss
            // streams that opened between subscribe and first
            // accept. Both mutations and the iteration happen under
            // _syncRoot so the channel from accept → subscribe →
            // deliver can't tear.
            QuicStreamHandler[] existing;
            using (_syncRoot.EnterScope())
            {
                // Adding the subscriber and taking the snapshot in one lock section pairs with the
                // accept loop's add-then-copy section, so each stream reaches the new subscriber
                // exactly once: from this snapshot or from the loop's copy of the delegate.
                _streamOpenedHandler += value;
                existing = _streams.Values.ToArray();
            }
            // Replay runs outside the lock, so subscriber code never executes while _syncRoot is
            // held.
            foreach (var handler in existing)
            {
                value(this, handler);
            }
        }
        remove
        {
            using (_syncRoot.EnterScope())
            {
                _streamOpenedHandler -= value;
            }
        }
    }

    IStreamHandler? IClientConnection.ControlStream => ControlStream;

    // Typed event for consumers that want the QUIC-specific handler type.
    public event EventHandler<QuicStreamHandler>? QuicStreamOpened;
    public event EventHandler<string>? StatusChanged;
    public event EventHandler? Disconnected;

    /// <summary>
    /// Gets whether the connection is still active.
    /// </summary>
    public bool IsConnected => !_isDisposed;

    /// <summary>
    /// Completes once the client has opened its control stream
    /// (stream id 0). Used by [QuicServer.StartAsync] to gate
    /// the [QuicServer.ClientConnected] invocation on actual
    /// application-level handshake readiness, so the bridge /
    /// UI never sees clients that opened a stream but never
    /// say hello (#2861). The task is cancelled — not faulted —
    /// when this connection is torn down before the control
    /// stream arrives.
    /// </summary>
    public Task ControlStreamReadyAsync => _controlStreamReady.Task;

    /// <summary>
    /// Wraps an accepted QUIC connection.
    /// </summary>
    public QuicClientConnection(QuicConnection connection)
        : this(new QuicConnectionTransport(connection))
    {
    }

    internal QuicClientConnection(IQuicConnectionTransport connection)
    {
        _connection = connection;
        // First 8 of the 32 hex digits of a new GUID. It is short enough for log lines but not
        // guaranteed unique.
        ConnectionId = Guid.NewGuid().ToString("N")[..8];
    }

    public async Task StartAsync(CancellationToken cancellationToken = default)
    {
        Log.Video.Info($"QuicClientConnection.StartAsync: Starting to accept streams from {RemoteEndPoint}");
        try
        {
            // Local CTS that's BOTH cancelled by the caller's token AND by
            // our own lifetime source. A single caller [Stop] must unblock
            // every per-connection AcceptInboundStreamAsync regardless of
            // whether the caller threaded its server-level token here.
            using var acceptCts = CancellationTokenSource.CreateLinkedTokenSource(
                cancellationToken, _lifetime.Token);
            // Only the caller's token is checked here. _lifetime cancellation ends the loop
            // through the exception thrown by the pending accept.
            while (!_isDisposed && !cancellationToken.IsCancellationRequested)
            {
                // This throws once acceptCts is cancelled by either source, which is how Stop, the
                // gate and dispose all end this loop.
                var stream = await _connection.AcceptInboundStreamAsync(acceptCts.Token);
                var handler = new QuicStreamHandler(stream, stream.Id);

                EventHandler<IStreamHandler>? streamOpenedHandler;
                using (_syncRoot.EnterScope())
                {
                    _streams[stream.Id] = handler;
                    // The delegate is copied under the same lock as the insert; see the
                    // StreamOpened add accessor for why.
                    streamOpenedHandler = _streamOpenedHandler;
                }

                // Stream 0 is the bidirectional control stream the client opens
                // at Connect; signalling readiness here lets [QuicServer]
                // gate [ClientConnected] until the application handshake is
                // possible (#2861).
                if (stream.Id == (long)MobileCameraStreamTypeEnum.Control)
                {
                    // TrySetResult is a no-op if a dispose path has already cancelled the gate.
                    _controlStreamReady.TrySetResult();
                }

                // Log stream type for debugging
                var streamType = GetStreamTypeName(stream.Id);
                Log.Video.Info($"Accepted inbound stream id={stream.Id} type={streamType} from {RemoteEndPoint}");
                StatusChanged?.Invoke(this, $"Stream {stream.Id} opened (type: {streamType})");
                QuicStreamOpened?.Invoke(this, handler);
                // All events are raised outside the lock, after the handler is already visible to
                // GetStream.
                streamOpenedHandler?.Invoke(this, handler);
            }
        }
        catch (QuicException ex) when (ex.QuicError == QuicError.ConnectionAborted)
        {
            Log.Video.Info("Connection aborted by client");
            StatusChanged?.Invoke(this, "Connection aborted by client");
        }
        catch (QuicException)
        {
            // Connection was closed locally - this is expected during shutdown
        }
        catch (OperationCanceledException)
        {
            // Task was cancelled - this is expected during shutdown
        }
        catch (ObjectDisposedException) when (_isDisposed)
        {
            // Local connection dispose raced with an inbound-stream accept.
            // Silent termination of the accept loop is the correct behavior —
            // the connection is already gone, so there's nobody to signal.
            Log.Video.Debug(
                $"Stopped accepting streams from {RemoteEndPoint}: connection disposed");
            // The finally block still runs after this return: Disconnected fires, and DisposeAsync
            // returns at once because _isDisposed is already set.
            return;
        }
        catch (Exception ex)
        {
            // Log other errors
            Log.Video.Error(ex, "Connection error");
            StatusChanged?.Invoke(this, "Connection error: " + ex.Message);
        }
        finally
        {
            // This fires on every exit path, before the handlers are disposed below.
            Disconnected?.Invoke(this, EventArgs.Empty);
            // This is a no-op when the server's gate or another caller has already disposed the
            // connection.
            await DisposeAsync();
        }
    }

    /// <summary>
    /// Opens a new outbound stream to the client.
    /// </summary>
    public async Task<QuicStreamHandler> OpenStreamAsync(bool bidirectional = true)
    {
        var stream = await _connection.OpenOutboundStreamAsync(
            bidirectional ? QuicStreamType.Bidirectional : QuicStreamType.Unidirectional
        );
        // Outbound streams are returned only to the caller and never added to _streams. GetStream
        // and both dispose paths do not see them, so the caller owns their disposal.
        return new QuicStreamHandler(stream, stream.Id);
    }

    /// <summary>
    /// Gets a stream by ID.
    /// </summary>
    public QuicStreamHandler? GetStream(long streamId)
    {
        using (_syncRoot.EnterScope())
        {
            return _streams.TryGetValue(streamId, out var handler) ? handler : null;
        }
    }

    /// <summary>
    /// Gets a stream by type.
    /// </summary>
    public QuicStreamHandler? GetStream(MobileCameraStreamTypeEnum streamType) =>
        GetStream((long)streamType);

    /// <summary>Control stream (stream ID 0).</summary>
    public QuicStreamHandler? ControlStream => GetStream(MobileCameraStreamTypeEnum.Control);

    /// <summary>Video preview stream (stream ID 2).</summary>
    public QuicStreamHandler? PreviewStream => GetStream(MobileCameraStreamTypeEnum.Preview);

    /// <summary>File transfer stream (stream ID 4, reserved for future use).</summary>
    public QuicStreamHandler? FileTransferStream => GetStream(MobileCameraStreamTypeEnum.FileTransfer);

    /// <summary>Metadata stream (stream ID 6, reserved for future use).</summary>
    public QuicStreamHandler? MetadataStream => GetStream(MobileCameraStreamTypeEnum.Metadata);

    /// <summary>
    /// Gets the name of a stream type for logging/display purposes.
    /// </summary>
    private static string GetStreamTypeName(long streamId)
    {
        // Only ids equal to an enum value get a name. Any other id, such as a later client-opened
        // stream, logs as Unknown(id).
        return Enum.IsDefined(typeof(MobileCameraStreamTypeEnum), (int)streamId)
            ? ((MobileCameraStreamTypeEnum)streamId).ToString()
            : $"Unknown({streamId})";
    }

    /// <summary>
    /// Closes the connection gracefully.
    /// </summary>
    public async Task CloseAsync(long errorCode = 0)
    {
        // Closing after dispose is skipped. Transport failures during close are swallowed, so the
        // caller never sees them.
        if (_isDisposed) return;

        try
        {
            await _connection.CloseAsync(errorCode);
        }
        catch
        {
            // Ignore errors during close
        }
    }

    /// <summary>
    /// Synchronous dispose. Cancels the local accept loop FIRST so any
    /// in-flight [AcceptInboundStreamAsync] throws
    /// [OperationCanceledException] under the local token rather than
    /// [ObjectDisposedException] under the QuicConnection. Then disposes
    /// every open stream handler, then disposes the QuicConnection
    /// itself. #2861.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;
        _isDisposed = true;

        // Cancelling before disposing the QuicConnection makes an in-flight accept fail with
        // OperationCanceledException rather than ObjectDisposedException.
        CancelLifetime();
        // If the client never opened its control stream, the gate is cancelled
        // (not faulted) so subscribers observe teardown cleanly.
        _controlStreamReady.TrySetCanceled();

        using (_syncRoot.EnterScope())
        {
            foreach (var handler in _streams.Values)
            {
                try { handler.Dispose(); } catch { /* best-effort */ }
            }
            _streams.Clear();
        }

        // Fire-and-forget the connection dispose. Callers of the
        // synchronous [Dispose] path are typically tearing down on a
        // non-async stack, so we can't await here and the
        // QuicConnection teardown must not block the caller.
        _ = DisposeConnectionAsync();
    }

    /// <summary>
    /// This runs unobserved, and any transport exception is swallowed. _lifetime is released only
    /// after the connection dispose finishes.
    /// </summary>
    private async Task DisposeConnectionAsync()
    {
        try { await _connection.DisposeAsync(); } catch { /* best-effort */ }
        _lifetime.Dispose();
    }

    private void CancelLifetime()
    {
        // Cancel can throw an AggregateException from registered callbacks, or
        // ObjectDisposedException if _lifetime is already disposed; both are ignored.
        try { _lifetime.Cancel(); } catch { /* ignored */ }
    }

    public async ValueTask DisposeAsync()
    {
        if (_isDisposed) return;
        _isDisposed = true;

        // Cancel the accept loop BEFORE disposing the connection so
        // any in-flight [AcceptInboundStreamAsync] sees the local
        // [OperationCanceledException] (silent termination) rather
        // than [ObjectDisposedException] from the disposed QUIC
        // connection. #2861.
        CancelLifetime();

        // If the client never opened its control stream, the gate is cancelled
        // (not faulted) so subscribers observe teardown cleanly.
        _controlStreamReady.TrySetCanceled();

        using (_syncRoot.EnterScope())
        {
            foreach (var handler in _streams.Values)
            {
                try { handler.Dispose(); } catch { /* best-effort */ }
            }
            _streams.Clear();
        }

        // The connection is disposed only after the handlers, matching the synchronous Dispose
        // order.
        try { await _connection.DisposeAsync(); } catch { /* best-effort */ }
        _lifetime.Dispose();
    }
}
