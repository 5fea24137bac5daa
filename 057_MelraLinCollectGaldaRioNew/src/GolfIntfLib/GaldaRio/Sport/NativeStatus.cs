using System.Runtime.InteropServices;

namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport
{
    /// <summary>
    /// Native layout of the radar status: one-byte flags, the connection state as a raw number
    /// (see <see cref="IoStatusEnum"/>) and the DSP temperature.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NativeStatus
    {
        [MarshalAs(UnmanagedType.I1)] public bool Active;
        public int IoStatus;
        [MarshalAs(UnmanagedType.I1)] public bool AvrConnected;
        [MarshalAs(UnmanagedType.I1)] public bool DspPowerOff;
        [MarshalAs(UnmanagedType.I1)] public bool Leveling;
        [MarshalAs(UnmanagedType.I1)] public bool DspConnected;
        [MarshalAs(UnmanagedType.I1)] public bool DspArming;
        [MarshalAs(UnmanagedType.I1)] public bool DspArmed;
        [MarshalAs(UnmanagedType.I1)] public bool DspTracking;
        public int DspTemperature;
        [MarshalAs(UnmanagedType.I1)] public bool PowerSaveMode;
    }
}
