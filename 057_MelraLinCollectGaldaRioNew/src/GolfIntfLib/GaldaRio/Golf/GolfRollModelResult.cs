using System.Runtime.InteropServices;

namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Golf
{
    /// <summary>
    /// Result of the native roll model. The managed code only hands it to and from the native library and reads none of its
    /// fields, so it is kept opaque here.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GolfRollModelResult
    {
    }
}
