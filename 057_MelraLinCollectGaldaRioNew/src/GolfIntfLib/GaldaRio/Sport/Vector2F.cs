using System.Runtime.InteropServices;

namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport
{
    /// <summary>
    /// Two single-precision coordinates, laid out as the native library passes them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Vector2F
    {
        public float X;
        public float Y;
    }
}
