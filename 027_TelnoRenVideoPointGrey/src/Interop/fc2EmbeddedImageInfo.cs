/*
 * Native-layout record of ten flag pairs, one per embeddable image value; with sequential layout,
 * the field order must match the native struct exactly.
 */
#region

using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

#endregion

namespace TelnoRen.Video.PointGrey.Interop {
    [StructLayout(LayoutKind.Sequential)]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public struct fc2EmbeddedImageInfo {
        /// <summary>
        /// Each field is two 4-byte BOOLs, making 8 bytes, so ten fields give 80 bytes; inserting
        /// or reordering fields shifts every later offset.
        /// </summary>
        public fc2EmbeddedImageInfoProperty timestamp;
        public fc2EmbeddedImageInfoProperty gain;
        public fc2EmbeddedImageInfoProperty shutter;
        public fc2EmbeddedImageInfoProperty brightness;
        public fc2EmbeddedImageInfoProperty exposure;
        public fc2EmbeddedImageInfoProperty whiteBalance;
        public fc2EmbeddedImageInfoProperty frameCounter;
        public fc2EmbeddedImageInfoProperty strobePattern;
        public fc2EmbeddedImageInfoProperty GPIOPinState;
        public fc2EmbeddedImageInfoProperty ROIPosition;
    }
}
