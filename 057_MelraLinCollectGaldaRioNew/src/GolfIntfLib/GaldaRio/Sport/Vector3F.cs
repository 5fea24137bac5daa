using System.Runtime.InteropServices;

namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport
{
    /// <summary>
    /// Three single-precision coordinates, laid out as the native library passes them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Vector3F
    {
        public float X;
        public float Y;
        public float Z;
    }
}
