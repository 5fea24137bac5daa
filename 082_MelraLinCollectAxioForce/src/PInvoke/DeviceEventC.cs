/*
 * Lays out a device event for native interop with 8-byte packing: a timestamp, a fixed-length
 * name, a sensor count, an optional temperature and two pointer-and-count buffers.
 */
using System.Runtime.InteropServices;

namespace MelraLin.Collect.AxioForce.PInvoke
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct DeviceEventC
    {
        public ulong Timestamp;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string Name;

        public int SensorCount;
        public float Temperature;

        /// <summary>
        /// Marshaled as one byte rather than the default four-byte Win32 BOOL, so the following
        /// fields keep their offsets.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool HasTemperature;

        // pointer-sized: IntPtr/nint is this.
        public nint Data;

        public nuint DataCount;

        public nint InternalData;

        public nuint InternalDataCount;
    }
}
