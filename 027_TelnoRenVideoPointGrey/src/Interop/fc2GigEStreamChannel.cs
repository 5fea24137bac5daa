#region

using System.Runtime.InteropServices;

#endregion

namespace TelnoRen.Video.PointGrey.Interop {
    /// <summary>
    /// Settings of one GigE stream channel: the host network interface and port the images go to and
    /// the packet size and delay.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct fc2GigEStreamChannel {
        public uint networkInterfaceIndex; // Network interface index used (or to use).
        public uint hostPort; // Host port on the PC where the camera will send the data stream.
        public int doNotFragment; // Disable IP fragmentation of packets (C boolean).
        public uint packetSize; // Packet size, in bytes.
        public uint interPacketDelay; // Inter packet delay, in timestamp counter units.
        public fc2IPAddress destinationIpAddress; // Destination IP address.
        public uint sourcePort; // Source UDP port of the stream channel. Read only.
        public fixed uint reserved[8];
    }
}
