/*
 * Allocates fixed blocks from the Windows global heap for the base allocator and calls
 * Initialize(size) on each handle before returning it.
 */
using System;
using MelraLin.Win32.Interop.Win32;

namespace MelraLin.Video.Utilities
{
    public class AllocatorGlobalAllocFixed : BaseAllocator<Kernel32.HGLOBAL>
    {
        public AllocatorGlobalAllocFixed()
        {
        }

        protected override Kernel32.HGLOBAL InternalAlloc(ulong size)
        {
            // With GMEM_FIXED the returned handle value is the memory address itself.
            var buffer = Kernel32.GlobalAlloc(Kernel32.GlobalMemoryFlags.GMEM_FIXED, (UIntPtr) size);
            buffer.Initialize(size);
            return buffer;
        }
    }
}
