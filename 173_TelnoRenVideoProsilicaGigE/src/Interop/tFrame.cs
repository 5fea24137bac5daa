// Stand-in for the PvAPI native functions (Allied Vision PvAPI.dll, device SDK, not served): the frame a queued capture
// fills, with the fields the callers set and read. No camera is found here, so none is ever filled.
using System;
using System.Runtime.InteropServices;

namespace TelnoRen.Video.Prosilica.GigE.Interop
{
    [StructLayout(LayoutKind.Sequential)]
    public struct tFrame
    {
        public IntPtr ImageBuffer;
        public uint ImageBufferSize;
        public tFrameContext Context;
        public tErr Status;
        public uint ImageSize;
        public uint Width;
        public uint Height;
        public tImageFormat Format;
        public uint BitDepth;
        public tBayerPattern BayerPattern;
        public uint TimestampLo;
        public uint TimestampHi;
    }

    /// <summary>
    /// Four pointer-sized slots the caller may use for its own data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tFrameContext
    {
        public IntPtr Field0;
        public IntPtr Field1;
        public IntPtr Field2;
        public IntPtr Field3;
    }
}
