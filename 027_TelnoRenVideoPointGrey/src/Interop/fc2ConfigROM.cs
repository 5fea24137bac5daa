#region

using System.Runtime.InteropServices;

#endregion

namespace TelnoRen.Video.PointGrey.Interop {
    /// <summary>
    /// Configuration ROM of a camera, embedded by value in fc2CameraInfo; the inline keyword text and
    /// the reserved slots keep the native record size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct fc2ConfigROM {
        public uint nodeVendorId; // Vendor ID of a node.
        public uint chipIdHi; // Chip ID (high part).
        public uint chipIdLo; // Chip ID (low part).
        public uint unitSpecId; // Unit Spec ID.
        public uint unitSWVer; // Unit software version.
        public uint unitSubSWVer; // Unit sub software version.
        public uint vendorUniqueInfo_0; // Vendor unique info 0.
        public uint vendorUniqueInfo_1; // Vendor unique info 1.
        public uint vendorUniqueInfo_2; // Vendor unique info 2.
        public uint vendorUniqueInfo_3; // Vendor unique info 3.
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)] public string pszKeyword; // Keyword.
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.U4)] public uint[] reserved; // Reserved for future use.
    }
}
