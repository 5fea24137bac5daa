/*
 * Formats angular momentum according to the unit system in the injected general settings. It pairs
 * a numeric string with the matching unit abbreviation and wraps both in a format config. Metric
 * values print as given, while English values are first multiplied by a fixed factor.
 */
using System;
using System.Globalization;
using MelraLin.MotionCatalyst.DomainModel;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.UnitValue;

public sealed class FormatConfigAngularMomentum
{
    private readonly GeneralSettings _generalSettings;

    public FormatConfigAngularMomentum(GeneralSettings generalSettings)
    {
        _generalSettings = generalSettings ?? throw new ArgumentNullException(nameof(generalSettings));
    }

    /// <summary>
    /// Rounds to at most two decimals, so 1.0 gives "23.73" under English and "1" under Metric. Any
    /// other unit system throws.
    /// </summary>
    public string FormatDouble(double value)
    {
        return _generalSettings.Units switch
        {
            UnitSystemType.English => $"{value * 23.7303604:0.##}",
            UnitSystemType.Metric => $"{value:0.##}",
            _ => throw new ArgumentOutOfRangeException(nameof(value)),
        };
    }

    public string GetUnitAbbreviation()
    {
        return _generalSettings.Units switch
        {
            UnitSystemType.English => "lb·ft²/s",
            UnitSystemType.Metric => "kg·m²/s",
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    public IUnitValueFormatConfig GetConvertedAngularMomentumValueFormatConfig(CultureInfo? culture = null)
    {
        culture ??= FormatConfigFactory.DefaultCulture;

        // The abbreviation is read once when the config is built, while the formatter re-reads the
        // setting on every call. Null input yields null text.
        string abbreviation = GetUnitAbbreviation();
        
        return new UnitValueFormatConfig(
            abbreviation,
            (d, info) => d == null ? null : FormatDouble(d.Value),
            culture);
    }
}
