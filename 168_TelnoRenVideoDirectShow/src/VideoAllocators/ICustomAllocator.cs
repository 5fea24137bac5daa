/*
 * Declares a disposable allocator that raises events for new frames and surfaces.
 */
using System;

namespace TelnoRen.Video.DirectShow.VideoAllocators
{
    public interface ICustomAllocator : IDisposable
    {
        event Action NewAllocatorFrame;
        event Action<object, IntPtr, object> NewAllocatorSurface;
    }
}
