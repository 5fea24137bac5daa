/*
 * Length units, metric in the 100s and imperial in the 200s, with Undefined (0) when unset.
 */
namespace MelraLin.ObvaNex.Dto.Enums
{
    public enum LengthUnit
    {
        Undefined = 0,

        Millimeters = 100,

        Centimeters = 101,

        Decimeters = 102,

        Meters = 103,

        Kilometers = 104,

        Inches = 200,

        Feet = 201,

        Yards = 202,

        Miles = 203
    }
}
