/*
 * Presents a camera frame as a one-plane image whose pixels sit in a user buffer leased from the
 * zero-copy pool. It also holds a reference to the Spinnaker image filled into that buffer. Reads
 * of the plane and its line size go straight to plane 0 of the leased buffer and throw once the
 * image is disposed. Dispose does its work once: it returns the buffer to the pool and releases
 * this image's references to the buffer and to the Spinnaker image. It also counts disposals in
 * statics shared by all instances, tracing the count at most every 10 s.
 */
using System.Runtime.CompilerServices;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;
using SpinnakerNET;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Spinnaker
{
    /// <summary>
    /// Zero-copy Spinnaker frame image over a user buffer leased from SpinnakerZeroCopyBufferPool.
    ///
    /// Layout: a single plane holding the raw camera pixel data.
    /// </summary>
    public sealed class SpinnakerNativeImageZeroCopy : NativeImage
    {
        private readonly Ref<NativeImage> _userBuffer;
        private readonly SpinnakerZeroCopyBufferPool _spinnakerBufferPool;
        private readonly Ref<IManagedImage>? _spinnakerImageRef;
        private readonly ImageMediaType _mediaType;
        private readonly NativeImageSize _size;
        private bool _isDisposed;

        /// <summary>
        /// mediaType and bufferPool are null-checked and userBuffer must hold a value.
        /// spinnakerImageRef is stored unchecked and may be null, which Dispose allows for. The
        /// size is copied from the leased buffer only once, here.
        /// </summary>
        public SpinnakerNativeImageZeroCopy(
            ImageMediaType mediaType,
            Ref<NativeImage> userBuffer,
            SpinnakerZeroCopyBufferPool bufferPool,
            Ref<IManagedImage> spinnakerImageRef)
        {
            _mediaType = mediaType ?? throw new ArgumentNullException(nameof(mediaType));
            if (!userBuffer.HasValue)
                throw new ArgumentNullException(nameof(userBuffer));
            _userBuffer = userBuffer;
            _spinnakerBufferPool = bufferPool ?? throw new ArgumentNullException(nameof(bufferPool));
            _spinnakerImageRef = spinnakerImageRef;
            _size = userBuffer.Value.Size;
            _isDisposed = false;
        }

        public override ImageMediaType MediaType => _mediaType;

        public override bool IsDisposed => _isDisposed;

        public override int Length => 1; // single plane

        public override NativeImageSize Size => _size;

        public override NativeBuffer GetBuffer(int index)
        {
            // The index is checked before the disposed state, so a bad index reports
            // ArgumentOutOfRangeException even on a disposed image.
            if (index != 0)
                throw new ArgumentOutOfRangeException(nameof(index), "Zero-copy image has only one buffer at index 0");
            
            ObjectDisposedException.ThrowIf(_isDisposed, this);
            return _userBuffer.Value[0];
        }

        public override int GetLineSize(int index)
        {
            if (index != 0)
                throw new ArgumentOutOfRangeException(nameof(index), "Zero-copy image has only one buffer at index 0");
            
            ObjectDisposedException.ThrowIf(_isDisposed, this);
            return _userBuffer.Value.GetLineSize(0);
        }
        
        /// <summary>
        /// Static and shared by every instance. Because the deadline is set when the type is first
        /// used, the first trace can come no sooner than 10 s after that.
        /// </summary>
        static DateTime _nextDisposeTraceTime = DateTime.UtcNow.AddSeconds(10);
        static int _disposedFramesSinceLastLog = 0;

        /// <summary>
        /// Hands the buffer back to the pool, releases this image's share of it and of the
        /// Spinnaker image (which gives the buffer back to the SDK), and traces the disposed frame
        /// count at most every 10 s.
        /// </summary>
        public override void Dispose()
        {
            // Repeated calls return here, so the buffer is handed back to the pool only once per
            // image.
            if (_isDisposed)
                return;
            _isDisposed = true;

            _spinnakerBufferPool.ReturnBuffer(_userBuffer);
            _userBuffer.Dispose();
            _spinnakerImageRef?.Dispose();

            // The count since the last trace is raised atomically and includes this frame. When
            // the deadline passes, the next one is set 10 s on and the count goes back to zero.
            // For example, 300 disposals in one window log "300".
            var disposed = Interlocked.Increment(ref _disposedFramesSinceLastLog);
            var now = DateTime.UtcNow;
            if (now >= _nextDisposeTraceTime)
            {
                _nextDisposeTraceTime = now.AddSeconds(10);
                Interlocked.Exchange(ref _disposedFramesSinceLastLog, 0);
                Log.Video.Trace($"Zero-copy images disposed in the last 10 s: {disposed}");
            }
        }
    }
}
