using MelraLin.MotionCatalyst.DomainModel;

using MotionCatalyst.Logging;

using TelnoRen.Model.UnitValue;
using TelnoRen.ViewModel.Interfaces;

using System;

using UnitsNet;
using UnitsNet.Units;

using LaunchMonitorDistanceUnit = MotionCatalyst.Settings.Program.LaunchMonitorDistanceUnit;

namespace TelnoRen.ViewModel.Analysis.UnitValue;

/// <summary>
/// Builds length display items. Launch monitor distances use the unit chosen for the launch
/// monitor.
/// </summary>
public sealed class UnitValueLengthVMFactory
{
    private readonly FormatConfigLength _formatConfig;

    public UnitValueLengthVMFactory(FormatConfigLength formatConfig)
    {
        _formatConfig = formatConfig ?? throw new ArgumentNullException(nameof(formatConfig));
    }

    /// Retrieve a function which can be used to create a UnitValueVM for stance width (no StanceWithExpression)
    /// This function is used for Stance width in the context of the GolfClub Measurement Tech Board which
    /// needs to use a distance/length format that is independent of what is currently set as the Unit System in the program
    public Func<Length?, string> GetStanceWidthStringFormatFunction(
                                                     UnitSystemType? unitSystemType = null,
                                                     System.Globalization.CultureInfo culture   = null,
                                                     string unitSuffix = null
                                                  )
    {
        // Stance width always uses the stance-width unit from the config. The unitSystemType and
        // unitSuffix parameters play no part.
        var unitsNetUnit = _formatConfig.GetStanceWidthUnit();
        if (culture == null)
            culture = FormatConfigFactory.DefaultCulture;

        // The display rounds to one decimal with group separators for the given culture. For
        // example, 1234.56 becomes "1,234.6" under an English culture.
        var unitValueWithUnitFormatConfig =
            new UnitValueFormatConfigWithUnits<Length, LengthUnit>(
                                                                unitsNetUnit,
                                                                (v, u) => v?.As(u),
                                                                (v, u, _) => Length.From(v, u),
                                                                (v, u, c) => string.Format(c, "{0:N1}", v?.As(u)),
                                                                culture
                                                               );

        // A null length is formatted as the default Length, which is zero, not as a dash.
        var func = new Func<Length?, string>(distance => unitValueWithUnitFormatConfig.FormatValue(distance.GetValueOrDefault()));
        return func;
    }

    ///         Retrieve a UnitValueVM for LaunchMonitor Distnace (i.e. Carry Distance), in the distance unit that has been
    ///         specified for the LaunchMonitor
    public IUnitValueVM<Length> GetLaunchMonitorDistanceUnitValue(Length? distance, string title, System.Globalization.CultureInfo culture = null, string unitSuffix = null)
    {
        // The launch monitor unit can depend on the value, so it is looked up with the distance. A
        // null distance uses the default length, and the empty check comes after this lookup.
        var lengthUnit = _formatConfig.GetLaunchMonitorLengthUnit(distance ?? default);

        return GetDistanceUnitValue(distance, lengthUnit, title, culture, unitSuffix);
    }

    ///         Retrieve a UnitValueVM for LaunchMonitor Distnace (i.e. Carry Distance), in the distance unit that has been
    ///         specified for the LaunchMonitor
    public IUnitValueVM<Length> GetLaunchMonitorDistanceUnitValue(double? meters, string title, System.Globalization.CultureInfo culture = null, string unitSuffix = null)
    {
        // Treats the number as meters. unitSuffix is shown after the unit (e.g. " L" for the side).
        var distance = meters != null ? Length.FromMeters(meters.Value) : default(Length?);

        return GetLaunchMonitorDistanceUnitValue(distance, title, culture, unitSuffix);
    }

    ///         Use the UnitsNetUnitValueProvider to calculate the UnitValue for Distance, using UnitsNet to calculate the correct value based on the
    ///         UnitSystem that is currently selected.
    private IUnitValueVM<Length> GetDistanceUnitValue(Length? distance, LengthUnit toUnit, string title, System.Globalization.CultureInfo culture = null, string unitSuffix = null)
    {
        // A missing distance becomes the dash item and is never formatted.
        if (!distance.HasValue)
        {
            return new UnitValueEmptyVM<Length>(title);
        }

        try
        {
            var formatConfig = _formatConfig.GetDistanceFormatConfig(toUnit, culture, unitSuffix);

            return new UnitValueUnitSystemVM<Length, LengthUnit>(title,
                                             distance.Value,
                                             formatConfig,
                                             true,
                                             isEditable: false
                                            );
        }
        catch (Exception e)
        {
            Log.VM.Error(e, "Exception.");

            return new UnitValueEmptyVM<Length>(title);
        }
    }
}
