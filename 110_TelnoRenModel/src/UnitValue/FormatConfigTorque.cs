/*
 * Chooses torque units from the unit system and builds torque format configs. It also builds a
 * force-factor config that shows a plain ratio as a whole-number percentage labelled "FF". The
 * default torque unit comes from the stored GeneralSettings, which the constructor requires to be
 * non-null.
 */
using System.Globalization;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Settings.Program;
using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.Model.UnitValue;

public sealed class FormatConfigTorque
{
    private readonly GeneralSettings _generalSettings;

    public FormatConfigTorque(GeneralSettings generalSettings)
    {
        _generalSettings = generalSettings ?? throw new ArgumentNullException(nameof(generalSettings));
    }

    /// <summary>
    /// Metric gives NewtonMeter and Us gives PoundForceFoot; any other value throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public TorqueUnit GetCorrectTorqueUnitValue(UnitSystemType units)
    {
        return units switch
        {
            UnitSystemType.Metric => TorqueUnit.NewtonMeter,
            UnitSystemType.Us => TorqueUnit.PoundForceFoot,
            _ => throw new ArgumentOutOfRangeException(nameof(units), units, null)
        };
    }
    
    public TorqueUnit GetCorrectTorqueUnitValue()
    {
        return GetCorrectTorqueUnitValue(_generalSettings.Units);
    }

    public UnitValueFormatConfig<double> GetForceFactorFormatConfig(Func<double, double>? toDoubleOverride = null,
        CultureInfo? culture = null)
    {
        culture ??= FormatConfigFactory.DefaultCulture;

        // The "P0" format scales by 100 and rounds to a whole number, so a ratio of 0.256 prints
        // as 26.
        return new UnitValueFormatConfig<double>("FF",
            toDoubleOverride ?? (v => v),
            (v, _) => v,
            (v, c) =>
            {
                // Clears the percent sign on a copy of the culture's number format so only the "FF"
                // label marks the value.
                var nf = (NumberFormatInfo)c.NumberFormat.Clone();
                nf.PercentSymbol = "";

                return v?.ToString("P0", nf);
            },
            culture);
    }

    public UnitValueFormatConfigWithUnits<Torque, TorqueUnit> GetTorqueFormatConfig(
        TorqueUnit? toUnit = null,
        CultureInfo culture = null, int? decimals = null)
    {
        // With no unit given, the settings' unit system decides through GetCorrectTorqueUnitValue.
        toUnit ??= GetCorrectTorqueUnitValue();

        culture ??= FormatConfigFactory.DefaultCulture;

        // When decimals is given, the text is fixed-point with that many digits, so decimals 1
        // turns 12.345 N·m into "12.3"; otherwise the shared extension formatter is used.
        if (decimals != null)
        {
            return new UnitValueFormatConfigWithUnits<Torque, TorqueUnit>(toUnit.Value,
                (v, u) => v?.As(u),
                (v, u, _) => Torque.From(v, u),
                (v, u, c) =>
                {
                    var val = v?.As(u);

                    return val?.ToString($"F{decimals}", c);
                },
                culture);
        }


        return new UnitValueFormatConfigWithUnits<Torque, TorqueUnit>(toUnit.Value,
            (v, u) => v?.As(u),
            (v, u, _) => Torque.From(v, u),
            (v, u, c) => v?.As(u).ToStringWithNDecimals(10, c),
            culture);
    }
}
