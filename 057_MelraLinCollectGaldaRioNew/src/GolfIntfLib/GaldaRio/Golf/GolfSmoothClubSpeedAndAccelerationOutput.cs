using System.Runtime.InteropServices;

namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Golf
{
    /// <summary>
    /// Output of the native club speed and acceleration profile smoothing. The managed code only hands it to and from the native library and reads none of its
    /// fields, so it is kept opaque here.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GolfSmoothClubSpeedAndAccelerationOutput
    {
    }
}
