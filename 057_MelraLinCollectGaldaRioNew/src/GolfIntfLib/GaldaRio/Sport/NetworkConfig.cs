using System.Runtime.InteropServices;

namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport
{
    /// <summary>
    /// A network configuration of the radar's eth0 or wlan0 interface; eth0 and wlan0 share the layout. The managed code only hands it to and from the native library and reads none of its
    /// fields, so it is kept opaque here.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NetworkConfig
    {
    }
}
