/*
 * Maps unit systems to mass units, and turns weights given as a force back into mass by dividing
 * by one standard gravity.
 */
using MelraLin.MotionCatalyst.DomainModel;
using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.Model.UnitValue;

public static class MassUnitExtensions
{
    public static MassUnit GetMassUnit(this UnitSystemType unitSystemType)
    {
        return unitSystemType switch
        {
            UnitSystemType.Metric => MassUnit.Kilogram,
            UnitSystemType.Us => MassUnit.Pound,
            _ => throw new ArgumentOutOfRangeException(nameof(unitSystemType))
        };
    }

    public static Mass FromNewtons(double? newtonsValue)
    {
        // A null weight yields zero mass, so a missing input cannot be told apart from a real
        // zero.
        if (newtonsValue is null)
        {
            return Mass.Zero;
        }

        // UnitsNet's force-by-acceleration division yields a Mass, so for example 9.80665 N
        // becomes 1 kg.
        return Force.FromNewtons(newtonsValue.Value) / Acceleration.FromStandardGravity(1);
    }

    /// <summary>
    /// Converts a weight given in pounds-force to the mass that has this weight under standard gravity.
    /// </summary>
    public static Mass FromPoundsForce(double? lbfValue)
    {
        if (lbfValue is null)
        {
            return Mass.Zero;
        }

        return Force.FromPoundsForce(lbfValue.Value) / Acceleration.FromStandardGravity(1);
    }
}
