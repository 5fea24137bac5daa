// Stand-in for the PvAPI native functions (Allied Vision PvAPI.dll, device SDK, not served): the extended camera
// information a listing or look-up fills. No camera is found here, so none is ever filled.
using System.Runtime.InteropServices;

namespace TelnoRen.Video.Prosilica.GigE.Interop
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct tPvCameraInfoEx
    {
        public uint StructVer;
        public uint UniqueId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string CameraName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string ModelName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string PartNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string SerialNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string FirmwareVersion;
        public uint PermittedAccess;
        public uint InterfaceId;
        public tPvInterface InterfaceType;
    }
}
