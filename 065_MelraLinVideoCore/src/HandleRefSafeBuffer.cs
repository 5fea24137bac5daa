/*
 * Wraps a pointer and size as a SafeBuffer while holding a HandleRef that pairs the pointer with
 * the object that owns the memory.
 */
#region

using System;
using System.Runtime.InteropServices;
using MelraLin.MotionCatalyst.DomainModel.Video;

#endregion

namespace MelraLin.Video.Core
{
    public sealed class HandleRefSafeBuffer : SafeBufferInit
    {
        private HandleRef _handleRef;

        public HandleRefSafeBuffer(IntPtr ptr, uint size, IDisposable owner)
            : base(ptr, size)
        {
            _handleRef = new HandleRef(owner, ptr);
        }

        protected override bool ReleaseHandle()
        {
            // Releasing frees no memory; it only drops the owner reference and reports success.
            _handleRef = default;

            return true;
        }
    }
}
