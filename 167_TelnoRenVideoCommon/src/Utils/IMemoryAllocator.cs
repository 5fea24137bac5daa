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
    }
}
