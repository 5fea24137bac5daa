/*
 * Turns an optional TimeSpan, or a count of seconds, into a duration view model: null input, or an
 * exception while building it, gives a UnitValueEmptyVM showing "-". Otherwise a UnitValueVM is
 * built with IsReady set from the argument.
 */
using MotionCatalyst.Logging;

using TelnoRen.Model.UnitValue;
using TelnoRen.ViewModel.Interfaces;

using System;

namespace TelnoRen.ViewModel.Analysis.UnitValue;

public sealed class UnitValueDurationVMFactory
{
    ///         Retrieve a UnitValueVM for a duration or "timing" value
    public IUnitValueVM<TimeSpan> GetTimingUnitValue(TimeSpan? duration, string title, bool isReady = true, System.Globalization.CultureInfo culture = null)
    {
        if (!duration.HasValue)
        {
            return new UnitValueEmptyVM<TimeSpan>(title);
        }

        try
        {
            var value = duration.Value;

            // The format config is chosen from both culture and the duration itself, and a null
            // culture is passed on as is rather than replaced with
            // FormatConfigFactory.DefaultCulture.
            var formatConfig = FormatConfigDuration.GetDurationFormatConfig(culture, value);

            var result = new UnitValueVM<TimeSpan>(title, value, formatConfig, true) { IsReady = isReady };

            return result;

        }
        catch (Exception e)
        {
            Log.VM.Error(e, "Exception.");

            return new UnitValueEmptyVM<TimeSpan>(title);
        }
    }

    ///         Retrieve a UnitValueVM for a duration or "timing" value
    public IUnitValueVM<TimeSpan> GetTimingUnitValue(double? seconds, string title, bool isReady = true, System.Globalization.CultureInfo culture = null)
    {
        // Seconds go through TimeSpan.FromSeconds, so 1.5 becomes 00:00:01.5; a null input stays
        // null and ends as the empty view model.
        var duration = seconds != null ? TimeSpan.FromSeconds(seconds.Value) : default(TimeSpan?);

        return GetTimingUnitValue(duration, title, isReady, culture);
    }
}
