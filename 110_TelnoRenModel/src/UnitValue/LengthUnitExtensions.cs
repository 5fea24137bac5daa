/*
 * Maps a unit system to the stance-width unit: Us gives Inch, Metric gives Centimeter, and any
 * other value throws ArgumentOutOfRangeException.
 */
using MelraLin.MotionCatalyst.DomainModel;
using UnitsNet.Units;

namespace TelnoRen.Model.UnitValue;

public static class LengthUnitExtensions
{
    public static LengthUnit GetStanceWidthUnit(this UnitSystemType unitSystemType)
    {
        return unitSystemType switch
        {
            UnitSystemType.Us => LengthUnit.Inch,
            UnitSystemType.Metric => LengthUnit.Centimeter,
            _ => throw new ArgumentOutOfRangeException(nameof(unitSystemType)),
        };
    }
}
