/*
 * Chooses length units and builds length format configs for distances, for a caller-supplied unit
 * system object, and for launch-monitor readings. Unit choices read the stored GeneralSettings,
 * using either its general unit system or its launch-monitor distance unit.
 */
using System.Globalization;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Analysis.Entries;
using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.Model.UnitValue;

public sealed class FormatConfigLength
{
    private readonly GeneralSettings _generalSettings;

    public FormatConfigLength(GeneralSettings generalSettings)
    {
        _generalSettings = generalSettings ?? throw new ArgumentNullException(nameof(generalSettings));
    }

    public UnitValueFormatConfigWithUnits<Length, LengthUnit> GetDistanceFormatConfig(LengthUnit toUnit,
        CultureInfo culture, string? unitSuffix = null)
    {
        culture ??= FormatConfigFactory.DefaultCulture;

        return new UnitValueFormatConfigWithUnits<Length, LengthUnit>(toUnit,
            (v, u) => v?.As(u),
            (v, u, _) => Length.From(v, u),
            (v, u, c) => v?.As(u).ToStringWithNDecimals(100, c),
            culture, unitSuffix: unitSuffix);
    }

    /// <summary>
    /// The target unit follows the settings: Metric gives Centimeter and every other value gives
    /// Inch. Values are rebuilt with the supplied object's EditCallback and are always formatted
    /// with the default culture.
    /// </summary>
    public UnitValueFormatConfigWithUnits<Length, LengthUnit> GetFormatConfig(
        UnitValueUnitSystem<Length, LengthUnit> unitValueUnitSystem)
    {
        return new UnitValueFormatConfigWithUnits<Length, LengthUnit>(
            _generalSettings.Units == UnitSystemType.Metric ? LengthUnit.Centimeter : LengthUnit.Inch,
            (v, u) => v?.As(u),
            unitValueUnitSystem.EditCallback,
            (v, u, c) => v?.As(u).ToStringWithNDecimals(100, c),
            FormatConfigFactory.DefaultCulture);
    }

    public LengthUnit GetLaunchMonitorLengthUnit(Length distance,
        LaunchMonitorDistanceUnit? lmUnit = null)
    {
        lmUnit ??= _generalSettings.LaunchMonitorDistanceUnit;

        // The unit depends on the size of the distance, so short distances keep a finer unit: 0.5
        // m gives Centimeter while exactly 1 m gives Meter, and 59 ft gives Foot while 60 ft gives
        // Yard.
        switch (lmUnit)
        {
            case LaunchMonitorDistanceUnit.Metric:
                return distance < Length.FromMeters(1)
                    ? LengthUnit.Centimeter
                    : LengthUnit.Meter;
            case LaunchMonitorDistanceUnit.Us:
                return distance < Length.FromFeet(60)
                    ? LengthUnit.Foot
                    : LengthUnit.Yard;
        }

        throw new NotImplementedException("DistanceUnit: " + _generalSettings.LaunchMonitorDistanceUnit);
    }

    /// <summary>
    /// Metric gives Centimeter and Us gives Inch, through the unit system extension.
    /// </summary>
    public LengthUnit GetStanceWidthUnit()
    {
        return _generalSettings.Units.GetStanceWidthUnit();
    }
}
