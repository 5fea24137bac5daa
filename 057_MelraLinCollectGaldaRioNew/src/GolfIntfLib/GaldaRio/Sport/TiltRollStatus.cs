using System.Runtime.InteropServices;

namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport
{
    /// <summary>
    /// The radar's measured tilt and roll with the recommended values and their tolerances, as its
    /// tilt/roll callback reports them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TiltRollStatus
    {
        public float Tilt;
        public float RecommendedTilt;
        public float RecommendedTiltTolerance;
        public float Roll;
        public float RecommendedRoll;
        public float RecommendedRollTolerance;
    }
}
