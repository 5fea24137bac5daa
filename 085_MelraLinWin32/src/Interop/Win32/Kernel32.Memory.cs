using System;
using System.Runtime.InteropServices;

namespace MelraLin.Win32.Interop.Win32;

/// <summary>
/// Kernel32 memory allocation: global-heap blocks and committed virtual memory, each handed out as
/// a SafeBuffer that frees its memory when released.
/// </summary>
public static partial class Kernel32
{
    [Flags]
    public enum GlobalMemoryFlags : uint
    {
        /// <summary>
        /// Fixed memory: the returned handle is the address of the block.
        /// </summary>
        GMEM_FIXED = 0x0000,
    }

    [Flags]
    public enum AllocationType : uint
    {
        MEM_COMMIT = 0x00001000,
        MEM_RELEASE = 0x00008000,
    }

    [Flags]
    public enum MemoryProtection : uint
    {
        PAGE_READWRITE = 0x04,
    }

    /// <summary>
    /// A fixed global-heap block; released with GlobalFree.
    /// </summary>
    public sealed class HGLOBAL : SafeBuffer
    {
        public HGLOBAL() : base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            // GlobalFree returns NULL on success.
            return GlobalFree(handle) == IntPtr.Zero;
        }
    }

    /// <summary>
    /// Committed virtual memory; released with VirtualFree(MEM_RELEASE). NULL is the empty address
    /// that lets the system choose where VirtualAlloc places the memory.
    /// </summary>
    public sealed class VirtualAllocHandle : SafeBuffer
    {
        public VirtualAllocHandle() : base(true)
        {
        }

        private VirtualAllocHandle(IntPtr address, bool ownsHandle) : base(ownsHandle)
        {
            SetHandle(address);
        }

        public static VirtualAllocHandle NULL => new(IntPtr.Zero, false);

        protected override bool ReleaseHandle()
        {
            return VirtualFree(handle, UIntPtr.Zero, AllocationType.MEM_RELEASE);
        }
    }

    [DllImport(Lib, SetLastError = true)]
    public static extern HGLOBAL GlobalAlloc(GlobalMemoryFlags uFlags, UIntPtr dwBytes);

    [DllImport(Lib, SetLastError = true)]
    private static extern IntPtr GlobalFree(IntPtr hMem);

    [DllImport(Lib, SetLastError = true, EntryPoint = "VirtualAlloc")]
    private static extern VirtualAllocHandle VirtualAllocNative(IntPtr lpAddress, UIntPtr dwSize, AllocationType flAllocationType, MemoryProtection flProtect);

    [DllImport(Lib, SetLastError = true)]
    private static extern bool VirtualFree(IntPtr lpAddress, UIntPtr dwSize, AllocationType dwFreeType);

    [DllImport(Lib, SetLastError = true, EntryPoint = "MapViewOfFile")]
    private static extern Microsoft.Win32.SafeHandles.SafeMemoryMappedViewHandle MapViewOfFileNative(SafeHandle hFileMappingObject,
        Vanara.PInvoke.Kernel32.FILE_MAP dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, UIntPtr dwNumberOfBytesToMap);

    /// <summary>
    /// Maps a view of a file mapping; the returned handle unmaps it when released and, when the view was mapped, spans
    /// <paramref name="dwNumberOfBytesToMap"/> bytes. On failure the handle is invalid (see Marshal.GetLastWin32Error).
    /// </summary>
    public static Microsoft.Win32.SafeHandles.SafeMemoryMappedViewHandle MapViewOfFile(SafeHandle hFileMappingObject,
        Vanara.PInvoke.Kernel32.FILE_MAP dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, uint dwNumberOfBytesToMap)
    {
        var view = MapViewOfFileNative(hFileMappingObject, dwDesiredAccess, dwFileOffsetHigh, dwFileOffsetLow, (UIntPtr)dwNumberOfBytesToMap);
        if (!view.IsInvalid)
            view.Initialize(dwNumberOfBytesToMap);
        return view;
    }

    public static VirtualAllocHandle VirtualAlloc(VirtualAllocHandle lpAddress, UIntPtr dwSize, AllocationType flAllocationType, MemoryProtection flProtect)
    {
        return VirtualAllocNative(lpAddress?.DangerousGetHandle() ?? IntPtr.Zero, dwSize, flAllocationType, flProtect);
    }
}
