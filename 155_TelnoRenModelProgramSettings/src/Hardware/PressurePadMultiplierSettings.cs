/*
 * Holds pressure multipliers for the centre and edge areas of a single or left pad and of a right
 * pad, plus the centre-area radius in centimetres. Multipliers are off by default, all start at
 * 1.0, and the radius starts at 10 cm.
 */
namespace TelnoRen.Model.ProgramSettings.Hardware
{
    public class PressurePadMultiplierSettings
    {
        public PressurePadMultiplierSettings()
        {
            UsePressurePadMultipliers = false;
            LeftOrSinglePadCenterMultiplier = 1.0;
            LeftOrSinglePadEdgeMultiplier = 1.0;
            RightPadCenterMultiplier = 1.0;
            RightPadEdgeMultiplier = 1.0;
            CenterAreaRadiusCentimeters = 10.0;
        }

        public double LeftOrSinglePadCenterMultiplier { get; set; }
        public double RightPadCenterMultiplier { get; set; }
        public double LeftOrSinglePadEdgeMultiplier { get; set; }
        public double RightPadEdgeMultiplier { get; set; }
        public bool UsePressurePadMultipliers { get; set; }
        public double CenterAreaRadiusCentimeters { get; set; }
    }
}
