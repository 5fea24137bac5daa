/*
 * Mutable ball position sample: a time plus X, Y and Z coordinates, exposed through
 * IBallTrajectoryPoint.
 */
using TelnoRen.Common.Interfaces;

namespace TelnoRen.Collect.Interfaces.Structures
{
    public class BallTrajectoryPoint : IBallTrajectoryPoint
    {
        public double Time { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }
}
