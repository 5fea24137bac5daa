/*
 * Mutable club position sample with a time, X, Y and Z coordinates, a speed and an offset, exposed
 * through IClubTrajectoryPoint.
 */
using TelnoRen.Common.Interfaces;

namespace TelnoRen.Collect.Interfaces.Structures
{
    public class ClubTrajectoryPoint : IClubTrajectoryPoint
    {
        public double Speed { get; set; }
        public double Time { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double Offset { get; set; }
    }
}
