/*
 * Converts raw launch monitor values into usable ones: unparsable text becomes 0, and float or
 * double values equal to MaxValue or NaN become null, with floats widened to double.
 */
namespace MelraLin.Collect.Core.LaunchMonitor;

public static class LaunchMonitorDataSanitizer
{
    public static uint ParseOrZero(string? value)
    {
        if (!uint.TryParse(value, out uint result))
        {
            return 0;
        }

        return result;
    }

    public static double? Sanitize(float val)
    {
        if (val is float.MaxValue or float.NaN)
        {
            return null;
        };

        return val;
    }

    public static double? Sanitize(double val)
    {
        if (val is double.MaxValue or double.NaN)
        {
            return null;
        };

        return val;
    }
}
