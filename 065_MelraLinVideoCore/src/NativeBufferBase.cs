/*
 * Owns a native memory block through a SafeBuffer and hands out SafeBuffer views that start inside
 * the block and run to its end. Each view is recorded under a lock on this object, and Dispose
 * disposes every recorded view before the main handle in the same call. Equality and hashing go by
 * the handle object alone, so two wrappers over the same SafeBuffer instance compare equal.
 */
#region

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

#endregion

namespace MelraLin.Video.Core
{
    public class NativeBufferBase : IDisposable
    {
        private bool _isDisposed;

        /// <summary>
        /// Created on the first sub-buffer request; null means no view was handed out yet.
        /// </summary>
        private List<HandleRefSafeBuffer> _subBuffers;

        public SafeBuffer Handle { get; protected set; }

        public ulong Size { get; protected set; }

        public virtual void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                // Locking this object, as both sub-buffer methods do, keeps a view from being
                // added while the list is disposed and cleared.
                lock (this)
                {
                    if (_subBuffers is not null)
                    {
                        foreach (HandleRefSafeBuffer buffer in _subBuffers)
                        {
                            lock (buffer)
                            {
                                buffer.Dispose();
                            }
                        }

                        _subBuffers.Clear();
                    }

                    Handle.Dispose();
                }
            }
            finally
            {
                _isDisposed = true;
            }
        }

        public bool Equals(NativeBufferBase other)
        {
            return other is not null && Handle.Equals(other.Handle);
        }

        public override bool Equals(object other)
        {
            return Equals(other as NativeBufferBase);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Handle);
        }

        public SafeBuffer GetSubBuffer(IntPtr dataPtr)
        {
            IntPtr startPtr = Handle.DangerousGetHandle();
            // Pointers before the start are rejected; a pointer exactly at the end passes and
            // yields a zero-length view.
            if ((long)dataPtr < (long)startPtr)
            {
                throw new ArgumentException("Buffer ptr outside expected area", nameof(dataPtr));
            }

            if (dataPtr > (startPtr + (long)Size))
            {
                throw new ArgumentException("Buffer ptr outside expected area", nameof(dataPtr));
            }

            // Example: start 0x1000, Size 0x100 and dataPtr 0x1040 give a remaining length of 0xC0
            // bytes.
            ulong remaining = (ulong)startPtr + Size - (ulong)dataPtr;

            // Passing this as owner keeps a reference from the view back to this buffer until the
            // view is released.
            var buffer = new HandleRefSafeBuffer(dataPtr, (uint)remaining, this);

            lock (this)
            {
                _subBuffers ??= new List<HandleRefSafeBuffer>();
                _subBuffers.Add(buffer);
            }

            return buffer;
        }

        public SafeBuffer GetSubBufferOffset(IntPtr offset)
        {
            IntPtr startPtr = Handle.DangerousGetHandle();

            // An offset equal to Size is accepted and gives a zero-length view; the view starts at
            // the block start plus the offset.
            if (offset > (long)Size)
            {
                throw new ArgumentException("Buffer offset outside expected area", nameof(offset));
            }

            ulong remaining = Size - (ulong)offset;

            var buffer = new HandleRefSafeBuffer((IntPtr)((long)startPtr + (long)offset), (uint)remaining, this);

            lock (this)
            {
                _subBuffers ??= new List<HandleRefSafeBuffer>();
                _subBuffers.Add(buffer);
            }

            return buffer;
        }

        /// <summary>
        /// Does nothing here; NativeBuffer overrides it to dispose its handle.
        /// </summary>
        public virtual void ReleaseBuffer()
        {
        }

        public override string ToString()
        {
            long ptr = Handle.DangerousGetHandle().ToInt64();
            return $"NativeBufferBase: Handle.Ptr 0x{ptr:X}, Size {Size}";
        }
    }
}
