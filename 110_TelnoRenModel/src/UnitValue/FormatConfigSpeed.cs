/*
 * Builds speed format configs for general speeds and for launch-monitor speeds, which differ only
 * in how the default unit is chosen. General speeds follow the settings' unit system (metres per
 * second or miles per hour). Launch-monitor speeds follow the launch-monitor speed setting (miles
 * per hour or kilometres per hour). The culture-only overloads resolve the unit first and then
 * reuse the general builder, whose conversion and text lambdas match the launch-monitor ones.
 */
using System.Globalization;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Settings.Program;
using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.Model.UnitValue;

public sealed class FormatConfigSpeed
{
    private readonly GeneralSettings _generalSettings;

    public FormatConfigSpeed(GeneralSettings generalSettings)
    {
        _generalSettings = generalSettings ?? throw new ArgumentNullException(nameof(generalSettings));
    }

    public UnitValueFormatConfigWithUnits<Speed, SpeedUnit> GetSpeedUnitFormat(
        SpeedUnit? toUnit = null,
        CultureInfo culture = null, string unitSuffix = null)
    {
        toUnit ??= GetSpeedUnit(_generalSettings.Units);

        culture ??= FormatConfigFactory.DefaultCulture;

        return new UnitValueFormatConfigWithUnits<Speed, SpeedUnit>(toUnit.Value,
            (v, u) => v?.As(u),
            (v, u, _) => Speed.From(v, u),
            (v, u, c) =>
            {
                // A missing value renders as zero text rather than null.
                var vValue = v?.As(u) ?? 0;

                // Negative zero compares equal to 0, so a -0.0 result is replaced by a plain 0
                // before formatting and is written as ordinary zero.
                return (vValue != 0 ? vValue : 0).ToStringWithNDecimals(100, c);
            },
            culture, unitSuffix);
    }

    public UnitValueFormatConfigWithUnits<Speed, SpeedUnit> GetLaunchMonitorsSpeedUnitFormat(
        SpeedUnit? toUnit = null,
        CultureInfo culture = null, string unitSuffix = null)
    {
        toUnit ??= GetLaunchMonitorSpeedUnit(_generalSettings.LaunchMonitorSpeedUnit);

        culture ??= FormatConfigFactory.DefaultCulture;

        return new UnitValueFormatConfigWithUnits<Speed, SpeedUnit>(toUnit.Value,
            (v, u) => v?.As(u),
            (v, u, _) => Speed.From(v, u),
            (v, u, c) =>
            {
                var vValue = v?.As(u) ?? 0;

                return (vValue != 0 ? vValue : 0).ToStringWithNDecimals(100, c);
            },
            culture, unitSuffix);
    }

    public UnitValueFormatConfigWithUnits<Speed, SpeedUnit> GetSpeedUnitFormat(CultureInfo culture,
        string unitSuffix = null)
    {
        var unit = GetSpeedUnit(_generalSettings.Units);

        return GetSpeedUnitFormat(unit, culture, unitSuffix);
    }

    public UnitValueFormatConfigWithUnits<Speed, SpeedUnit> GetLaunchMonitorSpeedUnitFormat(
        CultureInfo culture, string unitSuffix = null)
    {
        // Only the default unit comes from the launch-monitor setting; the general builder does
        // the rest, which gives the same result as GetLaunchMonitorsSpeedUnitFormat.
        var unit = GetLaunchMonitorSpeedUnit(_generalSettings.LaunchMonitorSpeedUnit);

        return GetSpeedUnitFormat(unit, culture, unitSuffix);
    }

    /// <summary>
    /// Any unit system other than Metric or Us throws NotImplementedException.
    /// </summary>
    private static SpeedUnit GetSpeedUnit(UnitSystemType units)
    {
        return units switch
        {
            UnitSystemType.Metric => SpeedUnit.MeterPerSecond,
            UnitSystemType.Us => SpeedUnit.MilePerHour,
            _ => throw new NotImplementedException("units: " + units)
        };
    }

    private static SpeedUnit GetLaunchMonitorSpeedUnit(LaunchMonitorSpeedUnit units)
    {
        return units switch
        {
            LaunchMonitorSpeedUnit.Us => SpeedUnit.MilePerHour,
            LaunchMonitorSpeedUnit.Metric => SpeedUnit.KilometerPerHour,
            _ => throw new NotImplementedException("units: " + units)
        };
    }
}
