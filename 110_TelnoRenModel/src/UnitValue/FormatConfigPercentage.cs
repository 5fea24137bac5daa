using System.Globalization;
using MelraLin.Utils.Extensions;

namespace TelnoRen.Model.UnitValue;

/// <summary>
/// Percentages are stored as fractions and rendered through the "P0" format, so 0.256 shows as
/// "26".
/// </summary>
public sealed class FormatConfigPercentage
{
    public UnitValueFormatConfig<double> GetPercentageFormatConfig(
        Func<double, double>? toDoubleOverride = null,
        CultureInfo? culture = null)
    {
        culture ??= FormatConfigFactory.DefaultCulture;

        return new UnitValueFormatConfig<double>("%",
            toDoubleOverride ?? (v => v),
            (v, _) => v,
            (v, c) =>
            {
                // Blanks the percent sign on a copy of the culture's number format so the "%" unit
                // label is not printed twice.
                var nf = (NumberFormatInfo)c.NumberFormat.Clone();
                nf.PercentSymbol = "";

                return v?.ToString("P0", nf);
            },
            culture);
    }
}
