#region

using System.Runtime.InteropServices;

#endregion

namespace TelnoRen.Video.PointGrey.Interop {
    /// <summary>
    /// What a Format7 mode allows: largest image, step sizes of offsets and image size, pixel formats
    /// and packet sizes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct fc2Format7Info {
        public fc2Mode mode; // Format7 mode.
        public uint maxWidth; // Maximum image width.
        public uint maxHeight; // Maximum image height.
        public uint offsetHStepSize; // Horizontal step size for the offset.
        public uint offsetVStepSize; // Vertical step size for the offset.
        public uint imageHStepSize; // Horizontal step size for the image.
        public uint imageVStepSize; // Vertical step size for the image.
        public uint pixelFormatBitField; // Supported pixel formats in a bit field.
        public uint vendorPixelFormatBitField; // Vendor unique pixel formats in a bit field.
        public uint packetSize; // Current packet size in bytes.
        public uint minPacketSize; // Minimum packet size in bytes for current mode.
        public uint maxPacketSize; // Maximum packet size in bytes for current mode.
        public float percentage; // Current packet size as a percentage of maximum packet size.
        public fixed uint reserved[16];
    }
}
