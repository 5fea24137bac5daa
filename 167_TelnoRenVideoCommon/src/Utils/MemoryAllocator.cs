/*
 * Hands out unmanaged buffers from a pool guarded by one lock on the buffer dictionary, so members
 * may be called from several threads. AllocateBuffer reuses a released buffer of matching size
 * before calling AllocHGlobal. ReleaseBuffer only marks a buffer as reusable. FlushBuffers frees
 * released buffers and drops them from the pool, and Dispose releases and flushes all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using TelnoRen.Services.Logging;

namespace TelnoRen.Video.Common.Utils
{
    /// <summary>
    /// Pool of unmanaged buffers. A released buffer keeps its memory and is handed out again for
    /// a request of exactly its size; FlushBuffers frees the memory of the released ones. When
    /// memory can not be had the buffer comes back with a zero pointer.
    /// </summary>
    public class MemoryAllocator<T> : IMemoryAllocator<T> where T : Buffer, new()
    {
        private readonly Dictionary<T, bool> _buffers = new Dictionary<T, bool>(); // value: released
        private readonly ISCLogger _logger;
        /// <summary>
        /// Bytes held by pooled buffers, whether handed out or released; only FlushBuffers lowers
        /// it.
        /// </summary>
        private long _totalMemAllocated;

        public MemoryAllocator(ISCLogger logger)
        {
            _logger = logger;
        }

        public long TotalMemAllocated
        {
            get { lock (_buffers) return _totalMemAllocated; }
        }

        public int NumAllocBuffers
        {
            get { lock (_buffers) return _buffers.Count; }
        }

        public IEnumerable<T> BuffersAllocated
        {
            // ToList copies the selection inside the lock, so callers can enumerate it while other
            // threads change the pool.
            get { lock (_buffers) return _buffers.Where(a => !a.Value).Select(a => a.Key).ToList(); }
        }

        public IEnumerable<T> BuffersReleased
        {
            get { lock (_buffers) return _buffers.Where(a => a.Value).Select(a => a.Key).ToList(); }
        }

        public bool UseOverAllocation { get; set; }

        public uint MaxBufferSize { get; set; } = uint.MaxValue;

        public uint MinBufferSize { get; set; }

        public T AllocateBuffer(uint size)
        {
            lock (_buffers)
            {
                // A request above the maximum leaves the pool untouched: the returned buffer has
                // no memory and is not tracked, so releasing it does nothing.
                if (size > MaxBufferSize)
                {
                    if (_logger != null)
                        _logger.Error($"MemoryAllocator will not allocate {size} bytes, above the maximum buffer size of {MaxBufferSize}");
                    return new T { BufferSize = size, BufferPtr = IntPtr.Zero };
                }
                // Requests are rounded up: with MinBufferSize 4096, a request for 1000 bytes looks
                // for, or allocates, a 4096-byte buffer.
                size = Math.Max(size, MinBufferSize);
                // A released buffer matches on exact size, or on any larger size when
                // UseOverAllocation is set, so BufferSize may exceed the request; when nothing
                // matches, the key is null.
                var reused = _buffers.FirstOrDefault(a => a.Value && (a.Key.BufferSize == size || (UseOverAllocation && a.Key.BufferSize > size))).Key;
                if (reused != null)
                {
                    _buffers[reused] = false;
                    return reused;
                }

                var buffer = new T { BufferSize = size };
                try
                {
                    buffer.BufferPtr = Marshal.AllocHGlobal(new IntPtr(size));
                }
                catch (OutOfMemoryException e)
                {
                    if (_logger != null)
                        _logger.Error(e, $"MemoryAllocator could not allocate {size} bytes ({_totalMemAllocated} bytes in {_buffers.Count} buffers held)");
                    // A failed allocation returns a buffer with a zero pointer that never enters
                    // the pool or the total.
                    buffer.BufferPtr = IntPtr.Zero;
                    return buffer;
                }
                _totalMemAllocated += size;
                _buffers.Add(buffer, false);
                return buffer;
            }
        }

        /// <summary>
        /// Buffers this pool did not hand out are ignored.
        /// </summary>
        public void ReleaseBuffer(T buffer)
        {
            lock (_buffers)
            {
                if (buffer != null && _buffers.ContainsKey(buffer))
                    _buffers[buffer] = true;
            }
        }

        public void ReleaseAllBuffers()
        {
            lock (_buffers)
            {
                foreach (var buffer in _buffers.Keys.ToList())
                    _buffers[buffer] = true;
            }
        }

        public void FlushBuffers()
        {
            lock (_buffers)
            {
                // Only released buffers are freed; buffers still handed out keep their memory.
                foreach (var buffer in _buffers.Where(a => a.Value).Select(a => a.Key).ToList())
                {
                    Marshal.FreeHGlobal(buffer.BufferPtr);
                    _totalMemAllocated -= buffer.BufferSize;
                    // Zeroing the pointer means any reference still held to this buffer shows no
                    // memory.
                    buffer.BufferPtr = IntPtr.Zero;
                    _buffers.Remove(buffer);
                }
            }
        }

        public void Dispose()
        {
            // Marking every buffer released first makes the flush free all of them, including
            // buffers still handed out, whose pointers become zero.
            ReleaseAllBuffers();
            FlushBuffers();
        }
    }
}
