/*
 * Plain data holder filled by GetBallSpinInfo, with axes already converted to TrackMan
 * coordinates, total spin split into side and back spin, and the spin-axis roll angle in degrees.
 */
using TelnoRen.Common;

namespace TelnoRen.Collect.LaunchMonitor
{
    /// <summary>
    /// Ball spin info.
    /// Super confusing.
    /// </summary>
    public struct BallSpinInfo
    {
        public Vector3 RightAxis;
        public Vector3 UpAxis;
        public Vector3 DownTheLineAxis;
        public Vector3 BallSpinAxis;
        public double SpinAxisRollAngleDegrees;
        public double TotalSpinRpm;
        public double SideSpinRpm;
        public double BackSpinRpm;
        public Vector3 MagnusEffectAxis;
    }
}
