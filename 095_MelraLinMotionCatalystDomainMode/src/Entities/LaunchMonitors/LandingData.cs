/*
 * Owned value type holding landing measurements, stored inside its owner's table rather than in a
 * table of its own.
 */
using Microsoft.EntityFrameworkCore;

namespace MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors
{
    [Owned]
    public class LandingData
    {
        public double? Carry { get; set; }
        public double? HorizontalAngle { get; set; }
        public double? Side { get; set; }
        public double? Speed { get; set; }
        public double? Time { get; set; }
        /// <summary>
        /// Defaults to false, so a landing that was never set reads as invalid.
        /// </summary>
        public bool Valid { get; set; } = false;
        public double? VerticalAngle { get; set; }
    }
}
