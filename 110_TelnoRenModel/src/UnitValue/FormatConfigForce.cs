/*
 * Builds force format configs that read a Force in a chosen unit, rebuild a Force from a number
 * and unit, and render it as text. Default units come from the unit system in the stored
 * GeneralSettings, which the constructor requires to be non-null.
 */
using System.Globalization;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces;
using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.Model.UnitValue;

public sealed class FormatConfigForce
{
    private readonly GeneralSettings _generalSettings;

    public FormatConfigForce(GeneralSettings generalSettings)
    {
        _generalSettings = generalSettings ?? throw new ArgumentNullException(nameof(generalSettings));
    }

    /// <summary>
    /// Unlike the newtons variant, this passes the culture through unchanged, so a null culture is
    /// not replaced by the default.
    /// </summary>
    public UnitValueFormatConfigWithUnits<Force, ForceUnit> GetForceFormatConfig(UnitsNet.Units.ForceUnit toUnit,
        CultureInfo culture)
    {
        return new UnitValueFormatConfigWithUnits<Force, ForceUnit>(toUnit,
            (v, u) => v?.As(u),
            (v, u, _) => Force.From(v, u),
            (v, u, c) => v?.As(u).ToStringWithNDecimals(10, c),
            culture);
    }


    public IUnitValueFormatConfig GetForceInNewtonsFormatConfig(ForceUnit? toUnit = null,
        CultureInfo culture = null)
    {
        culture ??= FormatConfigFactory.DefaultCulture;
        // With no unit given, the unit system picks it: Metric gives Newton and Us gives
        // PoundForce, so only Metric differs from GetForceUnitCorrectValue.
        var forceUnit = toUnit ?? GetForceUnitCorrectValueInNewtons();
        toUnit = forceUnit;

        return new UnitValueFormatConfigWithUnits<Force, ForceUnit>(toUnit.Value,
            (v, u) => v?.As(u),
            (v, u, _) => Force.From(v, u),
            (v, u, c) => v?.As(u).ToStringWithNDecimals(10, c),
            culture);
    }

    /// <summary>
    /// Maps the given unit system, or the settings' system when null, to KilogramForce for Metric
    /// and PoundForce for Us; any other value throws NotImplementedException.
    /// </summary>
    public ForceUnit GetForceUnitCorrectValue(UnitSystemType? speedUnit = null)
    {
        speedUnit ??= _generalSettings.Units;

        return speedUnit switch
        {
            UnitSystemType.Metric => ForceUnit.KilogramForce,
            UnitSystemType.Us => ForceUnit.PoundForce,
            _ => throw new NotImplementedException("SpeedUnitPerSecond: " + speedUnit)
        };
    }

    public ForceUnit GetForceUnitCorrectValueInNewtons(UnitSystemType? unitSystem = null)
    {
        unitSystem ??= _generalSettings.Units;

        return unitSystem switch
        {
            UnitSystemType.Metric => ForceUnit.Newton,
            UnitSystemType.Us => ForceUnit.PoundForce,
            _ => throw new NotImplementedException("ForceCorrectValue: " + unitSystem)
        };
    }
}
