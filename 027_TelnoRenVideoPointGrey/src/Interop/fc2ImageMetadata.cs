#region

using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

#endregion

namespace TelnoRen.Video.PointGrey.Interop {
    /// <summary>
    /// Ten embedded values followed by padding, matching the native record layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public struct fc2ImageMetadata {
        public uint embeddedTimeStamp; // Embedded timestamp.
        public uint embeddedGain; // Embedded gain.
        public uint embeddedShutter; // Embedded shutter.
        public uint embeddedBrightness; // Embedded brightness.
        public uint embeddedExposure; // Embedded exposure.
        public uint embeddedWhiteBalance; // Embedded white balance.
        public uint embeddedFrameCounter; // Embedded frame counter.
        public uint embeddedStrobePattern; // Embedded strobe pattern.
        public uint embeddedGPIOPinState; // Embedded GPIO pin state.
        public uint embeddedROIPosition; // Embedded ROI position.

        /// <summary>
        /// Thirty-one padding words, so the record is 41 × 4 = 164 bytes; the array must be this
        /// length.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 31, ArraySubType = UnmanagedType.U4)]
        public uint[] reserved; // Reserved
    }
}
