using System.Collections.Generic;

namespace TelnoRen.Video.Common.Utils
{
    /// <summary>
    /// Source of frame buffers for RingBuffer; every buffer it hands out is returned through
    /// ReleaseBuffer.
    /// </summary>
    public interface IMemoryAllocator<T>:System.IDisposable where T : Buffer
    {
        long TotalMemAllocated { get; }
        int NumAllocBuffers { get; }
        IEnumerable<T> BuffersAllocated { get; }
        IEnumerable<T> BuffersReleased { get; }
        T AllocateBuffer(uint size);
        void ReleaseBuffer(T buffer);
        void ReleaseAllBuffers();
        void FlushBuffers();

        /// <summary>
        /// When set, a released buffer larger than a request may be handed out for it; otherwise only
        /// one of exactly the size made for the request is.
        /// </summary>
        bool UseOverAllocation { get; set; }

        /// <summary>The largest buffer made; a larger request gets no memory.</summary>
        uint MaxBufferSize { get; set; }

        /// <summary>The smallest buffer made; a smaller request gets a buffer of this size.</summary>
        uint MinBufferSize { get; set; }
    }
}
