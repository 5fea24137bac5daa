#region

using System.Runtime.InteropServices;

#endregion

namespace TelnoRen.Video.PointGrey.Interop {
    /// <summary>
    /// Packet sizes the driver works out when it validates Format7 settings.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct fc2Format7PacketInfo {
        public uint recommendedBytesPerPacket; // Recommended bytes per packet.
        public uint maxBytesPerPacket; // Maximum bytes per packet.
        public uint unitBytesPerPacket; // Minimum bytes per packet.
        public fixed uint reserved[8];
    }
}
