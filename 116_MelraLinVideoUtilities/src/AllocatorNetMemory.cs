/*
 * Serves allocations from a managed byte array pinned in place, so the base allocator gets a
 * SafeBuffer over a stable address that the garbage collector will not move.
 */
using System.Runtime.InteropServices;

namespace MelraLin.Video.Utilities
{
    public class AllocatorNetMemory : BaseAllocator<AllocatorNetMemory.NetMemorySafeHandle>
    {
        public class NetMemorySafeHandle : SafeBuffer
        {
            private byte[] _buffer;
            private readonly GCHandle _pBuffer;

            public NetMemorySafeHandle(ulong size) : base(true)
            {
                _buffer = new byte[size];
                // Pinning keeps the array's address valid for as long as the handle holds it.
                _pBuffer = GCHandle.Alloc(_buffer, GCHandleType.Pinned);
                SetHandle(_pBuffer.AddrOfPinnedObject());
                Initialize(size);
            }

            /// <summary>
            /// Unpins the array and drops the reference so the collector can reclaim it once the
            /// handle is released.
            /// </summary>
            protected override bool ReleaseHandle()
            {
                _pBuffer.Free();
                _buffer = null;
                return true;
            }
        }

        public AllocatorNetMemory()
        {
        }

        protected override NetMemorySafeHandle InternalAlloc(ulong size)
        {
            return new NetMemorySafeHandle(size);
        }
    }
}
