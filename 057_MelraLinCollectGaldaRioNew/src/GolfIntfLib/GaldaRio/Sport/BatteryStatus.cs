using System.Runtime.InteropServices;

namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport
{
    /// <summary>
    /// The radar's battery state as its battery-status callback reports it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BatteryStatus
    {
        [MarshalAs(UnmanagedType.I1)]
        public bool ExternalPowerConnected;

        [MarshalAs(UnmanagedType.I1)]
        public bool Charging;

        /// <summary>Charge level in percent.</summary>
        public uint PowerLevel;
    }
}
