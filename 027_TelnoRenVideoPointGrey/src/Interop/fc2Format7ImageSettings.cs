#region

using System.Runtime.InteropServices;

#endregion

namespace TelnoRen.Video.PointGrey.Interop {
    /// <summary>
    /// A Format7 (custom image) mode: region of interest on the sensor and pixel format; passed to the
    /// driver to validate and set, and filled in by it when read back.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct fc2Format7ImageSettings {
        public fc2Mode mode; // Format7 mode.
        public uint offsetX; // Horizontal image offset.
        public uint offsetY; // Vertical image offset.
        public uint width; // Width of image.
        public uint height; // Height of image.
        public fc2PixelFormat pixelFormat; // Pixel format of image.
        public fixed uint reserved[8];
    }
}
