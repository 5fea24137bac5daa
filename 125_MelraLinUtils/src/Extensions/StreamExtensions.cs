/*
 * Copies bytes between streams, whole or bounded by a count, reporting the running total, and
 * reads a stream as lines or as one byte array. Each copy loop reuses one buffer and writes only
 * the bytes actually read. Line reading is lazy and disposes its reader when enumeration ends,
 * which also closes the stream; the observable form emits those lines on the default scheduler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MelraLin.Utils.Extensions
{
    public static class StreamExtensions
    {

        /// <summary>
        /// Copies the specified bytes synchronously.
        /// </summary>
        public static long CopyToPartial(
            this Stream input,
            Stream output,
            int count,
            IProgress<long> progress = null,
            int bufferSize = 1024 * 4
        )
        {
            // Each read asks for at most the bytes still owed, so the copy never passes count;
            // count 10000 with a 4096 buffer reads 4096, 4096 and 1808.
            var buffer = new byte[bufferSize];
            int bytesRead;
            long bytesCopied = 0;
            // Stops when count is used up or Read returns 0, so a shorter stream returns fewer
            // bytes than count, and count zero or below copies nothing.
            while (
                count > 0
                && (bytesRead = input.Read(
                    buffer,
                    0,
                    System.Math.Min(buffer.Length, count)
                )) > 0
            )
            {
                output.Write(buffer, 0, bytesRead);
                count -= bytesRead;
                bytesCopied += bytesRead;
                // Progress receives the running total, not the size of this chunk.
                progress?.Report(bytesCopied);
            }
            return bytesCopied;
        }

        /// <summary>
        /// Copies the specified bytes asynchronously.
        /// </summary>
        public static async Task<long> CopyToPartialAsync(
            this Stream source,
            Stream destination,
            int count,
            IProgress<long> progress = null,
            CancellationToken cancellationToken = default,
            int bufferSize = 1024 * 4
        )
        {
            var buffer = new byte[bufferSize];
            int bytesRead;
            long bytesCopied = 0;
            while (
                count > 0
                && (bytesRead = await source.ReadAsync(
                    buffer,
                    0,
                    System.Math.Min(buffer.Length, count),
                    cancellationToken
                )) > 0
            )
            {
                await destination.WriteAsync(buffer, 0, bytesRead, cancellationToken);
                count -= bytesRead;
                // Cancellation is also checked after each write, so the exception comes before
                // that chunk is added to the total or reported.
                cancellationToken.ThrowIfCancellationRequested();
                bytesCopied += bytesRead;
                progress?.Report(bytesCopied);
            }
            return bytesCopied;
        }

        /// <summary>
        /// Asynchronously copies bytes from one stream to another, reporting the progress.
        /// </summary>
        /// <param name="source">The source stream.</param>
        /// <param name="destination">The destination stream.</param>
        /// <param name="progress">An IProgress instance used to report bytes transferred.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <param name="bufferSize">Optional buffer size for the copy operation.</param>
        /// <returns>A Task that represents the asynchronous copy operation.</returns>
        public static async Task CopyToAsync(
            this Stream source,
            Stream destination,
            IProgress<long> progress,
            CancellationToken cancellationToken = default,
            int bufferSize = 4096
        )
        {
            byte[] buffer = new byte[bufferSize];
            int bytesRead;
            long totalBytesRead = 0;
            while ((bytesRead = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
            {
                await destination.WriteAsync(buffer, 0, bytesRead, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
                totalBytesRead += bytesRead;
                // Unlike the partial copies, progress is called without a null check, so a
                // non-null progress is required here.
                progress.Report(totalBytesRead);
            }
        }

        public static IObservable<string> ObserveLines(this Stream inputStream)
        {
            // Lines are pushed on Scheduler.Default, so subscribers receive them, and the stream
            // is read, off the calling thread.
            return ReadLines(inputStream).ToObservable(Scheduler.Default);
        }

        public static IEnumerable<string> ReadLines(this Stream stream)
        {
            // Disposing the reader when enumeration ends also disposes the stream passed in.
            using var streamReader = new StreamReader(stream);
            while (!streamReader.EndOfStream)
            {
                yield return streamReader.ReadLine();
            }
        }

        public static void CopyStream(this Stream input, Stream output)
        {
            // Copies until Read returns 0 using a 32 KB buffer; output is neither flushed nor
            // rewound.
            byte[] buffer = new byte[32768];
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, read);
            }
        }

        public static byte[] ReadToEnd(this Stream stream)
        {
            // Reads from position 0 whatever the current position, so the stream must support
            // seeking; the finally block restores the original position even if reading throws.
            var originalPosition = stream.Position;
            stream.Position = 0;
            try
            {
                byte[] readBuffer = new byte[4096];
                int totalBytesRead = 0;
                int bytesRead;
                // Each read fills only the free tail of the buffer, appending after the bytes
                // already held.
                while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;
                    if (totalBytesRead == readBuffer.Length)
                    {
                        // A full buffer may mean the end was hit exactly, so one extra byte is
                        // probed; after 4096 bytes a further byte doubles the buffer to 8192,
                        // stores it at index 4096 and sets the total to 4097.
                        var lastByte = stream.ReadByte();
                        if (lastByte != -1)
                        {
                            var buffer = new byte[readBuffer.Length * 2];
                            Buffer.BlockCopy(readBuffer, 0, buffer, 0, readBuffer.Length);
                            Buffer.SetByte(buffer, totalBytesRead, (byte)lastByte);
                            readBuffer = buffer;
                            totalBytesRead++;
                        }
                    }
                }
                var buffer2 = readBuffer;
                // Trims the result to the bytes actually read; an exactly full buffer is returned
                // as is.
                if (readBuffer.Length != totalBytesRead)
                {
                    buffer2 = new byte[totalBytesRead];
                    Buffer.BlockCopy(readBuffer, 0, buffer2, 0, totalBytesRead);
                }
                return buffer2;
            }
            finally
            {
                stream.Position = originalPosition;
            }
        }
    }
}
