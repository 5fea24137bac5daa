/*
 * Turns a spin rate, given as a RotationalSpeed or as revolutions per minute, into a non-editable
 * UnitValueUnitSystemVM. Null input, or an exception while building the view model, gives a
 * UnitValueEmptyVM showing "-".
 */
using MotionCatalyst.Logging;

using TelnoRen.Model.UnitValue;
using TelnoRen.ViewModel.Interfaces;

using System;

using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.ViewModel.Analysis.UnitValue;

public sealed class UnitValueSpinVMFactory
{
    public IUnitValueVM<RotationalSpeed> GetSpinUnitValue(RotationalSpeed? spin,
                                           string title,
                                           System.Globalization.CultureInfo culture = null)
    {
        if (!spin.HasValue)
        {
            return new UnitValueEmptyVM<RotationalSpeed>(title);
        }

        // The default culture is filled in before the try block, so the format config receives
        // FormatConfigFactory.DefaultCulture instead of the null parameter default.
        if (culture == null)
            culture = FormatConfigFactory.DefaultCulture;

        try
        {
            // FormatConfigSpin is used statically, so this factory keeps no state and needs no
            // constructor arguments.
            var formatConfig = FormatConfigSpin.GetFormatConfig(culture);

            return new UnitValueUnitSystemVM<RotationalSpeed, RotationalSpeedUnit>(title,
                                             spin.Value,
                                             formatConfig,
                                             true,
                                             isEditable: false);
        }
        catch (Exception e)
        {
            Log.VM.Error(e, "Exception.");

            return new UnitValueEmptyVM<RotationalSpeed>(title);
        }
    }

    public IUnitValueVM<RotationalSpeed> GetSpinUnitValue(double? rpm,
                                           string title,
                                           System.Globalization.CultureInfo culture = null)
    {
        // The double is read as revolutions per minute, for example 2500 rpm; a null rpm becomes a
        // null RotationalSpeed and ends as the empty view model.
        var spin = rpm != null ? RotationalSpeed.FromRevolutionsPerMinute(rpm.Value) : default(RotationalSpeed?);

        return GetSpinUnitValue(spin, title, culture);
    }
}
