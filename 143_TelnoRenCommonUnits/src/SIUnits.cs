using System;
using TelnoRen.Common.Interfaces;

namespace TelnoRen.Common.Units
{
    /// <summary>
    /// Names, abbreviations and conversions of the SIUnitTypes. Units of one kind convert into
    /// each other: lengths (m, cm), and weights (kg, N, kN), where a kilogram stands for its
    /// weight under standard gravity, so 1 kg = 9.80665 N. Every other unit converts only to
    /// itself.
    /// </summary>
    public static class SIUnits
    {
        /// <summary>
        /// Standard gravity in m/s², the factor between a kilogram and its weight in newtons.
        /// </summary>
        public const double StandardGravity = 9.80665;

        public static string GetName(SIUnitTypes unit)
        {
            switch (unit)
            {
                case SIUnitTypes.Count: return "Count";
                case SIUnitTypes.Probability: return "Probability";
                case SIUnitTypes.Meter: return "Meter";
                case SIUnitTypes.Centimeter: return "Centimeter";
                case SIUnitTypes.Meter_Per_Second: return "Meter per second";
                case SIUnitTypes.Kilogram: return "Kilogram";
                case SIUnitTypes.Newton: return "Newton";
                case SIUnitTypes.KiloNewton: return "Kilonewton";
                case SIUnitTypes.NewtonMeter: return "Newtonmeter";
                default: return "Unknown";
            }
        }

        /// <summary>
        /// The short form written after a value, e.g. "kg" in "3.14 kg". Unknown has none.
        /// </summary>
        public static string GetAbbreviation(SIUnitTypes unit)
        {
            switch (unit)
            {
                case SIUnitTypes.Count: return "count";
                case SIUnitTypes.Probability: return "%";
                case SIUnitTypes.Meter: return "m";
                case SIUnitTypes.Centimeter: return "cm";
                case SIUnitTypes.Meter_Per_Second: return "m/s";
                case SIUnitTypes.Kilogram: return "kg";
                case SIUnitTypes.Newton: return "N";
                case SIUnitTypes.KiloNewton: return "kN";
                case SIUnitTypes.NewtonMeter: return "Nm";
                default: return "";
            }
        }

        /// <summary>
        /// Reads a unit written either as its abbreviation ("kg", "N", "m/s") or as its enum name
        /// or number, the name in any case ("Kilogram", "kg", "Meters"). Empty text is Unknown;
        /// any other text throws a FormatException.
        /// </summary>
        public static SIUnitTypes Parse(string text)
        {
            if (text == null) throw new ArgumentNullException("text");
            text = text.Trim();
            if (text.Length == 0) return SIUnitTypes.Unknown;

            foreach (SIUnitTypes unit in Enum.GetValues(typeof(SIUnitTypes)))
            {
                if (unit != SIUnitTypes.Unknown && GetAbbreviation(unit) == text)
                {
                    return unit;
                }
            }

            SIUnitTypes parsed;
            if (Enum.TryParse(text, true, out parsed) && Enum.IsDefined(typeof(SIUnitTypes), parsed))
            {
                return parsed;
            }

            throw new FormatException("Unknown unit: \"" + text + "\".");
        }

        public static bool IsMass(SIUnitTypes unit)
        {
            return unit == SIUnitTypes.Kilogram;
        }

        public static bool IsForce(SIUnitTypes unit)
        {
            return unit == SIUnitTypes.Newton || unit == SIUnitTypes.KiloNewton;
        }

        public static bool IsLength(SIUnitTypes unit)
        {
            return unit == SIUnitTypes.Meter || unit == SIUnitTypes.Centimeter;
        }

        /// <summary>
        /// True when a value in one unit can be converted to the other: the same unit, two
        /// lengths, or two weights (mass or force).
        /// </summary>
        public static bool IsCompatible(SIUnitTypes a, SIUnitTypes b)
        {
            if (a == b) return true;
            if (IsLength(a) && IsLength(b)) return true;
            return (IsMass(a) || IsForce(a)) && (IsMass(b) || IsForce(b));
        }

        /// <summary>
        /// Converts a value from one unit to another, e.g. 150 cm to 1.5 m or 1 kg to 9.80665 N.
        /// Units that are not compatible throw an InvalidCastException.
        /// </summary>
        public static double ToUnit(double value, SIUnitTypes from, SIUnitTypes to)
        {
            if (from == to) return value;
            if (!IsCompatible(from, to))
            {
                throw new InvalidCastException("Cannot convert " + GetName(from) + " to " + GetName(to) + ".");
            }

            return value * ToBaseFactor(from) / ToBaseFactor(to);
        }

        public static double ToKilogram(double value, SIUnitTypes unit)
        {
            return ToUnit(value, unit, SIUnitTypes.Kilogram);
        }

        public static double ToNewtonmeter(double value, SIUnitTypes unit)
        {
            return ToUnit(value, unit, SIUnitTypes.NewtonMeter);
        }

        /// <summary>
        /// Factor from the unit to the base unit of its kind: meters for lengths, newtons for
        /// weights.
        /// </summary>
        private static double ToBaseFactor(SIUnitTypes unit)
        {
            switch (unit)
            {
                case SIUnitTypes.Centimeter: return 0.01;
                case SIUnitTypes.Kilogram: return StandardGravity;
                case SIUnitTypes.KiloNewton: return 1000.0;
                default: return 1.0;
            }
        }
    }
}
