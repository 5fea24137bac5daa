/*
 * Wraps one already-open stream as a client connection whose only stream is also its control
 * stream, and hands that stream to a handler that reads, reads exact lengths, and writes under a
 * lock. StartAsync announces the handler through StreamOpened and starts a background wait that
 * ends only when Dispose cancels the shared token source; Disconnected is raised at that point.
 * Dispose then tears down the token source, the handler and the raw stream in that order.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MotionCatalyst.Logging;

namespace MelraLin.Video.MobileCamera.Transport;

/// <summary>
/// TCP/USB client connection wrapper that exposes its single stream as the
/// control stream.
/// </summary>
public sealed class TcpClientConnection : IClientConnection
{
    private readonly Stream _rawStream;
    private readonly TcpStreamHandler _streamHandler;
    /// <summary>
    /// Only Dispose cancels this, and MonitorConnectionAsync waits on its token, so it is what
    /// triggers Disconnected.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    private bool _isDisposed;

    public string ConnectionId { get; }

    public IStreamHandler ControlStream => _streamHandler;

    public event EventHandler<IStreamHandler>? StreamOpened;
    public event EventHandler? Disconnected;

    public TcpClientConnection(Stream stream)
    {
        _rawStream = stream ?? throw new ArgumentNullException(nameof(stream));
        _streamHandler = new TcpStreamHandler(stream);
        // Guid format N gives 32 hex digits, so the string is "usb-" plus 32 digits; the slice
        // keeps the first 12 characters, "usb-" and 8 hex digits, such as usb-3f2a9c01.
        ConnectionId = $"usb-{Guid.NewGuid():N}"[..12];
    }

    public Task StartAsync(CancellationToken cancellationToken = default)
    {
        // Raised on the caller's thread before returning; the monitor task is discarded, so its
        // end is seen only through Disconnected.
        StreamOpened?.Invoke(this, _streamHandler);
        _ = MonitorConnectionAsync();
        return Task.CompletedTask;
    }

    private async Task MonitorConnectionAsync()
    {
        try
        {
            // Never completes on its own: cancellation from Dispose throws here, and the finally
            // block raises Disconnected.
            await Task.Delay(Timeout.Infinite, _cts.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Expected on disconnect.
        }
        finally
        {
            Disconnected?.Invoke(this, EventArgs.Empty);
        }
    }

    public void Dispose()
    {
        if (_isDisposed)
            return;
        _isDisposed = true;

        try
        {
            // Cancel runs first so the monitor wakes and raises Disconnected; an error in any step
            // is logged, not thrown, and the steps after it are skipped.
            _cts.Cancel();
            _cts.Dispose();
            _streamHandler.Dispose();
            _rawStream.Dispose();
        }
        catch (Exception ex)
        {
            Log.Video.Error(ex, "Error disposing TcpClientConnection");
        }
    }
}

/// <summary>
/// Stream handler for raw TCP connections.
/// </summary>
public sealed class TcpStreamHandler : IStreamHandler
{
    private readonly Stream _stream;
    /// <summary>
    /// Lets one writer in at a time so concurrent WriteAsync calls don't interleave bytes; reads
    /// take no lock.
    /// </summary>
    private readonly SemaphoreSlim _writeLock = new(1, 1);
    private volatile bool _isDisposed;

    public bool IsDisposed => _isDisposed;

    public TcpStreamHandler(Stream stream)
    {
        _stream = stream ?? throw new ArgumentNullException(nameof(stream));
    }

    public async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);
        return await _stream.ReadAsync(buffer, cancellationToken).ConfigureAwait(false);
    }

    public async Task<byte[]> ReadExactAsync(int count, CancellationToken cancellationToken = default)
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);
        var buffer = new byte[count];
        int totalRead = 0;

        // A single ReadAsync may return fewer bytes than asked: for count 10, reads of 6 then 4
        // fill the buffer. A 0-byte read means the stream ended early. A count of 0 returns an
        // empty array without reading.
        while (totalRead < count)
        {
            var read = await _stream.ReadAsync(buffer.AsMemory(totalRead), cancellationToken).ConfigureAwait(false);
            if (read == 0)
                throw new EndOfStreamException($"Stream ended after reading {totalRead} of {count} bytes");
            totalRead += read;
        }

        return buffer;
    }

    public async ValueTask WriteAsync(ReadOnlyMemory<byte> data, CancellationToken cancellationToken = default)
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);
        await _writeLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            await _stream.WriteAsync(data, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _writeLock.Release();
        }
    }

    public async Task FlushAsync(CancellationToken cancellationToken = default)
    {
        // Unlike the other members, a flush after dispose returns quietly instead of throwing.
        if (_isDisposed)
            return;
        await _stream.FlushAsync(cancellationToken).ConfigureAwait(false);
    }

    public void Dispose()
    {
        if (_isDisposed)
            return;
        _isDisposed = true;
        _writeLock.Dispose();
        _stream.Dispose();
    }
}
