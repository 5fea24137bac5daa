using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Utils.Extensions;

namespace TelnoRen.Utilities;

/// <summary>
/// Asynchronous stream operations the framework's I/O code relies on but .NET does not provide. The result is named
/// for the operation it performs rather than for a specific caller or stack, so any consumer copying a stream gets the
/// same chunked copy with progress reporting in one place.
/// </summary>
public static class StreamExtensions
{
    /// <summary>
    /// Copies the bytes of this stream into <paramref name="destination" />, reading and writing in chunks of
    /// <paramref name="bufferSize" /> bytes, so the whole stream never has to be buffered in memory at once.
    /// </summary>
    /// <param name="source">The readable stream to read from.</param>
    /// <param name="destination">The writable stream to copy into.</param>
    /// <param name="bufferSize">The chunk size, in bytes, used for each read and write.</param>
    /// <param name="progress">An optional reporter of the running total of bytes copied so far.</param>
    /// <param name="cancellationToken">An optional token observed while reading and writing.</param>
    /// <exception cref="ArgumentNullException"><paramref name="source" /> or <paramref name="destination" /> is <see langword="null" />.</exception>
    /// <exception cref="ArgumentException"><paramref name="source" /> is not readable or <paramref name="destination" /> is not writable.</exception>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="bufferSize" /> is negative.</exception>
    public static async Task CopyToAsync(
        this Stream source,
        Stream destination,
        int bufferSize = 81920,
        IProgress<long>? progress = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(source);
        if (!source.CanRead) throw new ArgumentException("Has to be readable", nameof(source));
        ArgumentNullException.ThrowIfNull(destination);
        if (!destination.CanWrite) throw new ArgumentException("Has to be writable", nameof(destination));
        // A zero buffer size passes this check; the first read into an empty buffer then returns
        // 0, so nothing is copied.
        ArgumentOutOfRangeException.ThrowIfNegative(bufferSize);

        var buffer = new byte[bufferSize];
        long totalBytesRead = 0;
        int bytesRead;
        // The loop ends only when a read returns 0, the end of the stream; a short read does not
        // end the copy.
        while ((bytesRead = await source.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) != 0)
        {
            // Only the bytes just read are written, because the final chunk is usually shorter
            // than the buffer.
            await destination.WriteAsync(buffer.AsMemory(0, bytesRead), cancellationToken).ConfigureAwait(false);
            totalBytesRead += bytesRead;
            // Progress is a running total after each write, e.g. a 10,000-byte stream copied with
            // 4,096-byte chunks reports 4,096, 8,192 and 10,000.
            progress?.Report(totalBytesRead);
        }
    }
}
