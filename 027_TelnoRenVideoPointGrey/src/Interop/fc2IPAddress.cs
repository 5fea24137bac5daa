#region

using System.Runtime.InteropServices;

#endregion

namespace TelnoRen.Video.PointGrey.Interop {
    /// <summary>
    /// Four inline bytes, one per octet; SizeConst keeps the native field four bytes wide.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct fc2IPAddress {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] octets; // Octets of the IP address.
    }
}
