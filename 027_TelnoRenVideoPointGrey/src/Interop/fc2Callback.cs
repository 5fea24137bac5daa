/*
 * Delegate signatures that native code calls back through, marshaled as C-convention (Cdecl)
 * function pointers.
 */
#region

using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

#endregion

namespace TelnoRen.Video.PointGrey.Interop {
    /// <summary>
    /// Keep any instance passed to native code referenced while native code may call it, or the
    /// garbage collector can reclaim it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public delegate void fc2AsyncCommandCallback(fc2Error retError, IntPtr pUserData);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public delegate void fc2BusEventCallback(IntPtr pParameter, uint serialNumber);
}
