/*
 * Builds a degree-based format config for Angle values: a null value reads as zero and displays as
 * "-", and others print with at most one decimal, e.g. 12.34 shows "12.3".
 */
using System.Globalization;
using TelnoRen.Model.Interfaces;
using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.Model.UnitValue;

public sealed class FormatConfigAngle
{
    public UnitValueFormatConfigWithUnits<Angle, AngleUnit> GetAngleFormatConfig(CultureInfo culture)
    {
        const AngleUnit unit = AngleUnit.Degree;
        
        return new UnitValueFormatConfigWithUnits<Angle, AngleUnit>(
            unit,
            (v, u) => v.GetValueOrDefault().As(u),
            (d, u, _) => Angle.From(d, u),
            (v, u, c) => v?.As(u).ToString("0.#", c) ?? "-",
            culture);
    }
}
