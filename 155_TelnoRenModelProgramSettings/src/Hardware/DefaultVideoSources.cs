/*
 * Names five camera positions, Front through Top, numbered 0 to 4, each tagged with its name as a
 * StringValue.
 */
using TelnoRen.Common.Interfaces;

namespace TelnoRen.Model.ProgramSettings.Hardware
{
    public enum DefaultVideoSources
    {
        [StringValue("Front")]
        Front = 0,
        [StringValue("Back")]
        Back = 1,
        [StringValue("Left")]
        Left = 2,
        [StringValue("Right")]
        Right = 3,
        [StringValue("Top")]
        Top = 4,
    }
}
