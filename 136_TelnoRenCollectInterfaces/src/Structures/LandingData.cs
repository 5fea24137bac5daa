/*
 * Mutable landing measurement: a validity flag plus time, carry, side, horizontal and vertical
 * angles and speed.
 */
using TelnoRen.Common.Interfaces;

namespace TelnoRen.Collect.Interfaces.Structures
{
    public class LandingData : ILandingData
    {
        /// <summary>
        /// Nothing here ties Valid to the other values; readers must check it themselves.
        /// </summary>
        public bool Valid { get; set; }
        public double Time { get; set; }
        public double Carry { get; set; }
        public double Side { get; set; }
        public double HorizontalAngle { get; set; }
        public double VerticalAngle { get; set; }
        public double Speed { get; set; }
    }
}
