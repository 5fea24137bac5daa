/*
 * Presents a region of a referenced parent buffer as its own NativeBufferBase: it asks the parent
 * for a view starting at the offset and reports the size it was given rather than the parent's
 * remaining length. Dispose releases the view, then the parent reference, then runs the base
 * cleanup.
 */
#region

using System;
using System.Runtime.InteropServices;
using MelraLin.Utils.Utils;

#endregion

namespace MelraLin.Video.Core
{
    public sealed class NativeBufferSubOffset : NativeBufferBase
    {
        private readonly IRef<NativeBufferBase> _handleRef;

        private readonly SafeBuffer _handleRefSubBuffer;

        private bool _isDisposed;

        public NativeBufferSubOffset(IRef<NativeBufferBase> handle, ulong offset, ulong size)
        {
            _handleRef = handle;
            // The offset goes in as a pointer-sized value, which the parent checks against its own
            // Size.
            _handleRefSubBuffer = _handleRef.Value.GetSubBufferOffset((nint)offset);

            Handle = _handleRefSubBuffer;
            Size = size;
        }

        public override void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _handleRefSubBuffer.Dispose();
                _handleRef.Dispose();
            }
            finally
            {
                base.Dispose();
                _isDisposed = true;
            }
        }
    }
}
