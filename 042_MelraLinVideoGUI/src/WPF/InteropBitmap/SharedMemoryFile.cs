/*
 * Creates an anonymous file-mapping section of a given byte size, maps one read-write view over
 * all of it, and exposes the view as a NativeBuffer. The handle properties throw once the object
 * is disposed.
 */
using System;
using System.Runtime.InteropServices;
using MelraLin.MotionCatalyst.DomainModel;
using Microsoft.Win32.SafeHandles;
using Vanara.PInvoke;

namespace MelraLin.Video.GUI.WPF.InteropBitmap;

public sealed class SharedMemoryFile : IDisposable
{
    private static readonly IntPtr INVALID_HANDLE_VALUE = new(-1);

    private readonly Kernel32.SafeHSECTION _fileMappingHandle;
    private readonly SafeMemoryMappedViewHandle _viewMappingHandle;

    public SafeHandle FileHandle
    {
        get
        {
            ObjectDisposedException.ThrowIf(IsDisposed, this);
            return _fileMappingHandle;
        }
    }

    public bool IsDisposed { get; private set; }

    public SafeMemoryMappedViewHandle ViewHandle
    {
        get
        {
            ObjectDisposedException.ThrowIf(IsDisposed, this);
            return _viewMappingHandle;
        }
    }

    public uint Size { get; }

    public SharedMemoryFile(uint size)
    {
        Size = size;
        // The invalid file handle makes Windows back the section with the paging file instead of a
        // disk file. The size goes in the low 32 bits with 0 as the high part, so it is limited to
        // a uint.
        _fileMappingHandle = Kernel32.CreateFileMapping(
            (HFILE)INVALID_HANDLE_VALUE,
            null,
            Kernel32.MEM_PROTECTION.PAGE_EXECUTE_READWRITE,
            0,
            Size,
            null);

        // Offset 0 and length Size map the whole section in one view.
        _viewMappingHandle = MelraLin.Win32.Interop.Win32.Kernel32.MapViewOfFile(_fileMappingHandle,
            Kernel32.FILE_MAP.FILE_MAP_ALL_ACCESS,
            0,
            0,
            Size);

        Buffer = new NativeBufferWrapSafeBuffer(_viewMappingHandle, Size);
    }

    public NativeBuffer Buffer { get; }


    ~SharedMemoryFile()
    {
        Dispose(false);
        GC.SuppressFinalize(this);
    }

    public void Dispose()
    {
        Dispose(true);
    }

    public void Dispose(bool managed)
    {
        if (IsDisposed)
            return;

        try
        {
            // The view is unmapped before the section handle is closed.
            _viewMappingHandle.Dispose();
            _fileMappingHandle?.Dispose();
        }
        finally
        {
            IsDisposed = true;
        }
    }
}
