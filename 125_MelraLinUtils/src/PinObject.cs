using System;
using System.Runtime.InteropServices;

namespace MelraLin.Utils
{
    /// <summary>
    /// Holds one struct in native memory that stays at the same address until Dispose, so native
    /// code can be given <see cref="Ptr"/> and read or write the struct through it (also later,
    /// e.g. a queued frame). <see cref="Obj"/> copies the struct in and out of that memory.
    /// </summary>
    public sealed class PinObject<T> : IDisposable where T : struct
    {
        private IntPtr _ptr;

        public PinObject()
        {
            _ptr = Marshal.AllocHGlobal(Marshal.SizeOf<T>());
            Marshal.StructureToPtr(default(T), _ptr, false);
        }

        public IntPtr Ptr
        {
            get
            {
                ThrowIfDisposed();
                return _ptr;
            }
        }

        /// <summary>
        /// Reads the struct as it is in native memory now, or writes a new value there.
        /// </summary>
        public T Obj
        {
            get
            {
                ThrowIfDisposed();
                return Marshal.PtrToStructure<T>(_ptr);
            }
            set
            {
                ThrowIfDisposed();
                Marshal.StructureToPtr(value, _ptr, true);
            }
        }

        public void Dispose()
        {
            var ptr = _ptr;
            if (ptr == IntPtr.Zero)
            {
                return;
            }

            _ptr = IntPtr.Zero;
            Marshal.DestroyStructure<T>(ptr);
            Marshal.FreeHGlobal(ptr);
        }

        private void ThrowIfDisposed()
        {
            if (_ptr == IntPtr.Zero)
            {
                throw new ObjectDisposedException(nameof(PinObject<T>));
            }
        }
    }
}
