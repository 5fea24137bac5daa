// Stand-in for the PvAPI native functions (Allied Vision PvAPI.dll, device SDK, not served): a camera plugged in or out.
using System;
using System.Runtime.InteropServices;

namespace TelnoRen.Video.Prosilica.GigE.Interop
{
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void tLinkCallback(IntPtr context, tPvInterface linkInterface, tLinkEvent linkEvent, uint uniqueId);
}
