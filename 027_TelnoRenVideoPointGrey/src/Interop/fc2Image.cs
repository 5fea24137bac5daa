#region

using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

#endregion

namespace TelnoRen.Video.PointGrey.Interop {
    /// <summary>
    /// Receives the image by reference; pData points into driver memory, so copy the pixels before
    /// the callback returns.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public delegate void fc2ImageEventCallback(ref fc2Image image, IntPtr pCallbackData);

    /// <summary>
    /// Field order and widths must match the native image record; IntPtr fields change size between
    /// 32- and 64-bit processes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public struct fc2Image {
        public uint rows; // Rows.
        public uint cols; // Coulums.
        /// <summary>
        /// Bytes per row, which can exceed cols times the pixel size; step through rows with this
        /// value.
        /// </summary>
        public uint stride; // Stride
        public IntPtr pData; // Data Pointer.
        public uint dataSize; // Data size.
        /// <summary>
        /// Can be smaller than dataSize when a frame arrives incomplete.
        /// </summary>
        public uint receivedDataSize; // Received data size.
        public fc2PixelFormat format; // Pixel format.
        public fc2BayerTileFormat bayerFormat; // Bayer tile format.
        /// <summary>
        /// Owned by the library; only pass it back to native calls.
        /// </summary>
        public IntPtr imageImpl; // Opaque Pointer.
    }
}
