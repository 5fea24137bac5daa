using System.Buffers.Binary;
using System.Net.Quic;

namespace MelraLin.Video.MobileCamera.Transport;

/// <summary>
/// Handles a single QUIC stream with length-prefixed message framing.
/// </summary>
/// <remarks>
/// Each QUIC stream has an independent flow control window, preventing head-of-line blocking.
/// Message format: [4-byte BE length][payload bytes]
/// </remarks>
public sealed class QuicStreamHandler : IStreamHandler, IDisposable
{
    /// <summary>
    /// Maximum message size limit (100MB).
    /// </summary>
    private const int MaxMessageLength = 100 * 1024 * 1024;

    private readonly QuicStream _stream;
    private readonly SemaphoreSlim _writeLock = new(1, 1);
    /// <summary>
    /// Only touched while _writeLock is held, so concurrent WriteMessageAsync calls never overwrite
    /// each other's prefix.
    /// </summary>
    private readonly byte[] _writeLengthBuffer = new byte[4];  // Pre-allocated for WriteMessageAsync
    private readonly long _streamId;
    /// <summary>
    /// Volatile, so a Dispose on one thread is seen by reads and writes running on other threads.
    /// </summary>
    private volatile bool _isDisposed;

    /// <summary>
    /// Stream ID assigned by QUIC protocol.
    /// </summary>
    public long StreamId => _streamId;

    /// <summary>
    /// Whether this stream can read data from the peer.
    /// </summary>
    public bool CanRead => _stream.CanRead;

    /// <summary>
    /// Whether this stream can write data to the peer.
    /// </summary>
    public bool CanWrite => _stream.CanWrite;

    /// <summary>
    /// Whether the stream has been disposed.
    /// </summary>
    public bool IsDisposed => _isDisposed;

    /// <summary>
    /// The underlying QUIC stream for direct access when needed.
    /// </summary>
    public QuicStream Stream => _stream;

    public QuicStreamHandler(QuicStream stream, long streamId)
    {
        _stream = stream;
        _streamId = streamId;
    }

    /// <summary>
    /// Reads data from the stream into the buffer.
    /// </summary>
    /// <param name="buffer">Buffer to read into.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Number of bytes read, 0 if stream ended.</returns>
    public async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);
        return await _stream.ReadAsync(buffer, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Reads exactly the specified number of bytes.
    /// </summary>
    /// <param name="count">Number of bytes to read.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The bytes read.</returns>
    /// <exception cref="EndOfStreamException">Stream ended before reading all bytes.</exception>
    public async Task<byte[]> ReadExactAsync(int count, CancellationToken cancellationToken = default)
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);

        // A count of 0 returns an empty array without reading.
        var buffer = new byte[count];
        var totalRead = 0;

        while (totalRead < count)
        {
            var read = await _stream.ReadAsync(
                buffer.AsMemory(totalRead), cancellationToken).ConfigureAwait(false);

            // A read of 0 means the peer has finished writing, so a partial frame becomes
            // EndOfStreamException.
            if (read == 0)
            {
                throw new EndOfStreamException(
                    $"Stream ended after reading {totalRead} of {count} bytes");
            }

            totalRead += read;
        }

        return buffer;
    }

    /// <summary>
    /// Reads a complete length-prefixed message.
    /// </summary>
    /// <returns>Message payload, or null if stream ended.</returns>
    public async Task<byte[]?> ReadMessageAsync(CancellationToken cancellationToken = default)
    {
        if (_isDisposed) return null;

        try
        {
            return await ReadLengthPrefixedPayloadAsync(cancellationToken)
                .ConfigureAwait(false);
        }
        catch (EndOfStreamException)
        {
            // End of stream at any point, including mid-payload, yields null. InvalidDataException
            // and cancellation still propagate.
            return null;
        }
    }

    /// <summary>
    /// Read a length-prefixed payload without the clean end-of-stream
    /// translation. The shared body of <see cref="ReadMessageAsync"/>;
    /// kept private so the public surface is unchanged.
    /// </summary>
    private async Task<byte[]> ReadLengthPrefixedPayloadAsync(
        CancellationToken cancellationToken)
    {
        // Read 4-byte length prefix (big-endian)
        var lengthBytes = await ReadExactAsync(4, cancellationToken).ConfigureAwait(false);
        // Read as a signed value. For example, bytes 00 00 01 00 give 256, while any prefix with
        // the top bit set is negative and rejected below.
        var length = BinaryPrimitives.ReadInt32BigEndian(lengthBytes);

        // Zero-length frames are rejected. The upper bound of 104,857,600 bytes caps the single
        // allocation made in ReadExactAsync.
        if (length <= 0 || length > MaxMessageLength)
        {
            throw new InvalidDataException($"Invalid message length: {length}");
        }

        // Read payload
        return await ReadExactAsync(length, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Writes data to the stream.
    /// </summary>
    /// <param name="data">Data to write.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public async ValueTask WriteAsync(ReadOnlyMemory<byte> data, CancellationToken cancellationToken = default)
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);

        // One writer at a time, so raw writes cannot split a framed message written by
        // WriteMessageAsync.
        await _writeLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // No per-write Flush. A caller that needs to force out a small
            // signalling frame should call [FlushAsync] explicitly.
            await _stream.WriteAsync(data, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _writeLock.Release();
        }
    }

    /// <summary>
    /// Writes a length-prefixed message.
    /// </summary>
    /// <param name="data">Message payload to write.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public async Task WriteMessageAsync(byte[] data, CancellationToken cancellationToken = default)
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);
        if (data.Length == 0)
        {
            throw new ArgumentException("Message payload must not be empty.", nameof(data));
        }

        await _writeLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Write 4-byte length prefix (big-endian)
            BinaryPrimitives.WriteInt32BigEndian(_writeLengthBuffer, data.Length);
            // Prefix and payload are written under one lock hold, so messages from different
            // callers never interleave.
            await _stream.WriteAsync(_writeLengthBuffer, cancellationToken).ConfigureAwait(false);

            // Write payload
            await _stream.WriteAsync(data, cancellationToken).ConfigureAwait(false);

            // Flush to ensure transmission
            await _stream.FlushAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _writeLock.Release();
        }
    }

    /// <summary>
    /// Flushes pending writes to the transport. Useful for callers
    /// (e.g. the pairing handshake's reject path) that need a peer
    /// to *observe* a small frame before Dispose / Abort closes the
    /// underlying stream.
    /// </summary>
    public async Task FlushAsync(CancellationToken cancellationToken = default)
    {
        // This does not take _writeLock; it only pushes out what writers have already queued.
        if (_isDisposed) return;
        await _stream.FlushAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Signals that no more data will be written to this stream.
    /// </summary>
    public void CompleteWrites()
    {
        if (_isDisposed) return;
        _stream.CompleteWrites();
    }

    /// <summary>
    /// Aborts the stream with an error code.
    /// </summary>
    /// <param name="errorCode">Application-defined error code.</param>
    public void Abort(long errorCode = 0)
    {
        if (_isDisposed) return;
        // Aborts both directions, so pending reads and writes on this stream fail.
        _stream.Abort(QuicAbortDirection.Both, errorCode);
    }

    public void Dispose()
    {
        if (_isDisposed) return;
        _isDisposed = true;
        // Disposing a handler never removes it from QuicClientConnection._streams.
        _stream.Dispose();
    }
}
