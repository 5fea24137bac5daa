using MotionCatalyst.Logging;

using TelnoRen.Model.UnitValue;
using TelnoRen.ViewModel.Interfaces;

using System;

using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.ViewModel.Analysis.UnitValue;

///         UnitValue Factory for SpeedX (Launch Monitor) - MetersPerSecond (MPS), MeterPerHour
public sealed class UnitValueSpeedVMFactory
{
    private readonly FormatConfigSpeed _formatConfigSpeed;

    public UnitValueSpeedVMFactory(FormatConfigSpeed formatConfigSpeed)
    {
        // There is no null check here, unlike the other factories. A null config only shows up on
        // first use, and that first use is caught and logged as a dash.
        _formatConfigSpeed = formatConfigSpeed;
    }

    ///         LaunchMonitor Speed values are measured in Meters/sec which are then formatted into a UnitSystem based Speed
    ///         as required by the current UnitSystem.
    public IUnitValueVM<Speed> GetLaunchMonitorSpeedUnitValue(double? metersPerSecond,
                                                         string title,
                                                         bool isReady                  = true,
                                                         System.Globalization.CultureInfo culture = null,
                                                         string unitSuffix                       = null)
    {
        // Treats the number as meters per second, so 10 becomes 36 km/h before the launch monitor
        // unit is applied. A null number gives the dash item.
        var speed = metersPerSecond != null ? Speed.FromMetersPerSecond(metersPerSecond.Value) : default(Speed?);

        return GetLaunchMonitorSpeedUnitValue(speed, title, isReady, culture, unitSuffix);
    }

    ///         LaunchMonitor Speed values are measured in Meters/sec which are then formatted into a UnitSystem based Speed
    ///         as required by the current UnitSystem.
    public IUnitValueVM<Speed> GetLaunchMonitorSpeedUnitValue(Speed? speed,
                                                         string title,
                                                         bool isReady                  = true,
                                                         System.Globalization.CultureInfo culture = null,
                                                         string unitSuffix                       = null)
    {
        // A null speed gives the dash item. isReady is not applied to it.
        if (!speed.HasValue)
        {
            return new UnitValueEmptyVM<Speed>(title);
        }

        try
        {
            // Uses the launch monitor speed format, which is separate from the format that
            // GetSpeedUnitValue uses.
            var formatConfig = _formatConfigSpeed.GetLaunchMonitorSpeedUnitFormat(culture, unitSuffix);


            return new UnitValueUnitSystemVM<Speed, SpeedUnit>(title,
                                             speed.Value,
                                             formatConfig,
                                             true,
                                             isEditable: false) { IsReady = isReady};
        }
        catch (Exception e)
        {
            Log.VM.Error(e, "Exception.");

            return new UnitValueEmptyVM<Speed>(title);
        }
    }

    ///         Speed values (i.e. Max-Head-Speed) are measured in Meters/sec which are then formatted into a UnitSystem based Speed
    ///         as required by the current UnitSystem.
    public IUnitValueVM<Speed> GetSpeedUnitValue(Speed? speed,
                                            string title,
                                            bool isReady                  = true,
                                            System.Globalization.CultureInfo culture = null,
                                            string unitSuffix                       = null)
    {
        if (!speed.HasValue)
        {
            return new UnitValueEmptyVM<Speed>(title);
        }

        try
        {
            // Uses the general speed format. The unit is chosen by the config, not by the caller.
            var formatConfig = _formatConfigSpeed.GetSpeedUnitFormat(culture, unitSuffix);

            return new UnitValueUnitSystemVM<Speed, SpeedUnit>(title,
                                             speed.Value,
                                             formatConfig,
                                             true,
                                             isEditable: false) { IsReady = isReady};
        }
        catch (Exception e)
        {
            Log.VM.Error(e, "Exception.");

            return new UnitValueEmptyVM<Speed>(title);
        }
    }

    ///         Speed values (i.e. Max-Head-Speed) are measured in Meters/sec which are then formatted into a UnitSystem based Speed
    ///         as required by the current UnitSystem.
    public IUnitValueVM<Speed> GetSpeedUnitValue(Speed? speed,
                                            SpeedUnit? toUnit,
                                            string title,
                                            bool isReady                  = true,
                                            System.Globalization.CultureInfo culture = null,
                                            string unitSuffix                       = null)
    {
        if (!speed.HasValue)
        {
            return new UnitValueEmptyVM<Speed>(title);
        }

        try
        {
            // An explicit unit goes to the config. If toUnit is null, the config decides the unit.
            var formatConfig = _formatConfigSpeed.GetSpeedUnitFormat(toUnit, culture, unitSuffix);

            return new UnitValueUnitSystemVM<Speed, SpeedUnit>(title,
                                             speed.Value,
                                             formatConfig,
                                             true,
                                             isEditable: false) { IsReady = isReady};
        }
        catch (Exception e)
        {
            Log.VM.Error(e, "Exception.");

            return new UnitValueEmptyVM<Speed>(title);
        }
    }
}
