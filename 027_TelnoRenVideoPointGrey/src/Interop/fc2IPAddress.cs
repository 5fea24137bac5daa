#region

using System.Runtime.InteropServices;

#endregion

namespace TelnoRen.Video.PointGrey.Interop {
    /// <summary>
    /// Four inline characters stand in for the four octets; SizeConst keeps the native field four
    /// bytes wide.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct fc2IPAddress {
        /// <summary>
        /// Marshalled as a string, so an octet of zero ends the text early and later octets do not
        /// appear in the managed value.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)] public string octets; // Octets of the IP address.
    }
}
