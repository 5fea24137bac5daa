/*
 * A pair of flags, each marshaled as a 4-byte Win32 BOOL, forming an 8-byte sequential struct.
 */
#region

using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

#endregion

namespace TelnoRen.Video.PointGrey.Interop {
    [StructLayout(LayoutKind.Sequential)]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public struct fc2EmbeddedImageInfoProperty {
        /// <summary>
        /// Any nonzero native value reads as true.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)] public bool available; // Property availability
        [MarshalAs(UnmanagedType.Bool)] public bool onOff; // Property state
    }
}
