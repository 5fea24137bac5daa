/*
 * Counts the bytes its read paths return in its own position and reports each step through
 * BytesRead. Writes, flushes and SetLength go straight to the inner stream, while Seek and the
 * Position setter bring the counted position back in line with the inner one.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace MelraLin.Utils
{
    /// <summary>
    /// Wraps a stream for reading and raises BytesRead after each read that returned data, with
    /// the position counted from the bytes read and the length given at construction. Disposing
    /// it disposes the inner stream.
    /// </summary>
    public class ProgressStream : Stream
    {
        private readonly Stream _innerStream;
        /// <summary>
        /// Length and every event report this value as given; it is not taken from the inner
        /// stream, so the counted position can pass it if more bytes arrive.
        /// </summary>
        private readonly long _length;
        /// <summary>
        /// Starts at 0 whatever the inner stream's position is at construction; Write does not move
        /// it, only reads, Seek and the Position setter do.
        /// </summary>
        private long _position;

        public ProgressStream(Stream innerStream, long length)
        {
            _innerStream = innerStream ?? throw new ArgumentNullException(nameof(innerStream));
            _length = length;
        }

        public event EventHandler<ProgressStreamReportEventArgs> BytesRead;

        public override bool CanRead => _innerStream.CanRead;
        public override bool CanSeek => _innerStream.CanSeek;
        public override bool CanWrite => _innerStream.CanWrite;
        public override long Length => _length;

        public override long Position
        {
            get => _position;
            set
            {
                // The inner stream is set first, so if that throws, for example on a stream that
                // cannot seek, the counted position stays as it was.
                _innerStream.Position = value;
                _position = value;
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return OnRead(_innerStream.Read(buffer, offset, count));
        }

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            return OnRead(await _innerStream.ReadAsync(buffer, offset, count, cancellationToken).ConfigureAwait(false));
        }

        public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
        {
            return OnRead(await _innerStream.ReadAsync(buffer, cancellationToken).ConfigureAwait(false));
        }

        public override void Write(byte[] buffer, int offset, int count) => _innerStream.Write(buffer, offset, count);

        public override void Flush() => _innerStream.Flush();

        public override Task FlushAsync(CancellationToken cancellationToken) => _innerStream.FlushAsync(cancellationToken);

        public override long Seek(long offset, SeekOrigin origin)
        {
            // Takes the position the inner stream reports, so seeks relative to the current
            // position or the end stay correct.
            _position = _innerStream.Seek(offset, origin);
            return _position;
        }

        public override void SetLength(long value) => _innerStream.SetLength(value);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _innerStream.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Every read overload goes through here; e.g. reading 4096 and then 1000 bytes of a stream
        /// given length 5096 raises events at 4096/5096 and 5096/5096.
        /// </summary>
        private int OnRead(int bytesRead)
        {
            // The end of the stream (0 bytes) is not reported.
            if (bytesRead > 0)
            {
                _position += bytesRead;
                // Handlers run on the reading thread before the read returns, so a slow handler
                // slows the read.
                BytesRead?.Invoke(this, new ProgressStreamReportEventArgs(_position, _length));
            }

            return bytesRead;
        }
    }
}
