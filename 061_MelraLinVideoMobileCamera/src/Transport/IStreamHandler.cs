/*
 * Describes one open stream channel as an async byte pipe. It offers partial reads into a caller
 * buffer, reads of an exact length returned as a new array, writes, flushes, and a disposed flag.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MelraLin.Video.MobileCamera.Transport;

/// <summary>
/// Represents a specific open stream channel.
/// </summary>
public interface IStreamHandler : IDisposable
{
    ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default);
    Task<byte[]> ReadExactAsync(int count, CancellationToken cancellationToken = default);
    ValueTask WriteAsync(ReadOnlyMemory<byte> data, CancellationToken cancellationToken = default);
    Task FlushAsync(CancellationToken cancellationToken = default);
    bool IsDisposed { get; }
}
