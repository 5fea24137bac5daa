#region

using System.Runtime.InteropServices;

#endregion

namespace TelnoRen.Video.PointGrey.Interop {
    /// <summary>
    /// Six inline characters, one per octet, keeping the native field six bytes wide.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct fc2MACAddress {
        /// <summary>
        /// As a string, a zero octet ends the value early.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)] public string octets; // Octet.
    }
}
