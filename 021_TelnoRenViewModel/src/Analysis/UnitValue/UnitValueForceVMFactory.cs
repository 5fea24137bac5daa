/*
 * Wraps a force given in newtons in a non-editable UnitValueUnitSystemVM whose display unit and
 * format come from the injected FormatConfigForce; a null input gives a UnitValueEmptyVM showing
 * "-".
 */
using TelnoRen.Model.UnitValue;
using TelnoRen.ViewModel.Interfaces;

using System;

using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.ViewModel.Analysis.UnitValue;

///         UnitValue Factory for Force(e.g Max force)
public sealed class UnitValueForceVMFactory
{
    private readonly FormatConfigForce _formatConfigForce;


    public UnitValueForceVMFactory(FormatConfigForce formatConfigForce)
    {
        _formatConfigForce = formatConfigForce ?? throw new ArgumentNullException(nameof(formatConfigForce));
    }

    public IUnitValueVM<Force> GetForceInNewtons(double? newtons, string title)
    {
        var force                    = newtons != null ? Force.FromNewtons(newtons.Value) : default(Force?);
        // The target unit is fetched from the format config on every call rather than stored, so
        // each view model uses whatever unit the config returns at that moment.
        var forceUnitToTreatProvided = _formatConfigForce.GetForceUnitCorrectValueInNewtons();

        return GetForceUnitValue(force, forceUnitToTreatProvided, title);
    }

    ///         Use the UnitsNetUnitValueProvider to calculate the UnitValue for Force, using UnitsNet to calculate the correct value based on the
    ///         UnitSystem that is currently selected.
    private IUnitValueVM<Force> GetForceUnitValue(Force? force, ForceUnit toUnit, string title, System.Globalization.CultureInfo culture = null)
    {
        if (!force.HasValue)
        {
            return new UnitValueEmptyVM<Force>(title);
        }

        // The public method never supplies a culture, so null reaches the format config here; with
        // no try/catch on this path, an exception from the config or view model goes to the
        // caller.
        var formatConfig = _formatConfigForce.GetForceFormatConfig(toUnit, culture);

        return new UnitValueUnitSystemVM<Force, ForceUnit>(title,
                                         force.Value,
                                         formatConfig,
                                         true,
                                         isEditable: false
                                        );
    }
}
