/*
 * Builds view models for plain numbers: a fraction formatted as a percentage, or a number with a
 * caller-chosen count of decimals. Both methods return a UnitValueEmptyVM showing "-" for null
 * input. Both format configs are injected and required, so construction fails with
 * ArgumentNullException if either is missing.
 */
using MotionCatalyst.Logging;

using TelnoRen.Model.UnitValue;
using TelnoRen.ViewModel.Interfaces;

using System;

namespace TelnoRen.ViewModel.Analysis.UnitValue;

public sealed class UnitValueNumbersVMFactory
{
    private readonly FormatConfigNumbers _formatConfigNumbers;

    private readonly FormatConfigPercentage _formatConfigPercentage;

    public UnitValueNumbersVMFactory(FormatConfigPercentage  formatConfigPercentage,
                                         FormatConfigNumbers formatConfigNumbers)
    {
        _formatConfigPercentage = formatConfigPercentage ?? throw new ArgumentNullException(nameof(formatConfigPercentage));
        _formatConfigNumbers     = formatConfigNumbers ?? throw new ArgumentNullException(nameof(formatConfigNumbers));
    }

    public IUnitValueVM<double> GetPercentage(double? fraction, string title, System.Globalization.CultureInfo culture = null)
    {
        if (!fraction.HasValue)
        {
            return new UnitValueEmptyVM<double>(title);
        }

        // Only percentages fall back to FormatConfigFactory.DefaultCulture; GetUnitValue hands a
        // null culture straight to the number format config.
        if (culture == null)
            culture = FormatConfigFactory.DefaultCulture;

        var formatConfig = _formatConfigPercentage.GetPercentageFormatConfig(culture: culture);

        // The fraction is stored unchanged, for example 0.25 stays 0.25; no scaling to percent
        // happens in this method.
        return new UnitValueVM<double>(title,
                                                         fraction.Value,
                                                         formatConfig,
                                                         true);
    }

    ///         Gets a generic UnitValueVM for the TitleandValue (stored as a double) and the passed IUnitValueFormatConfig.
    ///         The UnitsNetUnitValueVM.UnitValueFormatConfig uses the UnitSystem
    public IUnitValueVM<double> GetUnitValue(double? number, string title, int decimals, System.Globalization.CultureInfo culture = null)
    {
        if (!number.HasValue)
        {
            return new UnitValueEmptyVM<double>(title);
        }

        // Only GetUnitValue is guarded: an exception from building the decimals format config or
        // the view model is logged and replaced by an empty view model, whereas GetPercentage lets
        // such exceptions reach the caller.
        try
        {
            var formatConfig = _formatConfigNumbers.GetFormatConfig(decimals, culture);

            return new UnitValueVM<double>(title,
                                                             number.Value,
                                                             formatConfig,
                                                             true);
        }
        catch (Exception e)
        {
            Log.VM.Error(e, "Exception.");

            return new UnitValueEmptyVM<double>(title);
        }
    }
}
