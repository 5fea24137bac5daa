using System.Xml.Serialization;

namespace MotionCatalyst.Settings.Hardware;

/// <summary>
/// Global configuration of the pressure pad multipllers.
/// </summary>
public class PressurePadMultiplierSettings
{
    public PressurePadMultiplierSettings()
    {
        UsePressurePadMultipliers = false;
        // A multiplier of 1 leaves pressure unchanged, so these defaults are neutral even if
        // UsePressurePadMultipliers is turned on.
        LeftOrSinglePadCenterMultiplier = 1;
        LeftOrSinglePadEdgeMultiplier = 1;
        RightPadCenterMultiplier = 1;
        RightPadEdgeMultiplier = 1;
        // With a radius of 10, the center area is the 20 cm by 20 cm square from -10 to 10 on each
        // axis.
        CenterAreaRadiusCentimeters = 10;
    }

    /// <summary>
    /// Center multipliers use for correcting pressure differences between left and right pressure pads
    /// </summary>
    public double LeftOrSinglePadCenterMultiplier { get; set; }

    /// <summary>
    /// Center multipliers use for correcting pressure differences between left and right pressure pads
    /// </summary>
    public double RightPadCenterMultiplier { get; set; }

    /// <summary>
    /// Edge multipliers use for correcting pressure differences between left and right pressure pads
    /// </summary>
    public double LeftOrSinglePadEdgeMultiplier { get; set; }

    /// <summary>
    /// Edge multipliers use for correcting pressure differences between left and right pressure pads
    /// </summary>
    public double RightPadEdgeMultiplier { get; set; }

    /// <summary>
    /// TRUE: Use user defined pressure pad multiplier values.
    /// </summary>
    public bool UsePressurePadMultipliers { get; set; }

    /// <summary>
    /// The radius of the area on the pressure pad that is considered the "center." Multipliers are applied
    /// differently to the center and edge areas. the center area is the rectangular area defined by 
    /// [-CeneterAreaRadiusCentimeters, -CeneterAreaRadiusCentimeters] to [CeneterAreaRadiusCentimeters, CeneterAreaRadiusCentimeters]
    /// </summary>
    public double CenterAreaRadiusCentimeters { get; set; }
}
