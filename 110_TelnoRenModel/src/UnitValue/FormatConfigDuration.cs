/*
 * Picks a seconds or a milliseconds format config for TimeSpan values from one sample duration, so
 * that sub-second values do not print as zero seconds. Both configs convert to and from a plain
 * double in their own unit and print whole numbers only.
 */
using System;
using System.Globalization;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.UnitValue;

public static class FormatConfigDuration
{
    public static IUnitValueFormatConfig<TimeSpan> GetDurationFormatConfig(CultureInfo culture, TimeSpan durationValue)
    {
        culture ??= FormatConfigFactory.DefaultCulture;

        // Ensure the full value of negative and positive values are displayed properly
        if (durationValue is { } sec && (sec <= -TimeSpan.FromSeconds(1) || sec >= TimeSpan.FromSeconds(1) || sec == TimeSpan.Zero))
            return GetDurationConfigSeconds(culture: culture);
        
        // Reached only for nonzero magnitudes below one second, so 400 ms or -500 ms keep their
        // digits as "400" or "-500" rather than "0".
        return GetDurationConfigMilliseconds(culture);
    }

    static UnitValueFormatConfig<TimeSpan> GetDurationConfigMilliseconds(CultureInfo culture)
    {
        return new UnitValueFormatConfig<TimeSpan>(
            "ms",
            v => v.TotalMilliseconds,
            (v, i) => TimeSpan.FromMilliseconds(v),
            (v, c) => v?.TotalMilliseconds.ToString("0", c),
            culture);
    }

    /// <summary>
    /// Rounds to whole seconds, so 1.6 s prints "2".
    /// </summary>
    static UnitValueFormatConfig<TimeSpan> GetDurationConfigSeconds(CultureInfo culture)
    {
        return new UnitValueFormatConfig<TimeSpan>(
            "s",
            v => v.TotalSeconds,
            (v, i) => TimeSpan.FromSeconds(v),
            (v, c) => v?.TotalSeconds.ToString("0", c),
            culture);
    }
}
