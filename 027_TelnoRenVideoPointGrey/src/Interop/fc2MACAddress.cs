#region

using System.Runtime.InteropServices;

#endregion

namespace TelnoRen.Video.PointGrey.Interop {
    /// <summary>
    /// Six inline bytes, one per octet, keeping the native field six bytes wide.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct fc2MACAddress {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)] public byte[] octets; // Octet.
    }
}
