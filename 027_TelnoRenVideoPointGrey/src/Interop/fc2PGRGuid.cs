#region

using System.Runtime.InteropServices;

#endregion

namespace TelnoRen.Video.PointGrey.Interop {
    /// <summary>
    /// Identifies one camera for connecting to it: four 32-bit words held inline, so a new value is all
    /// zeros and the native side fills it in.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct fc2PGRGuid {
        public fixed uint value[4]; // GUID words.
    }
}
