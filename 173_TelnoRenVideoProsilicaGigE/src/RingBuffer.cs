/*
 * A bounded FIFO of frames whose memory comes from a MemoryAllocator, with callers supplying
 * delegates to read and clear a frame's buffer. A producer gets memory from GetEmptyBuffer, which
 * recycles the oldest frame's buffer once the queue is full, and queues the filled frame with
 * EnqueueFrame. GetFrames moves matching frames out of the queue into ExternalUseFrames until
 * ReleaseFrame or ReleaseFrames returns their memory. Locks are taken with _queue first, then
 * _externalUseFrames or _createdBuffers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using TelnoRen.Common.Logging;

namespace TelnoRen.Video.Prosilica.GigE
{   
    public class RingBuffer<T> : IDisposable where T : class, new()
    {
        private Queue<T> _queue = null;
        private bool _disposed;

        private readonly List<Buffer> _createdBuffers = new List<Buffer>();
        private readonly List<T> _externalUseFrames = new List<T>();

        public RingBuffer(int frames, ISCLogger logger)
        {
            QueueCapacity = frames;
            Allocator = new MemoryAllocator(logger);
            _queue = new Queue<T>();
        }

        public int QueueSize
        {
            get { return _queue.Count; }
        }

        public int QueueCapacity { get; set; }

        public IMemoryAllocator<Buffer> Allocator { get; set; }

        public List<T> ExternalUseFrames
        {
            get { return _externalUseFrames; }
        }

        public delegate Buffer GetFrameBufferDelegate(T frame);

        public delegate T SetFrameBufferDelegate(Buffer buffer, T frame);

        public delegate T CreateNewFrameDelegate();

        public delegate IDictionary<string, int> FrameGetBufferNeeds(); // Used to determine how much memory per buffer allocated frame is needed for growable needs, Frame Get Needs.
        
        public delegate void ZeroFrameDelegate(T frame);
        
        /// <summary>
        /// GetFrameBuffer must be set before buffers are recycled or released, and ZeroFrame before
        /// Dispose, because both are called without null checks.
        /// </summary>
        public GetFrameBufferDelegate GetFrameBuffer;
        public SetFrameBufferDelegate SetFrameBuffer;
        public CreateNewFrameDelegate CreateNewFrame;
        public ZeroFrameDelegate ZeroFrame;

        // Dequeues the oldest frame if buffer is full
        // May return the current frame, the buffer for which is empty
        public Buffer GetEmptyBuffer(uint size)
        {
            if (_disposed)
                throw new Exception("Disposed");
            
            lock (_queue)
            {
                // When the queue is full, the oldest frame is dropped and its buffer is reused as
                // it is, so size is ignored here. For example, with capacity 3 and 3 frames
                // queued, the oldest frame's buffer is returned and stays tracked. The QueueSize >
                // 0 test makes a zero capacity allocate instead of dequeuing from an empty queue.
                if (QueueSize >= QueueCapacity && QueueSize > 0)
                    return GetFrameBuffer(_queue.Dequeue());

                var buffer = Allocator.AllocateBuffer(size);
                // A ZeroBuffer result means the allocation failed, and it is turned into an
                // exception.
                if (buffer == Buffer.ZeroBuffer)
                    throw new Exception(string.Format("Memory allocator can not allocate {0} bytes", size));

                // Every allocation is tracked until it is released, so that Dispose frees only
                // the memory still held.
                lock (_createdBuffers)
                {
                    _createdBuffers.Add(buffer);
                }
                return buffer;
            }
        }

        public void EnqueueFrame(T frame)
        {
            if (_disposed)
                throw new Exception("Disposed");

            lock (_queue)
            {
                // A full queue drops its oldest frame and frees that frame's buffer, so at most
                // QueueCapacity frames are kept. If GetEmptyBuffer already dequeued one, the queue
                // has room and nothing is dropped.
                if (QueueSize >= QueueCapacity && QueueSize > 0)
                {
                    var oldFrame = _queue.Dequeue();
                    ReleaseFrameBuffer(oldFrame);
                }
                _queue.Enqueue(frame);
            }
        }

        public List<T> GetFrames(Predicate<T> frameMatcher)
        {
            var res = new List<T>();
            var _notRes = new List<T>();
            lock (_queue)
            {
                // Matching frames are removed and the rest are re-queued in their original order;
                // the returned frames are also listed in ExternalUseFrames until released.
                foreach (var item in _queue)
                {
                    if (frameMatcher(item))
                        res.Add(item);
                    else
                        _notRes.Add(item);
                }
                _queue.Clear();
                foreach (var item in _notRes)
                    _queue.Enqueue(item);
                lock (_externalUseFrames)
                {
                    _externalUseFrames.AddRange(res);
                }
            }
            return res;
        }

        public void Dispose()
        {
            // This is set first, so GetEmptyBuffer and EnqueueFrame throw from now on.
            _disposed = true;

            T frame;
            lock (_queue)
            {
                while (_queue.Count > 0)
                {
                    frame = _queue.Dequeue();
                    // Each queued frame is cleared under its own lock. Then every still-tracked
                    // buffer, including those of frames handed out by GetFrames, is returned
                    // before the allocator is disposed.
                    lock (frame)
                    {
                        ZeroFrame(frame);
                    }
                }
            }
            
            lock (_createdBuffers)
            {
                foreach (var buffer in _createdBuffers)
                {
                    Allocator.ReleaseBuffer(buffer);
                }
            }

            _queue.Clear();
            _externalUseFrames.Clear();
            _createdBuffers.Clear();
            Allocator.Dispose();
        }

        public void ReleaseFrame(T frame)
        {
            lock (_externalUseFrames)
            {
                _externalUseFrames.Remove(frame);
                ReleaseFrameBuffer(frame);
            }
        }        

        // The buffer goes back to the allocator and leaves the tracked list, so Dispose does not
        // release it again.
        private void ReleaseFrameBuffer(T frame)
        {
            var buffer = GetFrameBuffer(frame);
            Allocator.ReleaseBuffer(buffer);
            lock (_createdBuffers)
            {
                _createdBuffers.Remove(buffer);
            }
        }

        public void Resize(int newSize)
        {
            // Zero is accepted; only negative sizes throw.
            if (newSize < 0)
                throw new ArgumentException("Must be > 0");

            lock (_queue)
            {
                // Shrinking drops the oldest frames and frees their buffers: with 5 queued and
                // newSize 2, three are released. Growing only raises the capacity.
                while (newSize < QueueSize)
                {
                    var oldFrame = _queue.Dequeue();
                    ReleaseFrame(oldFrame);
                }
                    
                QueueCapacity = newSize;
            }
        }

        public IEnumerable<T> GetQ()
        {            
            IEnumerable<T> locq;

            lock (_queue)
            {
                // A copy is taken under the lock, so callers can enumerate it while the queue
                // keeps changing.
                locq = _queue.ToArray();
            }

            return locq;
        }

        public void ReleaseFrames(IList<T> frames)
        {
            lock (_externalUseFrames)
            {
                // A null list is ignored; each listed frame leaves ExternalUseFrames and its
                // buffer is freed.
                if (frames != null)
                {
                    foreach (var frame in frames)
                    {
                        _externalUseFrames.Remove(frame);
                        ReleaseFrameBuffer(frame);
                    }
                }
            }
        }
    }
}
