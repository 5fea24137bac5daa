// Stand-in for the PvAPI native functions (Allied Vision PvAPI.dll, device SDK, not served): a queued frame came back; pFrame is the queued tFrame.
using System;
using System.Runtime.InteropServices;

namespace TelnoRen.Video.Prosilica.GigE.Interop
{
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void tFrameCallback(IntPtr pFrame);
}
