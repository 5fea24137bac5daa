#region

using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

#endregion

namespace TelnoRen.Video.PointGrey.Interop {
    /// <summary>
    /// Passed in and out of the driver; set type before a read so the driver knows which property
    /// to fill.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public struct fc2Property {
        public fc2PropertyType type; // Property type.
        [MarshalAs(UnmanagedType.Bool)] public bool present; // Is property available?.
        [MarshalAs(UnmanagedType.Bool)] public bool absControl; // Is absolute control on?.
        [MarshalAs(UnmanagedType.Bool)] public bool onePush; // Is one push mode on?.
        [MarshalAs(UnmanagedType.Bool)] public bool onOff; // Is property on?.
        [MarshalAs(UnmanagedType.Bool)] public bool autoManualMode; // Auto or manual mode?.
        /// <summary>
        /// Raw register values; valueB is used only by properties that carry two values.
        /// </summary>
        public uint valueA; // Value A.
        public uint valueB; // Value B.
        /// <summary>
        /// Meaningful only while absControl is set.
        /// </summary>
        public float absValue; // Absolute value.

        /// <summary>
        /// Eight padding words complete the native size; the array must have exactly eight
        /// elements.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.U4)]
        public uint[] reserved; // Reserved for future use.
    }
}
