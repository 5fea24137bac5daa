/*
 * Allocates T values by byte size and takes them back, reporting total memory, buffer count and
 * the allocated and released buffers.
 */
using System;
using System.Collections.Generic;

namespace TelnoRen.Video.Prosilica.GigE
{
    public interface IMemoryAllocator<T> : IDisposable
    {
        long TotalMemAllocated { get; }
        int NumAllocBuffers { get; }

        IEnumerable<Buffer> BuffersAllocated { get; }
        IEnumerable<Buffer> BuffersReleased { get; }
        
        T AllocateBuffer(uint size);
        void ReleaseBuffer(T buf);
    }
}
