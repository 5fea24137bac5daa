using System.Runtime.InteropServices;

namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport
{
    /// <summary>
    /// A sensor orientation as yaw, pitch and roll angles, laid out as the native library passes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct YawPitchRoll
    {
        public float Yaw;
        public float Pitch;
        public float Roll;
    }
}
