#region

using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

#endregion

namespace TelnoRen.Video.PointGrey.Interop {
    /// <summary>
    /// Describes a property's capabilities and range; type must be set before the query.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public struct fc2PropertyInfo {
        public fc2PropertyType type; // Property type.
        [MarshalAs(UnmanagedType.Bool)] public bool present; // Is the property available.
        [MarshalAs(UnmanagedType.Bool)] public bool autoSupported; // Is auto supported.
        [MarshalAs(UnmanagedType.Bool)] public bool manualSupported; // Is manual supported.
        [MarshalAs(UnmanagedType.Bool)] public bool onOffSupported; // Can the property be turned off?
        [MarshalAs(UnmanagedType.Bool)] public bool onePushSupported; // Is one push supported?
        [MarshalAs(UnmanagedType.Bool)] public bool absValSupported; // Is absolute value supported?
        [MarshalAs(UnmanagedType.Bool)] public bool readOutSupported; // Can the current value of the property be read out?
        /// <summary>
        /// Lower bound of the raw value range; the name follows the unnamed native union.
        /// </summary>
        public uint AnonymousMember1; // Min.
        public uint AnonymousMember2; // Max.
        /// <summary>
        /// Range for absValue, valid only when absValSupported is set.
        /// </summary>
        public float absMin; // Absolute min.
        public float absMax; // Absolute max.

        /// <summary>
        /// Inline 512-character buffer rather than a pointer, despite the p prefix, so the size
        /// must match the native array.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string pUnits; // Property units as a string.

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string pUnitAbbr; // Property units abbreviation as a string.

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.U4)]
        public uint[] reserved; // Reserved for future use.
    }
}
