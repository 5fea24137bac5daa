/*
 * Keeps a bounded FIFO of frames whose memory comes from a MemoryAllocator, and drops and releases
 * the oldest frame when a new one would go past QueueCapacity. Frames pulled out with GetFrames
 * move into ExternalUseFrames until ReleaseFrame or ReleaseFrames hands their memory back to the
 * allocator. Work on the queue locks _queue, and work on the external list locks
 * _externalUseFrames. When both are needed, _queue is always taken first. After Dispose,
 * GetEmptyBuffer and EnqueueFrame throw.
 */
using System;
using System.Collections.Generic;
using TelnoRen.Services.Logging;

namespace TelnoRen.Video.Common.Utils
{
    public class RingBuffer<T> : IDisposable where T : Buffer, new()
    {
        public delegate void ZeroFrameDelegate( T frame );   
        private bool _disposed = false;
        private Queue<T> _queue;
        /// <summary>
        /// Frames that GetFrames has handed out; the caller holds each one until it is released.
        /// </summary>
        private readonly List<T> _externalUseFrames = new List<T>();
        /// <summary>
        /// "frames" - number of frames to hold
        /// </summary>
        public RingBuffer(int frames, ISCLogger logger)
        {
            QueueCapacity = frames;
            // Each ring buffer makes its own allocator, and the settable Allocator property can
            // replace it.
            Allocator = new MemoryAllocator<T>( logger );
            _queue = new Queue<T>();
        }
        public IMemoryAllocator<T> Allocator { get; set; }
        public delegate IDictionary<string, int> FrameGetBufferNeeds();        
        public List<T> ExternalUseFrames { get { return _externalUseFrames; } }
        public int QueueSize { get { return _queue.Count; } }
        public int QueueCapacity { get; set; }        
        public void Dispose()
        {
            // Disposal empties both lists without releasing each frame to the allocator, and then
            // disposes the allocator itself.
            _disposed = true;
            _queue.Clear();
            _externalUseFrames.Clear();
            Allocator.Dispose();
        }        
        public T GetEmptyBuffer(uint size)
        {
            if (_disposed)
                throw new Exception("Disposed");
            lock ( _queue )
            {

                // A full queue drops its oldest frame first; the new buffer is not queued here.
                // With capacity 3 and 3 frames queued, this goes down to 2, and EnqueueFrame
                // brings it back to 3.
                if ( QueueSize >= QueueCapacity && QueueSize > 0)
                {
                    //overflow!
                    T oldFrame = _queue.Dequeue();                    
		            // The QueueSize > 0 check stops Dequeue from throwing on an empty queue when
		            // the capacity is 0.
		            ReleaseFrame(oldFrame);
                }

                var newFrame = Allocator.AllocateBuffer( size );
                if ( newFrame.BufferPtr == System.IntPtr.Zero)
                {
                    throw new Exception( string.Format("Memory allocator can not allocate {0} bytes", size ) );
                }
                return newFrame;
            }
        }

        public void EnqueueFrame(T frame)
        {
            if ( _disposed )
                throw new ObjectDisposedException( "Disposed" );

           
            lock ( _queue )
            {

                if (QueueSize >= QueueCapacity && QueueSize > 0 )
                {
                    //overflow!
                    T oldFrame = _queue.Dequeue();
                    ReleaseFrame(oldFrame);
                }
                _queue.Enqueue( frame );
            }
            return;
        }

        /// <summary>
        /// Fills the queue up to its capacity with empty frames of the given size, so every slot has
        /// its memory before the first frame arrives. A frame the allocator can not give memory for
        /// throws, as in GetEmptyBuffer.
        /// </summary>
        public void AllocateAllFrames(uint size)
        {
            lock ( _queue )
            {
                while (QueueSize < QueueCapacity)
                {
                    // GetEmptyBuffer takes the _queue lock again, which is allowed because Monitor
                    // locks are re-entrant; it drops nothing here because the queue is below
                    // capacity.
                    _queue.Enqueue(GetEmptyBuffer(size));
                }
            }
        }

        public List<T> GetFrames( Predicate<T> frameMatcher )
        {
            //Get list of frames bool to true according to frameMatcher
            List<T> matchedFrames = new List<T>();
            List<T> notMatchedFrames = new List<T>();
            lock ( _queue )
            {
                foreach ( T frame in _queue )
                {
                    if (frameMatcher(frame))
                        matchedFrames.Add(frame);
                    else
                        notMatchedFrames.Add( frame );
                }
                // Unmatched frames are queued again in their original order, so only the matched
                // ones leave the queue.
                _queue.Clear();
                foreach ( T frame in notMatchedFrames )
                    _queue.Enqueue( frame );
                lock(_externalUseFrames)
                    _externalUseFrames.AddRange(matchedFrames);
            }
            //push every frame from this queue into external use list
            return matchedFrames;
        }

        public void ReleaseFrame(T frame)
        {
            
            lock(_externalUseFrames)
            {
                // A frame that is not in the list, such as one dropped from the queue on overflow,
                // is still handed back to the allocator.
                _externalUseFrames.Remove(frame);
                Allocator.ReleaseBuffer(frame);

            }
            
        }

        public void Resize(int newSize)
        {
            // Negative sizes throw. Every queued frame is released before the new capacity
            // applies, so resizing always empties the queue.
            if(newSize < 0)
                throw new ArgumentException("Must be > 0");

            lock(_queue)
            {
                while(QueueSize > 0)
                    ReleaseFrame( _queue.Dequeue() );
                QueueCapacity = newSize;
            }
            
        }
        public void Clear()
        {
            lock(_queue)
            {
                // Queued frames go back one by one before the allocator is told to flush and
                // release everything.
                while(QueueSize > 0)
                    ReleaseFrame( _queue.Dequeue() );

                    Allocator.FlushBuffers();
                    Allocator.ReleaseAllBuffers();
            }
        }

        public IEnumerable<T> GetQueue()
        {
             // Returns a snapshot; the frames stay in the queue and are not added to
             // ExternalUseFrames.
             lock ( _queue )              
                 return _queue.ToArray();
        }
        
        public void ReleaseFrames( IEnumerable<T> frames)
        {
             lock(_externalUseFrames)
             {
                 // A null sequence is ignored; ReleaseFrame takes the same lock again without
                 // blocking.
                 if(frames != null)
                 {
                     foreach (T frame in frames)
                     {
                         ReleaseFrame(frame);
                     }
                 }
             }
        }

        /// <summary>
        /// Make sure to release frame returned by this method
        /// </summary>
        public List<T> GetAllFrames()
        {
            lock ( _queue )
            {
                // Like GetQueue, this copies the queue without removing frames or recording them
                // as in external use.
                List< T > returnList = new List< T >( _queue.ToArray() );
                return returnList;
            }
        }

        /// <summary>
        /// Make sure to release frame returned by this method
        /// </summary>
        public IEnumerable<T> GetQueueCopy()
        {
            lock ( _queue )
            {
                List<T> returnList = new List<T>( _queue.ToArray() );
                return returnList;
            }
        }
    }
}
