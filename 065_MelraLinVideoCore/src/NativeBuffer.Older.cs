/*
 * Wraps a SafeBuffer and its size as a NativeBufferBase; ReleaseBuffer disposes only the handle,
 * while Dispose runs the base cleanup, which also disposes any sub-buffers handed out.
 */
#region

using System.Runtime.InteropServices;

#endregion

namespace MelraLin.Video.Core
{
    public sealed class NativeBuffer : NativeBufferBase
    {
        private bool _isDisposed;

        public NativeBuffer(SafeBuffer handle, ulong size)
        {
            Handle = handle;
            Size = size;
        }

        public override string ToString()
        {
            return $"NativeBuffer: Handle.Ptr {Handle.DangerousGetHandle()}, Size {Size}";
        }

        public override void ReleaseBuffer()
        {
            Handle.Dispose();
        }

        public override void Dispose()
        {
            // Repeated calls return here; the base class keeps its own flag as well.
            if (_isDisposed)
            {
                return;
            }

            try
            {
            }
            finally
            {
                base.Dispose();
                _isDisposed = true;
            }
        }
    }
}
