// Stand-in for the Allied Vision PvAPI .NET binding (device SDK): the frame structure a camera
// fills. No camera is found here, so none is ever filled by the SDK.
using System;
using System.Runtime.InteropServices;

namespace Prosilica.GigE.PvNet
{
    public enum tImageFormat
    {
        ImageFormatMono8 = 0,
        ImageFormatMono16 = 1,
        ImageFormatBayer8 = 2,
        ImageFormatBayer16 = 3,
        ImageFormatRgb24 = 4,
        ImageFormatRgb48 = 5,
        ImageFormatYuv411 = 6,
        ImageFormatYuv422 = 7,
        ImageFormatYuv444 = 8,
        ImageFormatBgr24 = 9,
        ImageFormatRgba32 = 10,
        ImageFormatBgra32 = 11
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct tFrame
    {
        public IntPtr ImageBuffer;
        public uint ImageBufferSize;
        public uint Width;
        public uint Height;
        public tImageFormat Format;
    }
}
