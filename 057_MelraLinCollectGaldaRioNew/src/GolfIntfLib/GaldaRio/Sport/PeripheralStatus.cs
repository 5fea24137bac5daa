using System.Runtime.InteropServices;

namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport
{
    /// <summary>
    /// The status of the radar's peripherals, reported through its peripheral-status callback. The managed code only hands it to and from the native library and reads none of its
    /// fields, so it is kept opaque here.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PeripheralStatus
    {
    }
}
