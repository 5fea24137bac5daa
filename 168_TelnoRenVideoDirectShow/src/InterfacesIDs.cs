/*
 * Declares a native COM interface that moves, releases and reads a filter's buffered time range
 * and registers a window message for progress, plus an enum of format choices.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using DirectShowLib;

namespace TelnoRen.Video.DirectShow
{
    [Guid("9F87BD00-ADDD-4c99-ACC4-F3BDF50B7CCA")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [SuppressUnmanagedCodeSecurity]
    public interface IBufferTrigger
    {
        /// <summary>
        /// PreserveSig covers only SetBufferPosition, so failures of the other three methods throw.
        /// </summary>
        [PreserveSig]
        int SetBufferPosition(long pStart, long pStop);
        int ReleaseFromBufferPosition(long pStart, long pStop);
        int GetBufferedTime(out long pStart, out long pStop);
        int SetProgressNotify([In] IntPtr hwnd, [In] int msg);
    }

    public enum eFormatType
    {
        Uncompressed = 0,
        MuxInputs = 1,
        Any = 2,
    }
}
