using System.Runtime.InteropServices;

namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport
{
    /// <summary>
    /// The radar camera's calibration parameters. The managed code only hands it to and from the native library and reads none of its
    /// fields, so it is kept opaque here.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CameraParameters
    {
    }
}
