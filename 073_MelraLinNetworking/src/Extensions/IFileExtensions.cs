/*
 * Copies a file's bytes into a destination stream while reporting send progress. The IFile and
 * FileInfo overloads read 64 KB chunks and write each one. After each write they report the chunk
 * size, the running total and the file length. The third method instead wraps the source in a
 * ProgressStream and turns its BytesRead positions into per-report deltas. The destination stream
 * is left open, and a null progress means nothing is reported.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.FileSystem;
using MelraLin.Utils;

namespace MelraLin.Networking.Extensions
{
    public static class IFileExtensions
    {
        /// <summary>
        /// A new value is built for every report, and passing the struct through the interface
        /// boxes it, so each report a receiver keeps is its own copy.
        /// </summary>
        struct DataSendProgress : IDataSendProgress
        {
            public long TotalBytesExpectedToSend { get; internal set; }
            public long BytesSent { get; internal set; }
            public long TotalBytesSent { get; internal set; }
        }

        public static async Task WriteFileToStreamWithProgress(this IFile file, Stream stream, IProgress<IDataSendProgress> progress, CancellationToken cancellationToken = default(CancellationToken))
        {
            using (var inputStream = await file.OpenAsync(MelraLin.FileSystem.FileAccess.Read))
            {
                // Running total of bytes written so far; nothing in this method flushes the
                // destination.
                long lastPostionWithFlush = 0;
                var buffer = new byte[64 * 1024];
                int bytesRead;

                // ReadAsync returns 0 only at the end of input, so an empty file writes nothing
                // and reports nothing.
                while ((bytesRead = await inputStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) != 0)
                {
                    await stream.WriteAsync(buffer, 0, bytesRead, cancellationToken);

                    lastPostionWithFlush += bytesRead;
                    // If every read fills the buffer, a 153600-byte file reports
                    // BytesSent/TotalBytesSent as 65536/65536, then 65536/131072, then
                    // 22528/153600.
                    progress?.Report(new DataSendProgress() { BytesSent = bytesRead, TotalBytesExpectedToSend = file.Length, TotalBytesSent = lastPostionWithFlush });
                }
            }
        }

        /// <summary>
        /// The same chunks and reports as the IFile overload, for a file on disk.
        /// </summary>
        public static async Task WriteFileToStreamWithProgress(this FileInfo file, Stream stream, IProgress<IDataSendProgress> progress, CancellationToken cancellationToken = default(CancellationToken))
        {
            using (var inputStream = file.OpenRead())
            {
                long lastPostionWithFlush = 0;
                var buffer = new byte[64 * 1024];
                int bytesRead;

                while ((bytesRead = await inputStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) != 0)
                {
                    await stream.WriteAsync(buffer, 0, bytesRead, cancellationToken);

                    lastPostionWithFlush += bytesRead;
                    progress?.Report(new DataSendProgress() { BytesSent = bytesRead, TotalBytesExpectedToSend = file.Length, TotalBytesSent = lastPostionWithFlush });
                }
            }
        }

        public static async Task WriteFileToStreamWithProgress2(this IFile srcFile, Stream stream, IProgress<IDataSendProgress> progress, CancellationToken cancellationToken = default(CancellationToken))
        {
            long lastPos = 0;
            // Turns absolute positions into deltas: positions 4096 and then 8192 each report
            // BytesSent 4096, with TotalBytesSent equal to the position.
            void StreamPositionReportEventHandler(object s, ProgressStreamReportEventArgs p)
            {
                progress?.Report(new DataSendProgress(){ BytesSent = p.StreamPosition - lastPos, TotalBytesExpectedToSend = p.StreamLength, TotalBytesSent = p.StreamPosition});
                // Updated after reporting so that the next delta is measured from this position.
                lastPos = p.StreamPosition;
            }

            using (var inputStream = await srcFile.OpenAsync(MelraLin.FileSystem.FileAccess.Read))
            using (var inputStreamWithProgress = new ProgressStream(inputStream, inputStream.Length))
            {
                // Subscribed before copying begins so that events raised during the copy reach the
                // handler.
                inputStreamWithProgress.BytesRead += StreamPositionReportEventHandler;
                await inputStreamWithProgress.CopyToAsync(stream, bufferSize: 4096, cancellationToken: cancellationToken);
            }
        }
    }
}
