/*
 * Mutable description of a stroke's context: player, course, hole, ball and club, where the ID and
 * hole may be null.
 */
using TelnoRen.Common.Interfaces;

namespace TelnoRen.Collect.Interfaces.Structures
{
    public class StrokeConditions : IStrokeConditions
    {
        public string PlayerName { get; set; }
        public uint? PlayerID { get; set; }
        public string CourseName { get; set; }
        public uint? Hole { get; set; }
        public string BallName { get; set; }
        public string ClubName { get; set; }
    }
}
