/*
 * Builds a plain-number format config with an empty unit label, identity conversions and
 * fixed-point text, so decimals 2 turns 3.14159 into "3.14".
 */
using System.Globalization;
using MelraLin.Utils.Extensions;

namespace TelnoRen.Model.UnitValue;

public sealed class FormatConfigNumbers
{
    public UnitValueFormatConfig<double> GetFormatConfig(int decimals, CultureInfo? culture = null)
    {
        culture ??= FormatConfigFactory.DefaultCulture;

        return new UnitValueFormatConfig<double>("",
            v => v,
            (v, _) => v,
            (v, c) => v?.ToString("F" + decimals, c),
            culture);
    }
}
