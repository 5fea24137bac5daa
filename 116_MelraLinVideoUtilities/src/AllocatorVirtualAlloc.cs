/*
 * Commits read-write virtual memory at an address the system chooses and calls Initialize(size) on
 * the handle for the base allocator; newly committed pages start zero-filled.
 */
using System;
using MelraLin.Win32.Interop.Win32;

namespace MelraLin.Video.Utilities
{
    internal class AllocatorVirtualAlloc : BaseAllocator<Kernel32.VirtualAllocHandle>
    {
        public AllocatorVirtualAlloc()
        {
        }

        protected override Kernel32.VirtualAllocHandle InternalAlloc(ulong size)
        {
            // Passing NULL lets the system pick the base address, and the system rounds the size
            // up to whole pages.
            var buffer = Kernel32.VirtualAlloc(Kernel32.VirtualAllocHandle.NULL,
                                               (UIntPtr) size,
                                               Kernel32.AllocationType.MEM_COMMIT,
                                               Kernel32.MemoryProtection.PAGE_READWRITE);
            buffer.Initialize(size);
            return buffer;
        }
    }
}
