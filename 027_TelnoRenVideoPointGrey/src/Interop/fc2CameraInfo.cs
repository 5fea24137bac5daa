#region

using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

#endregion

namespace TelnoRen.Video.PointGrey.Interop {
    /// <summary>
    /// Sequential layout with fixed inline buffers reproduces the native record byte for byte;
    /// adding, removing or reordering a field shifts every later one.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public struct fc2CameraInfo {
        public uint serialNumber; // Serial Number
        public fc2InterfaceType interfaceType; // Interface Type
        public fc2DriverType driverType; // Type of Driver being used
        /// <summary>
        /// Marshalled as a 4-byte Win32 BOOL, not a 1-byte bool, to keep the native field width.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)] public bool isColorCamera; // Is color camera
        /// <summary>
        /// Each string is an inline 512-character buffer, not a pointer; SizeConst must match the
        /// native array length or later fields misalign.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)] public string modelName; // Model Name of camera
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)] public string vendorName; // Name of vendor/manufacturer
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)] public string sensorInfo; // Information about sensor
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)] public string sensorResolution; // Sensor resolution
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)] public string driverName; // Driver name
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)] public string firmwareVersion; // Firmware version
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)] public string firmwareBuildTime; // Firmware build time
        public fc2BusSpeed maximumBusSpeed; // Maximum bus speed
        public fc2PCIeBusSpeed pcieBusSpeed; // PCIe bus speed
        public fc2BayerTileFormat bayerTileFormat; // Bayer tile format
        public ushort busNumber; // Bus number on system
        public ushort nodeNumber; // Node number
        public uint iidcVer; // IIDC specification version implemented by the camera
        /// <summary>
        /// Embedded by value, so its own layout feeds into this record's size.
        /// </summary>
        public fc2ConfigROM configROM; // Configuration ROM
        public uint gigEMajorVersion; // GigE major version number.
        public uint gigEMinorVersion; // GigE minor version number.
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)] public string userDefinedName; // Userdefined name for the device( Accessible through DeviceUserId register)
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)] public string xmlURL1; // URL for XML device description.
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)] public string xmlURL2; // URL for XML device description.
        public fc2MACAddress macAddress; // MAC address of the device.
        public fc2IPAddress ipAddress; // IP address of the device.
        public fc2IPAddress subnetMask; // subnet Mask of the network interface.
        public fc2IPAddress defaultGateway; // default gateway of the network interface.

        /// <summary>
        /// Sixteen 32-bit slots pad the record to the native size; the array must be exactly this
        /// long when the struct is passed in.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.U4)] public uint[] reserved; // Reserved for future use
    }
}
