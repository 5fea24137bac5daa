/*
 * Builds a revolutions-per-minute format config whose text is the value rounded to a whole number,
 * so 2543.6 rpm prints as "2544". A null culture is passed through and is not replaced by the
 * default.
 */
using System.Globalization;
using MelraLin.Utils.Extensions;
using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.Model.UnitValue;

public class FormatConfigSpin
{
    public static UnitValueFormatConfigWithUnits<RotationalSpeed, RotationalSpeedUnit> GetFormatConfig(CultureInfo culture)
    {
        return new UnitValueFormatConfigWithUnits<RotationalSpeed, RotationalSpeedUnit>(RotationalSpeedUnit.RevolutionPerMinute,
            (v, u) => v?.As(u),
            (v, u, _) => RotationalSpeed.From(v, u),
            (v, u, c) => v?.As(u).ToString("0", c),
            culture);
    }
}
