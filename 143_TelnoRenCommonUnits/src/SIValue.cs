/*
 * Pairs a number with its unit and prints them as the number in invariant culture, a space, then
 * the unit's abbreviation, e.g. "1.5 m".
 */
using System;
using System.Globalization;
using TelnoRen.Common.Interfaces;

namespace TelnoRen.Common.Units
{
    /// <summary>
    /// A number together with its unit, e.g. new SIValue(1.5, SIUnitTypes.Meter).
    /// </summary>
    [Serializable]
    public struct SIValue : ISIValue
    {
        public SIValue(double value, SIUnitTypes unit) : this()
        {
            Value = value;
            Unit = unit;
        }

        public double Value { get; }

        public SIUnitTypes Unit { get; }

        public override string ToString()
        {
            // Invariant culture keeps the dot as decimal separator; a unit with no abbreviation,
            // such as Unknown, leaves a trailing space.
            return Value.ToString(CultureInfo.InvariantCulture) + " " + SIUnits.GetAbbreviation(Unit);
        }
    }
}
