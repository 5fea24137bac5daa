#region

using System.Runtime.InteropServices;

#endregion

namespace TelnoRen.Video.PointGrey.Interop {
    /// <summary>
    /// Camera configuration of a context: number of driver buffers, grab mode and timeout, bus speeds
    /// and register timeouts; read, changed and written back as a whole.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct fc2Config {
        public uint numBuffers; // Number of buffers used by the driver.
        public uint numImageNotifications; // Number of image notifications per image.
        public uint minNumImageNotifications; // Minimum number of notifications needed for the initial image.
        public int grabTimeout; // Time in milliseconds that RetrieveBuffer waits for an image; negative values are fc2GrabTimeout.
        public fc2GrabMode grabMode; // Grab mode for the camera.
        public int highPerformanceRetrieveBuffer; // C boolean: faster RetrieveBuffer without image checks.
        public fc2BusSpeed isochBusSpeed; // Isochronous bus speed.
        public fc2BusSpeed asyncBusSpeed; // Asynchronous bus speed.
        public fc2BandwidthAllocation bandwidthAllocation; // Bandwidth allocation flag.
        public uint registerTimeoutRetries; // Number of retries to perform when a register read/write timeout is received.
        public uint registerTimeout; // Register read/write timeout value, in microseconds.
        public fixed uint reserved[16];
    }
}
