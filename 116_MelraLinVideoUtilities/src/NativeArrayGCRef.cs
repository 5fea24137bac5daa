/*
 * Pins a managed array or struct value so native code can reach it through a raw pointer, exposing
 * the address as BufPtr until Dispose or the finalizer frees the GC handle. Both classes pin in
 * the constructor, free the handle under a lock, and set BufPtr to null when they free it.
 */
using System;
using System.Runtime.InteropServices;

namespace MelraLin.Video.Utilities
{
    public class NativeArrayGCRef<T> : IDisposable where T : struct
    {
        readonly GCHandle _handle;
        bool _disposed;

        private readonly Object _syncRoot = new object();

        public unsafe NativeArrayGCRef(T[] array)
        {
            _handle = GCHandle.Alloc(array, GCHandleType.Pinned);
            BufPtr = (void*)_handle.AddrOfPinnedObject();
            // Byte length is the marshaled element size times the element count, so an int[4]
            // gives 4 × 4 = 16.
            Size = (UIntPtr)(Marshal.SizeOf(typeof(T)) * array.Length);
        }
        ~NativeArrayGCRef()
        {
            Dispose(false);
        }

        public unsafe void* BufPtr { get; private set; }
        public UIntPtr Size { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            // The handle is already freed, so the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }
        private unsafe void Dispose(bool isDisposing)
        {
            lock (_syncRoot)
            {
                try
                {

                    // The flag makes repeated Dispose calls free the handle only once.
                    if (!_disposed)
                    {
                        BufPtr = null;
                        _handle.Free();
                    }

                }
                finally
                {

                    // Set in finally so a Free that throws is not retried.
                    _disposed = true;
                }
            }
        }

    }
    public class NativeObjectGCRef<T> : IDisposable where T : struct
    {
        readonly GCHandle _handle;
        bool _disposed;

        private readonly Object _syncRoot = new object();

        public unsafe NativeObjectGCRef(T array)
        {
            // GCHandle.Alloc takes an object, so the struct is boxed and the pointer addresses
            // that boxed value.
            _handle = GCHandle.Alloc(array, GCHandleType.Pinned);
            BufPtr = (void*)_handle.AddrOfPinnedObject();
        }
        ~NativeObjectGCRef()
        {
            Dispose(false);
        }

        public unsafe void* BufPtr { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private unsafe void Dispose(bool isDisposing)
        {
            lock (_syncRoot)
            {
                try
                {

                    if (!_disposed)
                    {
                        BufPtr = null;
                        _handle.Free();
                    }

                }
                finally
                {

                    _disposed = true;
                }
            }
        }

    }
}
