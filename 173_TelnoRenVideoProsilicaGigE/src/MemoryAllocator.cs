/*
 * Pools pinned managed byte arrays and hands them out as raw buffers. AllocateBuffer first reuses
 * a released buffer of exactly the requested size; otherwise it pins a new array and adds its size
 * to a running total. ReleaseBuffer only marks a buffer as reusable, and memory is unpinned only
 * by FlushBuffers, which frees every released buffer and subtracts its size. AllocateBuffer,
 * ReleaseBuffer and FlushBuffers lock on the buffer dictionary, while the counting properties read
 * it without the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using TelnoRen.Common.Logging;

namespace TelnoRen.Video.Prosilica.GigE
{
    public class MemoryAllocator : IMemoryAllocator<Buffer>, IDisposable
    {
        /// <summary>
        /// A buffer stays here in either state until FlushBuffers removes it, so NumAllocBuffers
        /// counts both in-use and released buffers.
        /// </summary>
        private readonly Dictionary<Buffer, AllocateStateEnum> _allocatedBuffers = new Dictionary<Buffer, AllocateStateEnum>();
        /// <summary>
        /// Maps each pinned address to its handle so Free can unpin it from the pointer alone.
        /// </summary>
        private readonly Dictionary<IntPtr, GCHandle> _allocatedGCHandles = new Dictionary<IntPtr, GCHandle>();
        /// <summary>
        /// Sum of the sizes of every buffer in the dictionary, in use or released; it drops only in
        /// FlushBuffers.
        /// </summary>
        private long _allocatedBytesTotal = 0;
        private ISCLogger Logger { get; set; }

        private enum AllocateStateEnum
        {
            Allocated = 1,
            Released = 2
        }

        public MemoryAllocator(ISCLogger logger)
        {
            Logger = logger;
            MaximumAllocateMemory = 1099511627776; // 1TB
        }

        public long MaximumAllocateMemory { get; set; }

        public Buffer AllocateBuffer(uint bytes)
        {
            lock (_allocatedBuffers)
            {
                _allocatedBuffers.Count(a => a.Value == AllocateStateEnum.Allocated);
                _allocatedBuffers.Count(a => a.Value == AllocateStateEnum.Released);
                var buffer = FindReleasedBuffer(bytes);
                if (buffer == Buffer.ZeroBuffer)
                {
                    // The check uses >=, so a request that would land exactly on the limit is
                    // refused: with a limit of 100, 60 held and a request of 40, 100 >= 100, so
                    // released buffers are flushed and the check is repeated.
                    if ((long)bytes + _allocatedBytesTotal >= MaximumAllocateMemory)
                    {
                        FlushBuffers();
                        if ((long)bytes + _allocatedBytesTotal >= MaximumAllocateMemory)
                        {
                            // Callers detect this failure by comparing the result with
                            // Buffer.ZeroBuffer.
                            return buffer; // zero buffer
                        }
                    }
                    // Allocate logs failures and returns IntPtr.Zero; the zero buffer is then
                    // returned and nothing is pooled or counted.
                    var ptrBuffer = Allocate(bytes);
                    if (ptrBuffer == IntPtr.Zero)
                    {
                        return Buffer.ZeroBuffer;
                    }
                    buffer = new Buffer { Ptr = ptrBuffer, Size = bytes };
                    _allocatedBytesTotal += bytes;
                    _allocatedBuffers.Add(buffer, AllocateStateEnum.Allocated);
                }
                return buffer;
            }
        }

        public void ReleaseBuffer(Buffer buffer)
        {
            lock (_allocatedBuffers)
            {
                if (_allocatedBuffers.ContainsKey(buffer))
                {
                    // Unknown buffers, including the zero buffer, are ignored; the memory stays
                    // pinned and is kept for reuse.
                    _allocatedBuffers[buffer] = AllocateStateEnum.Released;
                }
            }
        }

        public long TotalMemAllocated
        {
            get { return _allocatedBytesTotal; }
        }

        public int NumAllocBuffers
        {
            get { return _allocatedBuffers.Count; }
        }

        public IEnumerable<Buffer> BuffersAllocated
        {
            get { return _allocatedBuffers.Where(a => a.Value == AllocateStateEnum.Allocated).Select(a => a.Key); }
        }

        public IEnumerable<Buffer> BuffersReleased
        {
            get { return _allocatedBuffers.Where(a => a.Value == AllocateStateEnum.Released).Select(a => a.Key); }
        }

        public void Dispose()
        {
            ReleaseAllBuffers();
            FlushBuffers();
        }

        /// <summary>
        /// Takes the first released buffer whose size matches exactly, so a larger released buffer
        /// is not used. Taking the lock again from AllocateBuffer is allowed because Monitor locks
        /// are reentrant.
        /// </summary>
        private Buffer FindReleasedBuffer(long bytes)
        {
            lock (_allocatedBuffers)
            {
                var buffer = Buffer.ZeroBuffer;
                foreach (var item in _allocatedBuffers)
                {
                    if (item.Value == AllocateStateEnum.Released)
                    {
                        if ((long)item.Key.Size == bytes)
                        {
                            buffer = item.Key;
                            break;
                        }
                    }
                }
                if (buffer != Buffer.ZeroBuffer)
                {
                    _allocatedBuffers[buffer] = AllocateStateEnum.Allocated;
                }
                return buffer;
            }
        }

        public void FlushBuffers()
        {
            lock (_allocatedBuffers)
            {
                // Keys are gathered first because removing entries from a Dictionary while
                // enumerating it throws.
                var removeItems = new List<Buffer>();
                foreach (var item in _allocatedBuffers)
                {
                    if (item.Value == AllocateStateEnum.Released)
                    {
                        removeItems.Add(item.Key);
                    }
                }
                foreach (var item in removeItems)
                {
                    _allocatedBuffers.Remove(item);
                    Free(item.Ptr);
                    _allocatedBytesTotal -= item.Size;
                }
            }
        }

        /// <summary>
        /// Marks every buffer as released, including ones still handed out, so the FlushBuffers
        /// that Dispose calls next frees them all.
        /// </summary>
        private void ReleaseAllBuffers()
        {
            // The keys are copied because ReleaseBuffer writes to the dictionary while the loop
            // runs.
            var allBuffers = _allocatedBuffers.Keys.ToList();
            foreach (var key in allBuffers)
            {
                ReleaseBuffer(key);
            }
        }

        private IntPtr Allocate(uint bytes)
        {
            try
            {
                var copyOut = new byte[bytes];
                // Pinning keeps the array's address fixed until Free, and that address is the
                // pointer handed out in the Buffer.
                var gcHandle = GCHandle.Alloc(copyOut, GCHandleType.Pinned);
                _allocatedGCHandles.Add(gcHandle.AddrOfPinnedObject(), gcHandle);
                return gcHandle.AddrOfPinnedObject();
            }
            catch (Exception ex)
            {
                Logger.Error("Allocate failed. " + ex);
                return IntPtr.Zero;
            }
        }

        private void Free(IntPtr ptr)
        {
            try
            {
                // For an unknown pointer the indexer throws KeyNotFoundException, which is logged;
                // FlushBuffers still subtracts the buffer's size afterwards.
                _allocatedGCHandles[ptr].Free();
                _allocatedGCHandles.Remove(ptr);
            }
            catch (Exception ex)
            {
                Logger.Error("Free failed. " + ex);
            }
        }

        private void ZeroBuffer(Buffer buffer)
        {
            for (int ii = 0; ii < (long)buffer.Size; ii++)
                Marshal.WriteByte(buffer.Ptr, ii, 0);
        }
    }
}
